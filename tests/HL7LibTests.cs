/*
 * Checks the HL7LIB message and flavor wrappers on top of the toolkit functions. It reads a sample
 * message back by segment, field, repetition and component, and checks the code and position of
 * each read error. It also builds and writes a message, produces both XML forms, and loads and
 * reloads the flavor files. Tests that alter rule files first copy segDefs.231 and msgRules.231
 * into a fresh folder through CopyFlavor, so the copies in the working directory stay as they
 * were.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using HL7LIB;
using HL7Library;
using Xunit;

public class HL7LibTests
{
	[Fact]
	public void ReadsFieldsComponentsAndRepetitionsBack()
	{
		Message msg = TestData.Read(TestData.Adt);
		Assert.Equal("ADT^A01", msg.GetMessageType());
		Assert.Equal("MSH", msg.ReadFirstSegm());
		// In MSH, field 1 is the field separator and field 2 holds the encoding characters, so
		// both come back as written instead of being split on.
		Assert.Equal("|", msg.ReadFieldValue(1));
		Assert.Equal("^~\\&", msg.ReadFieldValue(2));
		Assert.Equal("MSG1", msg.ReadFieldValue(10));
		// The arguments pick field 9, repetition 1, component 2, which is the A01 of ADT^A01.
		Assert.Equal("A01", msg.ReadComponentValue(9, 1, 2, 0));
		Assert.Equal("EVN", msg.ReadNextSegment());
		Assert.Equal("PID", msg.ReadNextSegment());
		// The toolkit counts the fields after the segment name (segment.Count - 1), so the name
		// itself is not included.
		Assert.Equal(8, msg.GetNumberOFFields());
		Assert.Equal("67890", msg.ReadFieldValue(3, 2));
		// Component 4 comes back whole, with its & subcomponents left in place.
		Assert.Equal("HOSP&1.2.3&ISO", msg.ReadComponentValue(3, 1, 4, 0));
		Assert.Equal("John", msg.ReadComponentValue(5, 1, 2, 0));
		// A field past the end of the segment reads as empty instead of failing.
		Assert.Equal("", msg.ReadFieldValue(20));
		Assert.Equal("PV1", msg.ReadNextSegment());
		// Past the last segment, HL7NextSegm keeps Current at Segments.Count, and the name read
		// there is empty.
		Assert.Equal("", msg.ReadNextSegment());
		Assert.Equal(TestData.Adt, msg.ToString());

		// A Flavor made from the version string alone also reads the sample.
		Message byVersion = new Message(new Flavor(".231"));
		byVersion.Read(TestData.Adt);
		Assert.Equal("ADT^A01", byVersion.GetMessageType());
	}

	[Theory]
	[InlineData("PV1|1|I\r", "PV1|1|I\rZZZ|1\r", 8193, "\rZZZ|1", "PV1")]
	[InlineData("\rPV1|1|I\r", "\rEVN|A01\rPV1|1|I\r", 257, "\rEVN|A01", "PID")]
	[InlineData("PV1|1|I\r", "", 8457, "\r", "PID")]
	[InlineData("ADT^A01", "ADT^Z99", 8452, "MSH|", "MSH")]
	[InlineData("MSH|", "XSH|", 8449, "XSH|", "")]
	public void ReportsErrorsAndKeepsWhatWasRead(string from, string to, int code, string offending, string lastRead)
	{
		// Each row breaks one part of the sample and expects one error. ZZZ gives 8193, EVN out of
		// place gives 257, a removed PV1 gives 8457, the type Z99 gives 8452, and a header renamed
		// to XSH gives 8449.
		string text = TestData.Adt.Replace(from, to);
		Message msg = new Message(new Flavor("", ".231"));
		ReadException ex = Assert.Throws<ReadException>(() => msg.Read(text));
		Assert.Equal(code, ex.Code);
		Assert.StartsWith("HL7ImExa (E): ", ex.Message);
		// Pos counts back from the end of the text. Text.Length - Pos - 1 is where the offending
		// part starts, so Pos 0 points at the last character.
		Assert.StartsWith(offending, text.Substring(text.Length - ex.Pos - 1));
		// The segments read before the error stay in the message, and this loop finds the last
		// one.
		string name = msg.ReadFirstSegm(), last = "";
		while (name != "")
		{
			last = name;
			name = msg.ReadNextSegment();
		}
		Assert.Equal(lastRead, last);
		msg.ReadFirstSegm();
		// When the header was refused nothing was kept, so field 10 reads empty; otherwise MSH and
		// its MSG1 survived.
		Assert.Equal(lastRead == "" ? "" : "MSG1", msg.ReadFieldValue(10));
	}

	[Theory]
	[InlineData("ADT^A04")]
	[InlineData("ACK^A01")]
	public void FollowsAliasesAndFirstComponents(string type)
	{
		string text = type == "ACK^A01" ? "MSH|^~\\&|A|B|C|D|1||ACK^A01|2|P|2.3.1\rMSA|AA|MSG1\r" : TestData.Adt.Replace("ADT^A01", type);
		Assert.Equal(type, TestData.Read(text).GetMessageType());
	}

	[Fact]
	public void UsesTheSeparatorsOfTheMessageAndOfTheFlavor()
	{
		// The field separator becomes #, the component separator $, and each segment ends with \n.
		// The flavor is given "\n", while # and $ are taken from the message's own MSH.
		string text = TestData.Adt.Replace('|', '#').Replace('^', '$').Replace('\r', '\n');
		IHL7.IMessage msg = FlavorFactory.CreateFlavor("", ".231", "\n").CreateMessage();
		msg.Read(text);
		Assert.Equal("ADT$A01", msg.GetMessageType());
		msg.ReadFirstSegm();
		msg.ReadNextSegment();
		msg.ReadNextSegment();
		// A field comes back raw, with the message's own $ separators left in it.
		Assert.Equal("Doe$John$Q", msg.ReadFieldValue(5));
		Assert.Equal(text, msg.ToString());
	}

	[Fact]
	public unsafe void BuildsAndWritesAMessage()
	{
		Message msg = new Message(new Flavor("", ".231"));
		msg.InsertSegment("MSH");
		msg.PutField("|", 1, 0);
		msg.PutField("^~\\&", 2, 0);
		msg.PutField("APP", 3, 0);
		msg.PutComponent("ACK", 9, 0);
		msg.PutComponentN("A01", 9, 1);
		msg.PutField("7", 10, 0);
		msg.InsertSegment("MSA");
		msg.PutField("AA", 1, 0);
		msg.PutField("X", 2, 0);
		msg.PutField("Y", 2, 2);
		msg.ReadFirstSegm();
		// Back at MSH, repetition 1 replaces the APP written with repetition 0, as the expected
		// text shows.
		msg.PutField("NEW", 3, 1);
		const string expected = "MSH|^~\\&|NEW||||||ACK^A01|7\rMSA|AA|X~Y\r";

		byte[] buffer = new byte[100];
		fixed (byte* bytes = buffer)
		{
			// WriteHL7Message returns the number of bytes written, and that number equals the text
			// length here.
			Assert.Equal(expected.Length, msg.WriteHL7Message(bytes, buffer.Length));
			IntPtr start = (IntPtr)bytes;
			// The fixed pointer is copied to an IntPtr because a fixed local cannot be used inside
			// a lambda. With 10 bytes the toolkit returns -1, and the wrapper turns that into an
			// exception.
			Assert.Throws<ApplicationException>(() => msg.WriteHL7Message((byte*)start, 10));
		}
		Assert.Equal(expected, System.Text.Encoding.Default.GetString(buffer, 0, expected.Length));
		Assert.Equal("ACK^A01", TestData.Read(expected).GetMessageType());
	}

	[Fact]
	public void WritesOneTypedLeafPerFieldInXML()
	{
		XmlDocument doc = new XmlDocument();
		// The root is named after the type with ^ turned into _, and it has one child per segment.
		// MSH starts at MSH.2.
		doc.LoadXml(TestData.Read(TestData.Adt).WriteXML());
		Assert.Equal("ADT_A01", doc.DocumentElement.Name);
		Assert.Equal(new[] { "MSH", "EVN", "PID", "PV1" }, doc.DocumentElement.ChildNodes.Cast<XmlNode>().Select(n => n.Name));
		XmlNode msh = doc.DocumentElement.FirstChild;
		Assert.Equal("MSH.2", msh.FirstChild.Name);
		Assert.Equal(11, msh.ChildNodes.Count);
		XmlNode pid = doc.DocumentElement.ChildNodes[2];
		Assert.Equal(8, pid.ChildNodes.Count);
		// An empty field still gets its own empty element, and components are not split into
		// elements.
		Assert.Equal("", pid.ChildNodes[1].InnerText);
		Assert.Equal("Doe^John^Q", pid.ChildNodes[4].InnerText);
		Assert.Equal("XPN", pid.ChildNodes[4].Attributes["type"].Value);
	}

	[Theory]
	[InlineData("ADTA01", "MSH EVN PID PD1 PV1 OBX")]
	[InlineData("ADTA08", "MSH EVN PID PD1 PV1 OBX")]
	[InlineData("ACKA01", "MSH MSA ERR")]
	public void WritesTheStructureOfARule(string code, string segments)
	{
		XmlDocument doc = new XmlDocument();
		// Rule codes are written without a separator. ADTA08 lists the same segments as ADTA01,
		// and the MSH definition holds 18 fields.
		doc.LoadXml(TestData.Read(TestData.Adt).WriteMessageStructureToXML(code));
		Assert.Equal(code, doc.DocumentElement.Name);
		Assert.Equal(segments, string.Join(" ", doc.DocumentElement.ChildNodes.Cast<XmlNode>().Select(n => n.Name)));
		XmlNode msh = doc.DocumentElement.FirstChild;
		Assert.Equal(18, msh.ChildNodes.Count);
		Assert.Equal("CM_MSG", msh.ChildNodes[7].Attributes["type"].Value);
	}

	[Fact]
	public void RejectsAStructureWithoutRule()
	{
		// With no rule, HL7StructXML returns null, and the wrapper throws.
		Assert.Throws<ApplicationException>(() => TestData.Read(TestData.Adt).WriteMessageStructureToXML("ZZZZ99"));
	}

	[Fact]
	public void ReloadReachesTheNextCallerOfTheFactory()
	{
		string folder = CopyFlavor();
		IHL7.IFlavor flavor = FlavorFactory.CreateFlavor(folder, ".231", "\r");
		string text = TestData.Adt.Replace("ADT^A01", "ADT^Z99");
		Assert.Equal(8452, Assert.Throws<ReadException>(() => flavor.CreateMessage().Read(text)).Code);

		// The appended line makes Z99 follow the ADTA01 rule once the files are read again.
		File.AppendAllText(folder + "msgRules.231", "ADTZ99;ADTA01\n");
		flavor.ReloadStructure();
		IHL7.IFlavor again = FlavorFactory.CreateFlavor(folder, ".231", "\r");
		// The factory hands back the same flavor object for the same arguments, so a reload
		// reaches every later caller.
		Assert.Same(flavor, again);
		again.CreateMessage().Read(text);
	}

	[Theory]
	[InlineData("segDefs.231", null)]
	[InlineData("segDefs.231", "ABC ST OPT NO_RPT Field\n1 ST MAYBE NO_RPT Field\nABC\n")]
	[InlineData("msgRules.231", "ADTA01:MSH [EVN PID\n")]
	[InlineData("msgRules.231", "ADTA01 MSH EVN\n")]
	public void RefusesMissingOrBadFlavorFiles(string file, string content)
	{
		string folder = CopyFlavor();
		if (content == null)
		{
			File.Delete(folder + file);
		}
		else
		{
			File.AppendAllText(folder + file, content);
		}
		// The Flavor constructor refuses a missing file or a malformed line in either file.
		Assert.Throws<ApplicationException>(() => new Flavor(folder, ".231"));
	}

	private static string CopyFlavor()
	{
		// A GUID-named folder gives each test its own copy. The trailing separator is there
		// because callers append file names directly.
		string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
		Directory.CreateDirectory(folder);
		File.Copy("segDefs.231", folder + "segDefs.231");
		File.Copy("msgRules.231", folder + "msgRules.231");
		return folder;
	}
}
