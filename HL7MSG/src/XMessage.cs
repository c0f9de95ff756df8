using System;
using System.Collections.Generic;
using System.Xml;

namespace HL7MSG
{
	/// <summary>
	/// HL7 v2.XML encoding of the messages of one flavor, and the splitting of editor or file text
	/// into messages.
	/// </summary>
	public class XMessage
	{
		/// <summary>
		/// Namespace of HL7 v2.XML documents.
		/// </summary>
		public const string V2XmlNamespace = "urn:hl7-org:v2xml";

		private IHL7.IFlavor _flavor;

		/// <summary>
		/// Component types of each composite data type, from hl7types.xml.
		/// </summary>
		private Dictionary<string, string[]> _types = new Dictionary<string, string[]>();

		/// <summary>
		/// Loads the flavor of the given files and the composite data types.
		/// </summary>
		/// <param name="pathToFlavor">Folder of the flavor files, with its trailing separator</param>
		/// <param name="msgVersion">Version extension, e.g. ".231"</param>
		/// <param name="hl7TypesXmlPath">Path of hl7types.xml</param>
		/// <param name="segmentSeparator">Segment separator text</param>
		public XMessage(string pathToFlavor, string msgVersion, string hl7TypesXmlPath, string segmentSeparator)
		{
			_flavor = HL7Library.FlavorFactory.CreateFlavor(pathToFlavor, msgVersion, segmentSeparator);
			XmlDocument types = new XmlDocument();
			types.XmlResolver = null;
			types.Load(hl7TypesXmlPath);
			foreach (XmlElement type in types.DocumentElement.SelectNodes("type"))
			{
				_types[type.GetAttribute("name")] = type.GetAttribute("components").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			}
		}

		/// <summary>
		/// The flavor of the files this object was made with.
		/// </summary>
		public IHL7.IFlavor Flavor
		{
			get { return _flavor; }
		}

		/// <summary>
		/// Encodes a read message as HL7 v2.XML: the root is named after the message structure,
		/// each segment and each non-empty field repetition is an element, composite fields hold
		/// their components (TYPE.n) and composite components their subcomponents.
		/// </summary>
		/// <param name="message">A read message</param>
		/// <returns>The v2.XML document</returns>
		public XmlDocument HL7XMLV2(IHL7.IMessage message)
		{
			message.ReadFirstSegm();
			string fieldSeparator = message.ReadFieldValue(1);
			// Missing encoding characters take their default values.
			string encoding = message.ReadFieldValue(2);
			encoding += "^~\\&".Substring(Math.Min(encoding.Length, 4));
			XmlDocument plain = new XmlDocument();
			plain.XmlResolver = null;
			plain.LoadXml(message.WriteXML());

			// The third component of MSH-9 names the structure; without it, type and trigger do.
			XmlNode type = plain.DocumentElement.SelectSingleNode("MSH/MSH.9");
			string[] typeParts = type == null ? new string[0] : type.InnerText.Split(encoding[0]);
			string structure = typeParts.Length > 2 && typeParts[2] != "" ? typeParts[2] : plain.DocumentElement.Name;

			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement(structure, V2XmlNamespace);
			doc.AppendChild(root);
			foreach (XmlElement plainSegment in plain.DocumentElement.ChildNodes)
			{
				XmlElement segment = Add(root, plainSegment.Name);
				if (plainSegment.Name == "MSH")
				{
					Add(segment, "MSH.1").InnerText = fieldSeparator;
				}
				foreach (XmlElement field in plainSegment.ChildNodes)
				{
					string fieldType = field.GetAttribute("type");
					bool separators = field.Name == "MSH.2";
					foreach (string repetition in separators ? new string[] { field.InnerText } : field.InnerText.Split(encoding[1]))
					{
						if (repetition == "")
						{
							continue;
						}
						XmlElement element = Add(segment, field.Name);
						if (separators || !_types.ContainsKey(fieldType))
						{
							element.InnerText = repetition;
						}
						else
						{
							AddComponents(element, fieldType, repetition, encoding[0], encoding[3]);
						}
					}
				}
			}
			return doc;
		}

		/// <summary>
		/// Adds the non-empty parts of a composite value as TYPE.n elements; a part of composite
		/// type is split again at the subcomponent separator, when one is given.
		/// </summary>
		private void AddComponents(XmlElement parent, string type, string text, char separator, char subSeparator)
		{
			string[] componentTypes = _types[type];
			string[] parts = text.Split(separator);
			for (int i = 0; i < parts.Length; i++)
			{
				if (parts[i] == "")
				{
					continue;
				}
				XmlElement component = Add(parent, type + "." + (i + 1));
				string componentType = i < componentTypes.Length ? componentTypes[i] : "";
				if (subSeparator != '\0' && _types.ContainsKey(componentType))
				{
					AddComponents(component, componentType, parts[i], subSeparator, '\0');
				}
				else
				{
					component.InnerText = parts[i];
				}
			}
		}

		private static XmlElement Add(XmlElement parent, string name)
		{
			XmlElement element = parent.OwnerDocument.CreateElement(name, V2XmlNamespace);
			parent.AppendChild(element);
			return element;
		}

		/// <summary>
		/// Splits editor or file text (CRLF, LF or CR line ends, blank lines) into messages: each
		/// MSH line starts one, and each segment is ended by the segment separator.
		/// </summary>
		/// <param name="text">The text</param>
		/// <param name="segmentSeparator">Segment separator text; CR when empty</param>
		/// <returns>One string per message, or null when there is none</returns>
		public static string[] FixMessageTextFromGUIOrFile(string text, string segmentSeparator)
		{
			string end = string.IsNullOrEmpty(segmentSeparator) ? "\r" : segmentSeparator;
			List<string> messages = new List<string>();
			foreach (string line in text.Split(new string[] { "\r\n", "\n", "\r", end }, StringSplitOptions.None))
			{
				if (line.Trim() == "")
				{
					continue;
				}
				if (messages.Count == 0 || line.StartsWith("MSH"))
				{
					messages.Add("");
				}
				messages[messages.Count - 1] += line + end;
			}
			return messages.Count == 0 ? null : messages.ToArray();
		}
	}
}
