/*
 * Drives a MessageView editor hosted in a shown form through its public methods, its named child
 * controls and, by reflection, its private handlers. It checks the text box, the status label and
 * the two tree views against TestData.Adt. xUnit builds a new instance for each test, so the
 * constructor reloads the ADT message (version ".231", carriage-return separators) and Dispose
 * closes the form, giving every test the same starting state. Controls are found by name, so
 * renaming txtMessage, lblStatus, tvStruct or tvEventStructure breaks these tests. The last test
 * also drives the RIS simulator form and replays its values into a template file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using CommonControls;
using HL7MSG;
using RISSimulator;
using Xunit;

public class HL7SenderTests : IDisposable
{
	private Form _form = new Form();
	private MessageView _view = new MessageView();

	public HL7SenderTests()
	{
		_view.Dock = DockStyle.Fill;
		_form.Controls.Add(_view);
		_form.Show();
		_view.MessageViewInit("", ".231", "\r");
		_view.LoadMessage(TestData.Adt, "", ".231", "\r", true, false);
	}

	public void Dispose()
	{
		_form.Close();
		_form.Dispose();
	}

	/// <summary>
	/// Searches all descendants, not only direct children. With no match the [0] index throws, and
	/// a control of another type makes the cast throw, so a renamed control fails the test loudly.
	/// </summary>
	private T Find<T>(Control parent, string name) where T : Control
	{
		return (T)parent.Controls.Find(name, true)[0];
	}

	private TextBox Box
	{
		get { return Find<TextBox>(_view, "txtMessage"); }
	}

	private string Status
	{
		get { return Find<Label>(_view, "lblStatus").Text; }
	}

	private TreeNode MessageNode
	{
		// The first root's first child is the loaded message node: its text is the message type
		// and its children are the segments in order.
		get { return Find<TreeView>(_view, "tvStruct").Nodes[0].Nodes[0]; }
	}

	private void Call(string method)
	{
		// Invokes a private parameterless instance method. An unknown name makes GetMethod return
		// null and the call throw, and exceptions from the method arrive wrapped in
		// TargetInvocationException.
		typeof(MessageView).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_view, null);
	}

	[Fact]
	public void LoadsAMessageWithItsTreesAndStatus()
	{
		Assert.Equal("Message is valid", Status);
		// The box shows each carriage-return separator as a CR LF pair.
		Assert.Equal(TestData.Adt.Replace("\r", "\r\n"), Box.Text);
		Assert.Equal("ADT^A01", MessageNode.Text);
		Assert.Equal(new[] { "MSH", "EVN", "PID", "PV1" }, MessageNode.Nodes.Cast<TreeNode>().Select(node => node.Text));
		Assert.Equal("1. Field Separator", MessageNode.Nodes[0].Nodes[0].Text);
		Assert.Equal("2. MSH.2 (ST)", MessageNode.Nodes[0].Nodes[1].Text);
		Assert.Equal("5. PID.5 (XPN)", MessageNode.Nodes[2].Nodes[4].Text);
		Assert.Equal("Doe^John^Q", MessageNode.Nodes[2].Nodes[4].ToolTipText);

		TreeNode rule = Find<TreeView>(_view, "tvEventStructure").Nodes[0].Nodes[0];
		Assert.Equal("ADTA01", rule.Text);
		Assert.Equal(new[] { "MSH", "EVN", "PID", "PD1", "PV1", "OBX" }, rule.Nodes.Cast<TreeNode>().Select(node => node.Text));
		Assert.Equal(19, rule.Nodes[0].Nodes.Count);

		// After StartNewMessage, text typed with LF-only line ends is normalized to CR LF and
		// parsed again.
		_view.StartNewMessage(".231", "\r");
		Box.Text = TestData.Adt.Replace('\r', '\n');
		Assert.Equal(TestData.Adt.Replace("\r", "\r\n"), Box.Text);
		Assert.Equal("Message is valid", Status);
	}

	[Theory]
	[InlineData("PV1|1|I\r\n", "PV1|1|I\r\nNOTE TEXT\r\n", "Message is valid", "PV1|1|INOTE TEXT\r\n")]
	[InlineData("PV1|1|I\r\n", "PV1|1|I\r\nZZZ|1\r\n", "HL7ImExa (E): Segment 'ZZZ'", "ZZZ|1")]
	[InlineData("\r\nPV1|1|I", "\r\nEVN|A01\r\nPV1|1|I", "HL7ImExa (E): Segment 'EVN'", "EVN|A01")]
	[InlineData("PV1|1|I\r\n", "", "HL7ImExa (E): Segment missing", "|M\r\n")]
	public void ParsesWhileTyping(string from, string to, string status, string textAfter)
	{
		// A line with no segment name is joined to the previous line, an unknown segment or a
		// second EVN before PV1 is reported, and deleting PV1 leaves a segment missing.
		Box.Text = Box.Text.Replace(from, to);
		Assert.StartsWith(status, Status);
		// Cutting at the end of the first match and checking the tail asserts that textAfter
		// occurs. When it is absent, IndexOf gives -1, the cut is one character shorter than
		// textAfter, and the check fails.
		Assert.EndsWith(textAfter, Box.Text.Substring(0, Box.Text.IndexOf(textAfter) + textAfter.Length));
		// The structure tree keeps its single root only while the text parses; any error empties
		// it.
		Assert.Equal(status == "Message is valid" ? 1 : 0, Find<TreeView>(_view, "tvStruct").Nodes.Count);
	}

	[Fact]
	public void FindsAndPlacesFieldText()
	{
		// Segment and field numbers are 1-based: segment 3 is PID and field 5 its name. Segment 9
		// does not exist, so the result is an empty string.
		Assert.Equal("Doe^John^Q", _view.GetComponentText(3, 5));
		Assert.Equal("", _view.GetComponentText(9, 1));
		string before = Box.Text;
		// A field past the segment's last one leaves the text unchanged.
		_view.PlaceTextToMessageBySegmentComponent(3, 20, "X");
		Assert.Equal(before, Box.Text);
		_view.PlaceTextToMessageBySegmentComponent(3, 5, "Roe^Jane");
		// GetAllMessagesText separates segments with a bare carriage return, not the CR LF the box
		// shows.
		Assert.Contains("\rPID|1||12345^^^HOSP&1.2.3&ISO~67890||Roe^Jane||19700101|M\r", _view.GetAllMessagesText()[0]);
		Assert.Equal("Message is valid", Status);
		Assert.Equal("Roe^Jane", MessageNode.Nodes[2].Nodes[4].ToolTipText);
	}

	[Fact]
	public void SelectsTheNodeAtTheCaretAndTheTextOfANode()
	{
		TreeView tree = Find<TreeView>(_view, "tvStruct");
		Box.Select(Box.Text.IndexOf("Doe") + 1, 0);
		Call("HandleCursor");
		Assert.Same(MessageNode.Nodes[2].Nodes[4], tree.SelectedNode);
		// The caret at the first character of SFAC, just after the separator, still belongs to
		// MSH.4.
		Box.Select(Box.Text.IndexOf("SFAC"), 0);
		Call("HandleCursor");
		Assert.Equal("4. MSH.4 (HD)", tree.SelectedNode.Text);

		// selectAllField selects the text behind the tree node. That is a field's value, a segment
		// line without its line break, the separator itself for MSH.1, or the whole message
		// without its trailing break.
		tree.SelectedNode = MessageNode.Nodes[1].Nodes[1];
		Call("selectAllField");
		Assert.Equal("20260101120000", Box.SelectedText);
		tree.SelectedNode = MessageNode.Nodes[3];
		Call("selectAllField");
		Assert.Equal("PV1|1|I", Box.SelectedText);
		tree.SelectedNode = MessageNode.Nodes[0].Nodes[0];
		Call("selectAllField");
		Assert.Equal("|", Box.SelectedText);
		tree.SelectedNode = MessageNode;
		Call("selectAllField");
		Assert.Equal(TestData.Adt.Replace("\r", "\r\n").TrimEnd(), Box.SelectedText);
	}

	[Fact]
	public void OpensHL7V2XMLFiles()
	{
		const string ack = "MSH|^~\\&|A|B|C|D|20260101||ACK^A01|2|P|2.3.1\rMSA|AA|MSG1\r";
		XMessage xMessage = new XMessage("", ".231", "hl7types.xml", "\r");
		string both = "";
		foreach (string text in new[] { TestData.Adt, ack })
		{
			IHL7.IMessage msg = xMessage.Flavor.CreateMessage();
			msg.Read(text);
			both += xMessage.HL7XMLV2(msg).OuterXml;
		}
		// No separator follows the GUID, so it becomes a file-name prefix in the temp folder
		// rather than a subfolder.
		string folder = Path.GetTempPath() + Guid.NewGuid();
		// Cutting before the ACK root keeps only the ADT document, so one.xml tests a single
		// message and set.xml tests two under one root.
		File.WriteAllText(folder + "one.xml", both.Substring(0, both.IndexOf("<ACK_A01")));
		File.WriteAllText(folder + "set.xml", "<HL7MessagesSet>" + both + "</HL7MessagesSet>");
		File.WriteAllText(folder + "text.hl7", ack);

		Assert.Equal(TestData.Adt, _view.TryToOpenXML(folder + "one.xml"));
		Assert.Equal(TestData.Adt + ack, _view.TryToOpenXML(folder + "set.xml"));
		Assert.Equal("NotXML", _view.TryToOpenXML(folder + "text.hl7"));
	}

	[Theory]
	[InlineData("btnBuild", "ORMO01", "ZDS|1.2.840.99999.1.2")]
	[InlineData("btnResults", "ORUR01", "ZRP|1|R7^Reader^Rita")]
	public void SimulatorFillsItsTemplate(string button, string template, string expected)
	{
		RISSimulatorInfoList list = new RISSimulatorInfoList();
		RISSimulatorFrm simulator = new RISSimulatorFrm(null, list);
		simulator.Show();
		Find<TextBox>(simulator, "txtInternalID").Text = "4711";
		Find<TextBox>(simulator, "txtLastName").Text = "Roe";
		Find<TextBox>(simulator, "txtFirstName").Text = "Jane";
		Find<TextBox>(simulator, "txtFinding").Text = "No fracture";
		Find<TextBox>(simulator, "txtReadingDocID").Text = "R7";
		Find<TextBox>(simulator, "txtReadingDocLN").Text = "Reader";
		Find<TextBox>(simulator, "txtReadingDocFN").Text = "Rita";
		Find<Button>(simulator, button).PerformClick();
		// The clicked button records the template name here; with _Template.hl7 appended it names
		// the file read from the working folder.
		Assert.Equal(template, simulator.AccessibleDescription);

		// As MainForm places the simulator's values into the template it opens.
		_view.LoadMessage(File.ReadAllText(template + "_Template.hl7"), "", ".231", "\r", true, false);
		foreach (RISSimulatorInfo info in list.Items.Where(item => item.Value != ""))
		{
			string value = info.Value;
			// This ORMO01 field holds the placeholder inside a longer value, so only the
			// placeholder is replaced rather than the whole field.
			if (template == "ORMO01" && info.SegmentNum == 6 && info.ComponentNum == 1)
			{
				value = _view.GetComponentText(6, 1).Replace("YYYYMMDD.HHMMSS.TTT", info.Value);
			}
			_view.PlaceTextToMessageBySegmentComponent(info.SegmentNum, info.ComponentNum, value);
		}
		Assert.Equal("Message is valid", Status);
		string message = _view.GetAllMessagesText()[0];
		Assert.Contains("\rPID|1||4711||Roe^Jane^|", message);
		Assert.Contains("\r" + expected, message);
		// The finding text appears only in the result message, never in the order.
		Assert.Equal(template == "ORUR01", message.Contains("|Finding: No fracture|"));
		// The header keeps the template's sending fields and carries a timestamp of exactly 12
		// digits.
		Assert.Matches(@"^MSH\|\^~\\&\|HL7\|FAC\|\w+\|Test\|\d{12}\|", message);
	}
}
