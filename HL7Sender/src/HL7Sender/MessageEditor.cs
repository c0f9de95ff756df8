/*
 * Shows an HL7 message as editable text beside a tree of its parsed structure, and keeps the two
 * in step. LoadMessage and every text change parse the text through HL7LIB into XML, and
 * LoadNodeToTreeView turns that XML into tree nodes whose Tag encodes a place in the text: a
 * segment number, a "segment:field" pair, or a comma list of segment numbers for a node above
 * segments. A click on a node starts tmrMain, whose tick decodes the tag and selects the matching
 * span in the text box. Moving the caret goes the other way: HandleCursor maps the caret to a line
 * and a '|' field and selects that node. Both directions treat each text line as one segment, with
 * lines separated by "\r\n".
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using HL7LIB;
using System.Xml.Serialization;

namespace HL7Sender
{
    public partial class MessageEditor : UserControl
    {
        private string _PathToFlavor;
        private string _MsgVersion;
        private int _CurLinesNum = 0;
        private int _CurLength = 0;
        /// <summary>
        /// Segment and field counters used only while LoadNodeToTreeView builds the tree; LoadTree
        /// resets them to 0 and 1 before each build.
        /// </summary>
        private int _CurSegNum = 0;
        private int _CurFldNum = 1;
        /// <summary>
        /// The tree builder needs this to tell segment elements from groups and composite fields;
        /// TextChanged is only subscribed in LoadMessage, after this is set.
        /// </summary>
        private SegmentsListParser segParser = null;

        /// <summary>
        /// Start and length of the '|' field that HandleCursor last matched; while the caret stays
        /// inside that range HandleCursor does nothing. Setting the start past the end of the text
        /// forces the next call to recompute.
        /// </summary>
        private int CurrCompStart = 0;
        private int CurrCompLength = 0;

        /// <summary>
        /// Segment nodes in parse order; HandleCursor takes index i here to be text line i.
        /// </summary>
        private List<TreeNode> _segNodes = null;

        public MessageEditor()
        {
            InitializeComponent();

            _segNodes = new List<TreeNode>();
        }

        public void LoadMessage(string MessageText, string PathToFlavor, string MsgVersion)
        {
            _PathToFlavor = PathToFlavor;
            _MsgVersion = MsgVersion;

            // Detached so that setting Text below does not fire txtMessage_TextChanged, which
            // would mark the message edited and parse it a second time.
            txtMessage.TextChanged -= txtMessage_TextChanged;

            // The path is built by plain concatenation, so PathToFlavor has to carry its own
            // trailing separator.
            segParser = new SegmentsListParser(PathToFlavor + "segDefs" + MsgVersion);
            // HL7 segments end in a bare \r, while a multiline TextBox needs \r\n to break lines;
            // all offset arithmetic below counts each line break as 2 characters.
            txtMessage.Text = MessageText.Replace("\r", "\r\n");
            // No caret position can exceed the text length, so this invalidates the cached field
            // range.
            CurrCompStart = txtMessage.Text.Length + 1;
            CurrCompLength = 0;
            // The tree is parsed from the original \r-separated text, not from the converted
            // TextBox text.
            LoadTree(MessageText);
            this.ActiveControl = txtMessage;
            
            _CurLinesNum = txtMessage.Lines.Length;
            _CurLength = txtMessage.Text.Length;

            txtMessage.TextChanged += txtMessage_TextChanged;

            ResetSelection();
        }

        /// <summary>
        /// Rebuilds the tree and _segNodes from scratch on each call. An exception from parsing or
        /// tree building is shown in red in lblStatus instead of propagating; the tree then stays
        /// empty, because the root is only added after a full build.
        /// </summary>
        private void LoadTree(string MessageText)
        {
            _segNodes.Clear();
            tvStruct.Nodes.Clear();

            tvStruct.BeginUpdate();
            try
            {
                _CurFldNum = 1;
                _CurSegNum = 0;

                XmlDocument doc = new XmlDocument();

                Flavor ReadingFlavor = new Flavor(_PathToFlavor, _MsgVersion);
                HL7LIB.Message ReadingMessage = new HL7LIB.Message(ReadingFlavor);
                ReadingMessage.Read(MessageText);
                string XMLData = ReadingMessage.WriteXML();
                doc.LoadXml(XMLData);
                TreeNode tree = new TreeNode(ReadingMessage.GetMessageType());
                // The root tag starts empty and collects every segment number through
                // LoadSegmentToAllHisAliases, so clicking the root selects the whole span of
                // segments.
                tree.Tag = "";

                LoadNodeToTreeView(tree, doc.DocumentElement, "");
                tvStruct.Nodes.Add(tree);

                lblStatus.Text = "Message is valid";
                lblStatus.ForeColor = Color.Green;
            }
            catch (Exception ex)
            {
                lblStatus.Text = ex.Message != "" ? ex.Message : "Message structure is not valid";
                lblStatus.ForeColor = Color.Red;
            }
            finally
            { 
                tvStruct.EndUpdate();
            }
        }

        /// <summary>
        /// Walks the XML children depth first. An element with no child elements becomes a field
        /// node numbered by _CurFldNum and tagged "segment:field"; any other element becomes a
        /// container. A container whose name is in the segment list is a segment: it takes the next
        /// segment number as its tag, adds that number to every ancestor's tag, and is appended to
        /// _segNodes. Other containers are groups or composite fields.
        /// </summary>
        private void LoadNodeToTreeView(TreeNode parTreeViewNode, XmlNode parXMLNod, string XPath)
        {
            TreeNode MyNode;
            string Type = "";

            foreach (XmlNode ChildNode in parXMLNod)
            {
                MyNode = new TreeNode();
                MyNode.Tag = "";
                // Saved so that, after descending into a composite, numbering resumes right after
                // it.
                int FldNum = _CurFldNum;

                // An escaped '<' inside a value appears as "&lt;" in InnerXml, so only real child
                // elements make this test fail.
                if (!ChildNode.InnerXml.Contains("<"))
                {
                    Type = "";
                    if (ChildNode.Attributes["type"] != null)
                    {
                        Type = ChildNode.Attributes["type"].Value.ToString();
                    }

                    MyNode.Text = _CurFldNum + ". " + ChildNode.Name + " (" + Type + ")";
                    if (ChildNode.InnerText != "")
                    {
                        MyNode.ToolTipText = ConvertFromXMLFormat(ChildNode.InnerText);
                    }
                    else
                    {
                        MyNode.ToolTipText = "No value";
                    }
                    // For example "2:5" is the fifth field of the second segment.
                    MyNode.Tag = _CurSegNum + ":" + _CurFldNum;

                    _CurFldNum++;
                }
                else
                {
                    MyNode.Text = ChildNode.Name;
                    // A group node restarts field numbering, so fields are counted from 1 within
                    // each segment, and the parts of a composite field from 1 within the field.
                    _CurFldNum = 1;
                }
                parTreeViewNode.Nodes.Add(MyNode);

                if (ChildNode.InnerXml.Contains("<"))
                {
                    string MyXPath = XPath;

                    if (!segParser.IsSegmentInList(ChildNode.Name))
                    {
                        MyXPath = MyXPath + (MyXPath != "" ? "/" : "") + ChildNode.Name;
                    }
                    else
                    {
                        _CurSegNum++;
                        // Segment numbers start at 1 in document order; this tag is an int, which
                        // tmrMain_Tick handles in its final branch.
                        MyNode.Tag = _CurSegNum;
                        
                        LoadSegmentToAllHisAliases(parTreeViewNode);
                        
                        _segNodes.Add(MyNode);
                    }

                    LoadNodeToTreeView(MyNode, ChildNode, MyXPath);
                    // A composite field inside a segment counts as one field of that segment.
                    if (!segParser.IsSegmentInList(ChildNode.Name))
                    {
                        // Example: a composite met when _CurFldNum is 3 numbers its own parts from
                        // 1, and the next field of the segment is numbered 4.
                        _CurFldNum = FldNum + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Appends the current segment number and a comma to the tag of the given node and each
        /// ancestor, so after the build a group's tag lists its segments in order, such as
        /// "2,3,4,". Every node in the chain has a tag, since each gets one when created.
        /// </summary>
        private void LoadSegmentToAllHisAliases(TreeNode parTreeViewNode)
        { 
            parTreeViewNode.Tag = parTreeViewNode.Tag.ToString() + _CurSegNum + ",";

            if (parTreeViewNode.Parent != null)
            {
                LoadSegmentToAllHisAliases(parTreeViewNode.Parent);
            }
        }

        private string ConvertFromXMLFormat(string ToConvert)
        {
            string Temp = ToConvert.Replace("&lt;", "<");
            Temp = Temp.Replace("&gt;", ">");
            // &amp; is decoded after &lt; and &gt;, so "&amp;lt;" yields the literal text "&lt;"
            // rather than "<".
            Temp = Temp.Replace("&amp;", "&");
            Temp = Temp.Replace("&quot;", "\"");
            Temp = Temp.Replace("&apos;", "'");
            
            return Temp;
        }

        public int GetSpitterPosition()
        { 
            return spMain.SplitterDistance;
        }

        public void SetSpitterPosition(int NewValue)
        {
            spMain.SplitterDistance = NewValue;
        }

        /// <summary>
        /// Returns the \r\n form shown in the box, not the \r-separated form passed to LoadMessage.
        /// </summary>
        public string GetMessageText()
        {
            return txtMessage.Text;
        }

        public void ResetSelection()
        {
            txtMessage.Select(0, 0);
        }

        private void tvStruct_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // A node with an empty tag, such as a group without segments, has no place in the text.
            if (e.Node.Tag != null && e.Node.Tag.ToString() != "")
            {
                tvStruct.SelectedNode = e.Node;
                // The jump into the text happens in the tick handler, which decodes the tag,
                // selects and focuses the text, then stops the timer.
                tmrMain.Start();
            }
            else
            {
                // Moves the caret to the start without selecting anything.
                txtMessage.SelectionStart = 0;
                txtMessage.SelectionLength = 0;
                txtMessage.ScrollToCaret();
            }
        }

        private void FindComponentInTextBox(int SegNum, int ComNum)
        {
            int NewPosition = 0;

            for (int i = 0; i < txtMessage.Lines.Length; i++)
            {
                if (i + 1 < SegNum)
                {
                    NewPosition += txtMessage.Lines[i].Length + 2;
                }
                else
                {
                    string[] LinesTemp = txtMessage.Lines[i].Split('|');
                    for (int j = 0; j < LinesTemp.Length; j++)
                    {
                        if (j < ComNum)
                        {
                            NewPosition += LinesTemp[j].Length + 1;
                        }
                        else
                        {
                            txtMessage.SelectionStart = NewPosition;
                            txtMessage.SelectionLength = LinesTemp[j].Length;
                            txtMessage.ScrollToCaret();
                            txtMessage.Focus();
                            break;
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// segs comes from splitting a tag such as "2,3," on ','; the trailing comma leaves an
        /// empty last element, so the last number sits at Length - 2. Example: line lengths 10, 20,
        /// 15 give start 12 and accumulated length 22 + 17 = 39; subtracting 2 drops the final
        /// \r\n, selecting 37 characters.
        /// </summary>
        private void FindAliasInTextBox(string[] segs)
        {
            int Begin = Convert.ToInt32(segs[0]);
            int End = Convert.ToInt32(segs[segs.Length - 2]);
            int NewPosition = 0;
            int NewLength = 0;

            for (int i = 0; i < txtMessage.Lines.Length; i++)
            {
                if (i + 1 < Begin)
                {
                    NewPosition += txtMessage.Lines[i].Length + 2;
                }
                else
                {
                    if (i + 1 > End)
                    {
                        break;
                    }
                    NewLength += txtMessage.Lines[i].Length + 2;
                }
            }

            txtMessage.SelectionStart = NewPosition;
            txtMessage.SelectionLength = NewLength - 2;
            txtMessage.ScrollToCaret();
            txtMessage.Focus();
        }

        /// <summary>
        /// Selects line SegNum (counted from 1) without its line break.
        /// </summary>
        private void FindSegmentInTextBox(int SegNum)
        {
            int NewPosition = 0;

            for (int i = 0; i < txtMessage.Lines.Length; i++)
            {
                if (i + 1 < SegNum)
                {
                    NewPosition += txtMessage.Lines[i].Length + 2;
                }
                else
                {
                    txtMessage.SelectionStart = NewPosition;
                    txtMessage.SelectionLength = txtMessage.Lines[i].Length;
                    txtMessage.ScrollToCaret();
                    txtMessage.Focus();
                    break;
                }
            }
        }

        /// <summary>
        /// Every edit reparses the whole text, converting \r\n back to the \r separators the parser
        /// gets in LoadMessage; the cached field range is cleared so HandleCursor selects a node in
        /// the new tree.
        /// </summary>
        void txtMessage_TextChanged(object sender, EventArgs e)
        {
            MainForm.Edited = true;

            LoadTree(txtMessage.Text.Replace("\r\n","\r"));
            CurrCompStart = txtMessage.Text.Length + 1;
            CurrCompLength = 0;
            HandleCursor();
        }

        private void tmrMain_Tick(object sender, EventArgs e)
        {
            // The ':' test runs first; a tag with neither ':' nor ',' is converted as a segment
            // number.
            string TreeNodeTag = tvStruct.SelectedNode.Tag.ToString();

            if (TreeNodeTag.Contains(":"))
            {
                string[] segs = tvStruct.SelectedNode.Tag.ToString().Split(':');
                FindComponentInTextBox(Convert.ToInt32(segs[0]), Convert.ToInt32(segs[1]));
            }
            else if (TreeNodeTag.Contains(","))
            {
                string[] segs = tvStruct.SelectedNode.Tag.ToString().Split(',');
                FindAliasInTextBox(segs);
            }
            else
            {
                FindSegmentInTextBox(Convert.ToInt32(tvStruct.SelectedNode.Tag));
            }

            // Stopping here makes each click produce a single jump.
            tmrMain.Stop();
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
        }

        private void txtMessageDown(object sender, MouseEventArgs e)
        {
            HandleCursor();
        }

        private void txtMessageKeyUp(object sender, KeyEventArgs e)
        {
            HandleCursor();
        }

        /// <summary>
        /// Maps the caret to a line and a '|' field and selects the matching node: line i is taken
        /// as _segNodes[i], and field j as that segment node's child j - 1.
        /// </summary>
        private void HandleCursor()
        {
            int CursorPosition = txtMessage.SelectionStart;

            // Inclusive at both ends, matching the <= used when the range is found below.
            if (CursorPosition >= CurrCompStart && CursorPosition <= CurrCompStart + CurrCompLength)
            {
                return;
            }

            int CurrPos = 0;
            int IndexSegment = 0;
            for (int i = 0; i < txtMessage.Lines.Length; i++)
            {
                // Each line spans its length plus 2 for \r\n.
                if (CursorPosition < CurrPos + txtMessage.Lines[i].Length + 2)
                {
                    IndexSegment = i;
                    break;
                }
                CurrPos += txtMessage.Lines[i].Length + 2;
            }

            // Lines beyond the parsed segments, for example when _segNodes is empty after a failed
            // parse, select nothing.
            if (IndexSegment < _segNodes.Count)
            {
                string[] LinesTemp = txtMessage.Lines[IndexSegment].Split('|');
                int IndexFld = 0;
                
                // A caret in the segment name leaves IndexFld at 0 and selects the segment node.
                for (int j = 0; j < LinesTemp.Length; j++)
                {
                    // Example: line "PID|1|ABC" starting at 0 with the caret at 5: "PID" ends at
                    // 3, so CurrPos moves to 4; "1" ends at 5, so field 1 is chosen, the cached
                    // range becomes start 4, length 1, and child 0 is selected. The <= lets a
                    // caret just after a field's last character count as inside it.
                    if (CursorPosition <= CurrPos + LinesTemp[j].Length)
                    {
                        IndexFld = j;

                        CurrCompStart = CurrPos;
                        CurrCompLength = LinesTemp[j].Length;
                        break;
                    }
                    else
                    {
                        CurrPos += LinesTemp[j].Length + 1;
                    }
                }

                if (IndexFld == 0)
                {
                    tvStruct.SelectedNode = _segNodes[IndexSegment];
                    return;
                }

                // Amounts to a bounds check: a field index with no matching child selects nothing.
                for (int i = 0; i < _segNodes[IndexSegment].Nodes.Count; i++)
                {
                    if (i == IndexFld - 1)
                    {
                        tvStruct.SelectedNode = _segNodes[IndexSegment].Nodes[i];
                        return;
                    }
                }
            }
        }
    }
}
