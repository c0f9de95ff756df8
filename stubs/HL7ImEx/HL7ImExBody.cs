// Stand-in for the native HL7ImEx toolkit (see Module1.cs): the flavor rules and the message
// content behind the two native handles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

/// <summary>
/// One flavor: for each segment the types of its fields (segDefs), and the segment sequence of
/// each message code (msgRules), with aliases from one code to another.
/// </summary>
internal class FlavorBody
{
	public readonly string SegDefsFile, MsgRulesFile, SegmentSeparator;
	public Dictionary<string, List<string>> Segments = new Dictionary<string, List<string>>();
	private Dictionary<string, RuleNode> _rules = new Dictionary<string, RuleNode>();
	private Dictionary<string, string> _aliases = new Dictionary<string, string>();

	public FlavorBody(string segDefsFile, string msgRulesFile, string segmentSeparator)
	{
		SegDefsFile = segDefsFile;
		MsgRulesFile = msgRulesFile;
		SegmentSeparator = segmentSeparator;
	}

	/// <summary>
	/// segDefs: lines "maxlen type REQ|OPT NO_RPT|NO_MAX|n description", one per field, then the
	/// segment name. msgRules: "CODE:sequence" with [optional] and {repeating} parts, or "CODE;OTHER".
	/// </summary>
	public void Load()
	{
		var segments = new Dictionary<string, List<string>>();
		var fields = new List<string>();
		int lineNumber = 0;
		foreach (string raw in File.ReadAllLines(SegDefsFile))
		{
			lineNumber++;
			string line = raw.Trim();
			if (line == "")
			{
				continue;
			}
			if (!char.IsDigit(line[0]))
			{
				segments[line] = fields;
				fields = new List<string>();
				continue;
			}
			string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			int number;
			if (parts.Length < 4 || !int.TryParse(parts[0], out number) || (parts[2] != "REQ" && parts[2] != "OPT")
				|| (parts[3] != "NO_RPT" && parts[3] != "NO_MAX" && !int.TryParse(parts[3], out number)))
			{
				throw new FormatException(SegDefsFile + " line " + lineNumber + " is not a field definition");
			}
			fields.Add(parts[1]);
		}
		if (segments.Count == 0)
		{
			throw new FormatException(SegDefsFile + " defines no segment");
		}

		var rules = new Dictionary<string, RuleNode>();
		var aliases = new Dictionary<string, string>();
		lineNumber = 0;
		foreach (string raw in File.ReadAllLines(MsgRulesFile))
		{
			lineNumber++;
			string line = raw.Trim();
			int colon = line.IndexOf(':'), semicolon = line.IndexOf(';');
			if (line == "")
			{
				continue;
			}
			if (semicolon > 0 && (colon < 0 || semicolon < colon))
			{
				aliases[line.Substring(0, semicolon).Trim()] = line.Substring(semicolon + 1).Trim();
			}
			else if (colon > 0)
			{
				rules[line.Substring(0, colon).Trim()] = RuleNode.Parse(line.Substring(colon + 1), MsgRulesFile + " line " + lineNumber);
			}
			else
			{
				throw new FormatException(MsgRulesFile + " line " + lineNumber + " is not a rule");
			}
		}
		if (rules.Count == 0)
		{
			throw new FormatException(MsgRulesFile + " defines no rule");
		}
		Segments = segments;
		_rules = rules;
		_aliases = aliases;
	}

	/// <summary>The rule of a code (e.g. ADTA01), aliases followed; else the rule of its first component (ACK).</summary>
	public RuleNode FindRule(string code, string firstComponent)
	{
		return Follow(code) ?? Follow(firstComponent);
	}

	private RuleNode Follow(string code)
	{
		for (int hops = 0; hops < 16 && code != null; hops++)
		{
			RuleNode rule;
			if (_rules.TryGetValue(code, out rule))
			{
				return rule;
			}
			_aliases.TryGetValue(code, out code);
		}
		return null;
	}

	public List<string> FieldTypes(string segment)
	{
		List<string> types;
		return Segments.TryGetValue(segment, out types) ? types : new List<string>();
	}

	/// <summary>The segments of a code's rule in order, each with one typed leaf per defined field.</summary>
	public string StructureXml(string code)
	{
		RuleNode rule = FindRule(code, code.Length > 3 ? code.Substring(0, 3) : code);
		if (rule == null)
		{
			return null;
		}
		XmlDocument doc = new XmlDocument();
		XmlElement root = doc.CreateElement(code);
		doc.AppendChild(root);
		var names = new List<string>();
		rule.CollectNames(names);
		foreach (string name in names)
		{
			XmlElement segment = doc.CreateElement(name);
			root.AppendChild(segment);
			List<string> types = FieldTypes(name);
			for (int i = name == "MSH" ? 2 : 1; i <= types.Count; i++)
			{
				XmlElement field = doc.CreateElement(name + "." + i);
				field.SetAttribute("type", types[i - 1]);
				segment.AppendChild(field);
			}
		}
		return doc.OuterXml;
	}
}

/// <summary>A segment of a rule, or a group of them that may be optional and may repeat.</summary>
internal class RuleNode
{
	public string Name;
	public bool Optional, Repeat;
	public List<RuleNode> Items = new List<RuleNode>();

	public static RuleNode Parse(string text, string where)
	{
		int pos = 0;
		return ParseGroup(text, ref pos, '\0', where);
	}

	private static RuleNode ParseGroup(string text, ref int pos, char close, string where)
	{
		RuleNode group = new RuleNode();
		while (pos < text.Length)
		{
			char c = text[pos++];
			if (c == close)
			{
				return group;
			}
			if (c == '[' || c == '{')
			{
				RuleNode inner = ParseGroup(text, ref pos, c == '[' ? ']' : '}', where);
				inner.Optional = c == '[';
				inner.Repeat = c == '{';
				group.Items.Add(inner);
			}
			else if (c == ']' || c == '}')
			{
				throw new FormatException(where + ": unexpected '" + c + "'");
			}
			else if (!char.IsWhiteSpace(c))
			{
				int start = pos - 1;
				while (pos < text.Length && "[]{} \t".IndexOf(text[pos]) < 0)
				{
					pos++;
				}
				group.Items.Add(new RuleNode { Name = text.Substring(start, pos - start) });
			}
		}
		if (close != '\0')
		{
			throw new FormatException(where + ": missing '" + close + "'");
		}
		return group;
	}

	public void CollectNames(List<string> names)
	{
		if (Name != null)
		{
			names.Add(Name);
		}
		foreach (RuleNode item in Items)
		{
			item.CollectNames(names);
		}
	}

	/// <summary>
	/// The positions where a match of this node starting at pos can end; furthest grows to the
	/// longest prefix of names that any path consumed.
	/// </summary>
	public HashSet<int> Match(List<string> names, int pos, ref int furthest)
	{
		HashSet<int> ends = MatchOnce(names, pos, ref furthest);
		if (Repeat)
		{
			var frontier = new List<int>(ends);
			while (frontier.Count > 0)
			{
				var next = new List<int>();
				foreach (int start in frontier)
				{
					foreach (int end in MatchOnce(names, start, ref furthest))
					{
						if (ends.Add(end))
						{
							next.Add(end);
						}
					}
				}
				frontier = next;
			}
		}
		if (Optional)
		{
			ends.Add(pos);
		}
		return ends;
	}

	private HashSet<int> MatchOnce(List<string> names, int pos, ref int furthest)
	{
		var ends = new HashSet<int>();
		if (Name != null)
		{
			if (pos < names.Count && names[pos] == Name)
			{
				ends.Add(pos + 1);
				furthest = Math.Max(furthest, pos + 1);
			}
			return ends;
		}
		ends.Add(pos);
		foreach (RuleNode item in Items)
		{
			var next = new HashSet<int>();
			foreach (int start in ends)
			{
				next.UnionWith(item.Match(names, start, ref furthest));
			}
			ends = next;
		}
		return ends;
	}
}

/// <summary>
/// One message: its segments as field lists (index i holds field i, index 0 the name; in MSH,
/// index 1 is the field separator and 2 the encoding characters), the current segment and the
/// separators.
/// </summary>
internal class MsgBody
{
	public readonly FlavorBody Flavor;
	public List<List<string>> Segments = new List<List<string>>();
	public int Current = -1;
	public string Type = "";
	public IntPtr Scratch;
	public int ScratchSize;
	private char _fs = '|', _cs = '^', _rs = '~';

	public MsgBody(FlavorBody flavor)
	{
		Flavor = flavor;
	}

	public List<string> CurrentSegment
	{
		get { return Current >= 0 && Current < Segments.Count ? Segments[Current] : null; }
	}

	public string CurrentName
	{
		get { return CurrentSegment == null ? "" : CurrentSegment[0]; }
	}

	/// <summary>
	/// Splits the text into segments at the flavor's separator and checks them. On an error the
	/// segments before the offending one stay readable; pos counts back from the end of the text
	/// to the offending character, which for a segment is the separator before it.
	/// </summary>
	public int Read(string text, out int pos, out string error)
	{
		Segments = new List<List<string>>();
		Current = -1;
		Type = "";
		pos = 0;
		error = "";
		if (text.Length < 4 || !text.StartsWith("MSH"))
		{
			pos = text.Length - 1;
			error = "The message does not start with an MSH segment";
			return Module1.NoHeader;
		}

		_fs = text[3];
		var all = new List<List<string>>();
		var starts = new List<int>();
		string separator = Flavor.SegmentSeparator;
		for (int start = 0; start < text.Length; )
		{
			int end = text.IndexOf(separator, start, StringComparison.Ordinal);
			if (end < 0)
			{
				end = text.Length;
			}
			if (end > start)
			{
				starts.Add(start);
				all.Add(new List<string>(text.Substring(start, end - start).Split(_fs)));
			}
			start = end + separator.Length;
		}
		all[0].Insert(1, _fs.ToString());
		SetSeparators(all[0]);
		Segments.Add(all[0]);
		Current = 0;

		string first = GetComponent(9, 1, 1), second = GetComponent(9, 1, 2);
		Type = second == "" ? first : first + _cs + second;
		RuleNode rule = Flavor.FindRule(first + second, first);
		if (rule == null)
		{
			pos = text.Length - 1;
			error = "Unknown message type '" + Type + "'";
			return Module1.UnknownMessageType;
		}

		var names = new List<string>();
		int badName = all.Count;
		foreach (List<string> segment in all)
		{
			if (badName == all.Count && !Flavor.Segments.ContainsKey(segment[0]))
			{
				badName = names.Count;
			}
			names.Add(segment[0]);
		}
		int furthest = 0;
		bool complete = rule.Match(names, 0, ref furthest).Contains(names.Count);
		int failAt = complete ? all.Count : Math.Max(1, Math.Min(furthest, badName));
		Segments = all.GetRange(0, failAt);
		if (complete)
		{
			return 0;
		}
		if (failAt == all.Count)
		{
			error = "Segment missing: the message ends before the rule of " + Type + " is satisfied";
			return Module1.SegmentMissing;
		}
		pos = text.Length - starts[failAt];
		if (failAt == badName)
		{
			error = "Segment '" + names[failAt] + "' (segment " + (failAt + 1) + ") is not defined";
			return Module1.BadSegmentName;
		}
		error = "Segment '" + names[failAt] + "' (segment " + (failAt + 1) + ") is not allowed there by the rule of " + Type;
		return Module1.SegmentMismatch;
	}

	private void SetSeparators(List<string> msh)
	{
		_fs = msh.Count > 1 && msh[1] != "" ? msh[1][0] : '|';
		string encoding = msh.Count > 2 ? msh[2] : "";
		_cs = encoding.Length > 0 ? encoding[0] : '^';
		_rs = encoding.Length > 1 ? encoding[1] : '~';
	}

	/// <summary>MSH-1 and MSH-2 hold separators, so they are never split.</summary>
	private bool IsSeparatorField(int field)
	{
		return CurrentName == "MSH" && field <= 2;
	}

	private static string Part(string text, char separator, int number)
	{
		string[] parts = text.Split(separator);
		return number >= 1 && number <= parts.Length ? parts[number - 1] : "";
	}

	private static string SetPart(string text, char separator, int number, string value)
	{
		var parts = new List<string>(text.Split(separator));
		while (parts.Count < number)
		{
			parts.Add("");
		}
		parts[number - 1] = value;
		return string.Join(separator.ToString(), parts);
	}

	public string GetField(int field, int repetition)
	{
		List<string> segment = CurrentSegment;
		if (segment == null || field < 0 || field >= segment.Count)
		{
			return "";
		}
		return repetition == 0 || IsSeparatorField(field) ? segment[field] : Part(segment[field], _rs, repetition);
	}

	public string GetComponent(int field, int repetition, int component)
	{
		string text = GetField(field, Math.Max(repetition, 1));
		return component == 0 || IsSeparatorField(field) ? text : Part(text, _cs, component);
	}

	public bool PutField(int field, int repetition, string value)
	{
		List<string> segment = CurrentSegment;
		if (segment == null || field < 1)
		{
			return false;
		}
		while (segment.Count <= field)
		{
			segment.Add("");
		}
		bool separators = IsSeparatorField(field);
		segment[field] = repetition == 0 || separators ? value : SetPart(segment[field], _rs, repetition, value);
		if (separators)
		{
			SetSeparators(segment);
		}
		return true;
	}

	public bool PutComponent(int field, int repetition, int component, string value)
	{
		repetition = Math.Max(repetition, 1);
		return PutField(field, repetition, component == 0 ? value : SetPart(GetField(field, repetition), _cs, component, value));
	}

	public void InsertSegment(string name)
	{
		var segment = new List<string> { name };
		if (name == "MSH")
		{
			segment.Add(_fs.ToString());
			segment.Add(_cs.ToString() + _rs + "\\&");
		}
		Segments.Insert(Current + 1, segment);
		Current++;
	}

	/// <summary>The message text, each segment ended by the flavor's separator.</summary>
	public string Text()
	{
		StringBuilder text = new StringBuilder();
		string fs = _fs.ToString();
		foreach (List<string> segment in Segments)
		{
			if (segment[0] == "MSH" && segment.Count > 1)
			{
				text.Append("MSH").Append(segment[1]).Append(string.Join(fs, segment.GetRange(2, segment.Count - 2)));
			}
			else
			{
				text.Append(string.Join(fs, segment));
			}
			text.Append(Flavor.SegmentSeparator);
		}
		return text.ToString();
	}

	/// <summary>
	/// The root names the message (ADT_A01), each segment is an element and each field, empty ones
	/// included, a leaf with its text and type; MSH-1 has no element.
	/// </summary>
	public string Xml()
	{
		XmlDocument doc = new XmlDocument();
		XmlElement root = doc.CreateElement(Type == "" ? "Message" : Type.Replace(_cs, '_'));
		doc.AppendChild(root);
		foreach (List<string> fields in Segments)
		{
			XmlElement segment = doc.CreateElement(fields[0]);
			root.AppendChild(segment);
			List<string> types = Flavor.FieldTypes(fields[0]);
			for (int i = fields[0] == "MSH" ? 2 : 1; i < fields.Count; i++)
			{
				XmlElement field = doc.CreateElement(fields[0] + "." + i);
				field.SetAttribute("type", i <= types.Count ? types[i - 1] : "");
				field.InnerText = fields[i];
				segment.AppendChild(field);
			}
		}
		return doc.OuterXml;
	}
}
