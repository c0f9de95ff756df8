using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using System.IO;
using System.Drawing;
using HL7MSG;
using HL7Library;
using IHL7;
using HL7Sender;

namespace CommonControls;

/// <summary>
/// Contains main message editing controls and functionality
/// </summary>
public partial class MessageView : UserControl
{
    #region Variable

    /// <summary>
    /// Necessary for add message with invalid structure to definition file 
    /// </summary>
    private string _PathToFlavor = "";

    /// <summary>
    /// Current message version
    /// </summary>
    private string _MsgVersion = "";

    /// <summary>
    /// Current segment separator character 
    /// </summary>
    private string _SegmentSeparator = "\r";

    #endregion

    #region UI Variable

    /// <summary>
    /// Returns or sets numbers of lines in text box
    /// </summary>
    private int _CurLinesNum = 0;

    /// <summary>
    /// Returns or sets current length of text in the text box
    /// </summary>
    private int _CurLength = 0;

    /// <summary>
    /// Returns or sets visible index of segment
    /// </summary>
    private int _CurSegNum = 0;

    /// <summary>
    /// Returns or sets visible index of Field
    /// </summary>
    private int _CurFldNum = 1;

    /// <summary>
    /// Segment parser object
    /// </summary>
    private SegmentsListParser segParser;

    #endregion

    #region Event Tree Variable

    /// <summary>
    /// Returns or sets visible index of Field in Event structure
    /// </summary>
    private int _CurFldNumEvent = 0;

    /// <summary>
    /// Returns or sets Total index of Field in Event structure
    /// </summary>
    private int _TotalFldNumEvent = 0;

    #endregion

    #region Private properties
    /// <summary>
    /// Start offset and length in the box of the field the caret was last found in. HandleCursor
    /// skips work while the caret stays within it.
    /// </summary>
    private int CurrCompStart;
    private int CurrCompLength;
    #endregion

    #region Public properties

    /// <summary>
    /// Hold message tree node list 
    /// </summary>
    private List<TreeNode> _segNodes;

    /// <summary>
    /// Used for checking is message editor has been modified
    /// </summary>
    bool _Edited;

    /// <summary>
    /// Returns or sets whether message editor has been modified
    /// </summary>
    public bool Edited
    {
        get { return _Edited; }
        set { _Edited = value; }
    }

    /// <summary>
    /// Returns true if message box is empty
    /// </summary>
    public bool Empty
    {
        get
        {
            // Whitespace-only text counts as empty.
            return (txtMessage.Text.Trim() == "");
        }
    }

    /// <summary>
    /// Used for detecting whether text in text box has been changed
    /// </summary>
    string _curText;
    #endregion


    /// <summary>
    /// Default Contructor
    /// </summary>
    public MessageView()
    {
        InitializeComponent();
        _segNodes = new List<TreeNode>();
    }


    /// <summary>
    /// Create new messages based on message version and segment separator
    /// </summary>
    /// <param name="MsgVersion">Message version</param>
    /// <param name="SegmentSeparator">Segment separator charecter</param>
    public void StartNewMessage(string MsgVersion, string SegmentSeparator)
    {
        _SegmentSeparator = SegmentSeparator;
        _MsgVersion = MsgVersion;

        HL7Library.FlavorFactory.CreateFlavor(_PathToFlavor, _MsgVersion, _SegmentSeparator);

        // Detached so that clearing the box does not start a parse.
        txtMessage.TextChanged -= txtMessage_TextChanged;
        // The file name is a plain concatenation, so _PathToFlavor must end with a directory
        // separator.
        segParser = new SegmentsListParser(_PathToFlavor + "segDefs" + MsgVersion);
        txtMessage.Text = "";
        // As after MessageViewInit, the first text in the empty box is normalized.
        _curText = "";
        CurrCompStart = 1;
        CurrCompLength = 0;
        _segNodes.Clear();
        tvStruct.Nodes.Clear();
        ActiveControl = txtMessage;

        _CurLinesNum = txtMessage.Lines.Length;
        _CurLength = txtMessage.Text.Length;

        txtMessage.TextChanged += txtMessage_TextChanged;
        ResetSelection();
        ClearEventTree();
    }

    /// <summary>
    /// Load message for editing
    /// </summary>
    /// <param name="MessageText">Message to edit</param>
    /// <param name="PathToFlavor">Path to flavor files</param>
    /// <param name="MsgVersion">Mesage version</param>
    /// <param name="SegmentSeparator">Segment separator charecter</param>
    /// <param name="Option1">Taken from the callers; it changes nothing</param>
    /// <param name="Option2">Taken from the callers; it changes nothing</param>
    public void LoadMessage(string MessageText, string PathToFlavor, string MsgVersion, string SegmentSeparator, bool Option1, bool Option2)
    {
        _PathToFlavor = PathToFlavor;
        _MsgVersion = MsgVersion;
        _SegmentSeparator = SegmentSeparator;

      
        txtMessage.TextChanged -= this.txtMessage_TextChanged;
        segParser = new SegmentsListParser(PathToFlavor + "segDefs" + MsgVersion);
        txtMessage.Text = FixMessageTextToGUI(MessageText);
        _curText = txtMessage.Text;
        // Places the remembered field range past any caret.
        CurrCompStart = txtMessage.Text.Length + 1;
        CurrCompLength = 0;

        // Reattached before LoadTree, so a rewrite of the box inside LoadTree is parsed again.
        txtMessage.TextChanged += txtMessage_TextChanged;

        // The tree is built from the raw argument; LoadTree normalizes it itself.
        LoadTree(MessageText);


        ActiveControl = this.txtMessage;

        _CurLinesNum = txtMessage.Lines.Length;
        _CurLength = txtMessage.Text.Length;
        ResetSelection();
    }


    /// <summary>
    /// Convert message text to GUI appropriate message text
    /// </summary>
    /// <param name="InputMessText">Ougtput message text</param>
    /// <returns>GUI appropriate message text</returns>
    private string FixMessageTextToGUI(string InputMessText)
    {
        string NewMsgText = InputMessText;
        // Other separators are turned into '\r' first, so one rule covers them all.
        if (_SegmentSeparator != "\r")
        {
            NewMsgText = NewMsgText.Replace(_SegmentSeparator, "\r");
        }
        // A bare '\n' is a line break too.
        NewMsgText = NewMsgText.Replace("\r\n", "\r").Replace("\n", "\r");
        // Every segment break becomes "\r\n" and runs of breaks collapse to one. "A\rB\r\rC" gives
        // "A\r\nB\r\nC", "A\r\n\r\nB" gives "A\r\nB" and "A\nB" gives "A\r\nB". The offset arithmetic
        // in the Find methods and HandleCursor counts two characters per line break and depends on
        // this.
        StringBuilder sb = new StringBuilder();
        for (Int32 i = 0; i < NewMsgText.Length; i++)
        {
            if (NewMsgText[i] == '\r')
            {
                if (i < NewMsgText.Length - 1)
                {
                    if (NewMsgText[i + 1] == '\n')
                    {
                        if (i + 1 < NewMsgText.Length - 1)
                        {
                            if (NewMsgText[i + 2] != '\r')
                            {
                                sb.Append("\r\n");
                            }
                        }
                        else
                        {
                            sb.Append("\r\n");
                        }
                    }
                    else
                    {
                        if (NewMsgText[i + 1] != '\r')
                        {
                            sb.Append("\r\n");
                        }
                    }
                }
                else
                {
                    sb.Append("\r\n");
                }
            }
            else
            {
                if (NewMsgText[i] != '\n')
                {
                    sb.Append(NewMsgText[i]);
                }
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Parse message text in order to load message structure 
    /// </summary>
    /// <param name="MessageText">Message text</param>
    private void LoadTree(string MessageText)
    {
        // message structure treeview
        _segNodes.Clear();
        tvStruct.Nodes.Clear();
        tvStruct.BeginUpdate();

        try
        {
            // Field and segment counters restart per LoadTree call, not per message. Segment
            // numbers therefore run on across all messages in the box, as the line counting in the
            // Find methods does.
            _CurFldNum = 1;
            _CurSegNum = 0;

            #region Message structure

            XmlDocument xdDoc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities.
            xdDoc.XmlResolver = null;
            IFlavor hl7Flavor = FlavorFactory.CreateFlavor(_PathToFlavor, _MsgVersion, _SegmentSeparator);
            IMessage msg = null;
            string res = String.Empty;
            string FixedMsgText = String.Empty;
            // The box may hold several messages. Their concatenation is kept to detect whether any
            // pass changed the text.
            string[] NormolizedMsg = XMessage.FixMessageTextFromGUIOrFile(MessageText, _SegmentSeparator);

            foreach (string mess in NormolizedMsg)
            {
                FixedMsgText += mess;
            }


            TreeNode treeRootNode = new TreeNode("Messages");
            string ModifiedText = string.Empty;
            string xml = string.Empty;
            string MsgType = string.Empty;
            TreeNode mainNode = null;
            List<string> MsgTypes = new List<string>();

            foreach (string mess in NormolizedMsg)
            {
                msg = hl7Flavor.CreateMessage();

                res = ParseMessageIterationPass(ref msg, mess);

                // "Reload" means the rules file was extended. Clearing the box first fires
                // TextChanged with empty text, which empties _curText. The next assignment then
                // always fires, is normalized again and is parsed with the reloaded rules. _Edited
                // is reset afterwards because the handler set it.
                if (res == "Reload")
                {
                    txtMessage.Text = "";
                    txtMessage.Text = FixMessageTextToGUI(FixedMsgText);
                    _Edited = false;
                    return;
                }

                ModifiedText += res;

                // Only messages that parsed without changes go into the tree.
                if (res == mess)
                {
                    xml = msg.WriteXML();

                    try
                    {
                        xdDoc.LoadXml(xml);
                    }
                    catch (Exception ex)
                    {
                        lblStatus.Text = ex.Message;
                    }

                    MsgType = msg.GetMessageType();
                    mainNode = new TreeNode(MsgType);

                    mainNode.Tag = "";

                    if (xdDoc != null)
                    {
                        LoadNodeToTreeView(mainNode, xdDoc.DocumentElement, "");
                        MSH_Fields_Patch(mainNode);
                    treeRootNode.Nodes.Add(mainNode);
                        // Types are collected with '^' removed and only once each, so two
                        // "ADT^A01" messages give one "ADTA01".
                        MsgType = MsgType.Replace("^", "");
                        if (!MsgTypes.Contains(MsgType))
                        {
                            MsgTypes.Add(MsgType);
                        }
                    }
                }
            }

            // A pass removed characters, so the box is rewritten and the tree built here is
            // dropped. With the TextChanged handler attached, the assignment parses the shortened
            // text again.
            if (ModifiedText != FixedMsgText)
            {
                txtMessage.Text = FixMessageTextToGUI(ModifiedText);
                return;
            }

            tvStruct.Nodes.Add(treeRootNode);
            treeRootNode.Expand();

            lblStatus.Text = "Message is valid";
            lblStatus.ForeColor = Color.Green;
            LoadEventStructure(MsgTypes);
            #endregion
        }
        catch (Exception e)
        {
            // An empty or whitespace-only box clears the status instead of reporting an error.
            if (txtMessage.Text.Trim() == string.Empty)
            {
                lblStatus.Text = string.Empty;
            }
            else
            {
                // An error carrying only this prefix and no detail is shown as a plain invalid
                // message.
                if (e.Message == "HL7ImExa (E): ")
                {
                    lblStatus.Text = "Message is invalid";
                }
                else
                {
                    lblStatus.Text = e.Message != "" ? e.Message : "Message structure is not valid";
                }
                lblStatus.ForeColor = Color.Red;
            }
        }
        finally
        {
            tvStruct.EndUpdate();
        }
    }

    /// <summary>
    /// Parse message structure try to handle unknown segments and message types
    /// </summary>
    /// <param name="msg">Message</param>
    /// <param name="MessageText">Mesage text</param>
    /// <returns>Handled message text</returns>
    private string ParseMessageIterationPass(ref IMessage msg, string MessageText)
    {
        string output = MessageText;
        try
        {
            msg.Read(MessageText);
        }
        catch (ReadException ex)
        {
            // Index 3 is the character after "MSH", the field separator. Index 4 is the first
            // encoding character, which ExtractInvalidMsgType expects between the two parts of the
            // type. Text shorter than five characters makes Substring throw, and that exception
            // reaches the catch in LoadTree.
            string FieldSeparator = MessageText.Substring(3, 1);
            string ComponentSeparator = MessageText.Substring(4, 1);
            // ex.Pos counts from the end of the text. The reported character sits at index Length
            // - Pos - 1, so with Length 50 and Pos 10 the text splits at index 39, and
            // TextAfterProblem[0] is that character.
            string TextBeforeProblem = MessageText.Substring(0, MessageText.Length - ex.Pos - 1);
            string TextAfterProblem = MessageText.Substring(MessageText.Length - ex.Pos - 1);

            // && binds tighter than ||. Code 257 always enters this branch, while 8193 enters only
            // when the fifth character of the remainder is not the field separator.
            if (ex.Code == 257 || ex.Code == 8193 && TextAfterProblem.Substring(4, 1) != FieldSeparator)
            {
                // unknown segment name

                bool NotHandle = false;
                if (TextAfterProblem[0] == '\r')
                {
                    // segment is on new line
                    // check if it is unknown 
                    // in message definition
                    if (segParser.IsSegmentInList(TextAfterProblem.Substring(1, 3)) && TextAfterProblem.Substring(4, 1) == FieldSeparator)
                    {
                        NotHandle = true;
                    }
                }
                else
                {
                    // found unknown in line
                    NotHandle = true;
                }


                if (!NotHandle)
                {
                    // The '\r' before an unrecognised segment name is dropped, which joins that
                    // line onto the previous segment. Each pass removes one character, so the
                    // recursion ends once Read succeeds or fails in another way.
                    output = TextBeforeProblem + TextAfterProblem.Substring(1);
                    _Edited = true;
                    output = ParseMessageIterationPass(ref msg, output);
                }
                else
                {
                    throw new Exception(ex.Message);
                }

            }
            else if (ex.Code == 8452) //unknown message type
            {
                // Returns "Reload" once a substitute type has been chosen; otherwise the original
                // error is rethrown.
                output = HandleUnknownMessageType(MessageText, FieldSeparator, ComponentSeparator, ex.Message, msg.MessageStructure);
            }
            else if (ex.Code == 8457)// Message structure is defined imporporly
            {
                if (ex.Message != null && ex.Message != "")
                {
                    output = ex.Message;
                }
                else
                {
                    output = "One or more segments of the message are not defined in message structure in msgRules";
                }
                // The error text reaches the status label through the catch in LoadTree.
                throw new Exception(output);

            }
            else
            {
                throw new Exception(ex.Message);
            }
        }

        return output;
    }

    /// <summary>
    /// Handle bad segment name in order to add it to segments definition
    /// </summary>
    /// <param name="MessageText">Message text</param>
    /// <param name="FieldSeparator">Message feild separator charecter</param>
    /// <param name="ComponentSeparator">Component separator charecter</param>
    /// <param name="ex">Read exception</param>
    /// <returns>Handled messag text</returns>
    private string HandleBadSegmentName(string MessageText, string FieldSeparator, string ComponentSeparator, ReadException ex)
    {
        // check if segment exist in definition file
        string output = MessageText;
        bool NotHandle = true;
        string ErrorPart = MessageText.Substring(MessageText.Length - ex.Pos - 1);
        int sepPos = ErrorPart.IndexOf(FieldSeparator);
        string NewSegName = ErrorPart.Substring(1, sepPos - 1);

        if (NewSegName.Length == 3)
        {
            string dialogstr = "Segment '" + NewSegName + "'";
            if (segParser.IsSegmentInList(NewSegName))
            {
                dialogstr += " is not defined or misplaced in the message rule file. \r\nDo you want to";
            }
            else
            {
                dialogstr += " is unknown!!! \r\nDo you want to add it to definition file and";
            }
            dialogstr += " insert it into message rules file?";

            DialogResult res = MessageBox.Show(dialogstr, "Invalid segment name", MessageBoxButtons.YesNo);
            if (res == DialogResult.Yes)
            {
                AddNewSegmentNameToSegDefinitions(NewSegName);
                segParser.Reload();

                InsertSegmentToRuleDefinition(NewSegName, ErrorPart, MessageText, FieldSeparator, ComponentSeparator);
                output = "Reload";

                NotHandle = false;
            }
        }
        if (NotHandle)
        {
            throw new Exception(ex.Message);
        }
        return output;
    }

    /// <summary>
    /// Insert unknown segment name to a message rules definition file
    /// </summary>
    /// <param name="NewSegName">Segment name</param>
    /// <param name="ErrorPart">Error part of the message text</param>
    /// <param name="MessageText">Message text</param>
    /// <param name="FieldSeparator">Field separator charecter</param>
    /// <param name="ComponentSeparator">Component separator charecter</param>
    private void InsertSegmentToRuleDefinition(string NewSegName, string ErrorPart, string MessageText, string FieldSeparator, string ComponentSeparator)
    {
        string MsgType = string.Empty;
        string[] s = MessageText.Split(FieldSeparator[0]);
        if (s.Length > 8)
        {
            // remove component separator from msgtype
            MsgType = s[8].Replace(ComponentSeparator, "");
        }

        string RuleFileName = _PathToFlavor + "msgRules" + _MsgVersion;

        using (StreamReader sr = new StreamReader(RuleFileName))
        {
            string rules = sr.ReadToEnd();
            int j = rules.IndexOf(MsgType);
            string ruleKind = string.Empty;

            if (rules.Substring(j + MsgType.Length) == ";")
            {
                ruleKind = "ac";
            }
            else
            {
                ruleKind = "ss";
            }
        }

    }

    /// <summary>
    /// Add new segment name to segment definition file
    /// </summary>
    /// <param name="NewSegName">Segment name</param>
    private void AddNewSegmentNameToSegDefinitions(string NewSegName)
    {
        string SegmentStructureFileName = _PathToFlavor + "segDefs" + _MsgVersion;


        try
        {
            using (StreamWriter sw = File.AppendText(SegmentStructureFileName))
            {
                sw.WriteLine("");
                sw.WriteLine("");
                for (int i = 1; i <= 20; i++)
                {
                    sw.WriteLine("250  ST  OPT  NO_RPT  Field" + i.ToString());
                }
                sw.Write(NewSegName);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Handle Unknown message type 
    /// </summary>
    /// <param name="MessageText">Message text</param>
    /// <param name="FieldSeparator">Message feild separator character</param>
    /// <param name="ComponentSeparator">Message component separator character</param>
    /// <param name="ErrMessage">Exeption Message text</param>
    /// <param name="structMess">The message structure</param>
    /// <returns>The handled message text</returns>
    private string HandleUnknownMessageType(string MessageText, string FieldSeparator, string ComponentSeparator, string ErrMessage, IFlavor structMess)
    {

        string retStr = MessageText;

        bool NotHandle = true;
        string InvalidMsg = ExtractInvalidMsgType(MessageText, FieldSeparator, ComponentSeparator);
        if (InvalidMsg != string.Empty)
        {
            DialogResult res = MessageBox.Show("Message type is unknown!!! \r\nDo you want to select substitute type?", "", MessageBoxButtons.YesNo);
            if (res == DialogResult.Yes)
            {
                MsgTypeSelectionFrm dlg = new MsgTypeSelectionFrm(_PathToFlavor + "msgRules" + _MsgVersion, InvalidMsg.Substring(0, 3)); // only the first three characters of the unknown type are offered for substitution
                dlg.ShowDialog();

                // The substitute is read from AccessibleDescription. Null leaves the type
                // unhandled, and the error is rethrown.
                if (dlg.AccessibleDescription != null)
                {
                    // The separator is removed before writing. With '^', "ADT^Z99" is stored as
                    // "ADTZ99", the form LoadTree collects types in.
                    AddNewMsgTypeToMsgRules(InvalidMsg.Replace(ComponentSeparator, ""), dlg.AccessibleDescription);
                    // Reloaded after appending, so the next Read sees the new rule.
                    structMess.ReloadStructure();
                    retStr = "Reload";
                    NotHandle = false;
                }
                dlg.Dispose();
            }
        }

        if (NotHandle)
        {
            throw new Exception(ErrMessage);
        }
        return retStr;
    }

    /// <summary>
    /// Extracts unknown message type from message text
    /// </summary>
    /// <param name="MessageText">Message text</param>
    /// <param name="FieldSeparator">Message feild separator character</param>
    /// <param name="ComponentSeparator">Message component separator character</param>
    /// <returns>Invalid message type</returns>
    private string ExtractInvalidMsgType(string MessageText, string FieldSeparator, string ComponentSeparator)
    {
        // Split over the whole text, index 8 is MSH.9, the message type, because MSH.1 is the
        // separator itself and has no element. "MSH|^~\&|a|b|c|d|ts||ADT^A01" gives "ADT^A01" at
        // index 8.
        string[] mess = MessageText.Split(FieldSeparator[0]);  //  FieldSeparator
        // Accepted only if it is at least seven characters long, with the given separator at index
        // 3 and a digit at index 6, as in "ADT^A01".
        if (mess.Length > 8 && mess[8].Length >= 7 &&
            mess[8].Substring(3, 1) == ComponentSeparator &&
            Char.IsDigit(mess[8], 6))
        {
            return mess[8];
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Add new invalid message type and his substitue type to message definition file.
    /// </summary>
    /// <param name="NewType">Invalid Type</param>
    /// <param name="SubstituteType">Substitute message type</param>
    private void AddNewMsgTypeToMsgRules(string NewType, string SubstituteType)
    {

        try
        {
            bool needSeparator = true;
            string MsgRulesFileName = _PathToFlavor + "msgRules" + _MsgVersion;

            //get rid of extra separator, if one is present.
            using (StreamReader sr = new StreamReader(MsgRulesFileName))
            {
                string readFile = sr.ReadToEnd();
                // A line break is added before the entry only when the file is not empty and does
                // not already end in one.
                if (readFile.Length == 0 || readFile[readFile.Length - 1] == '\r' | readFile[readFile.Length - 1] == '\n')
                {
                    needSeparator = false;
                }
            }

            using (StreamWriter sw = File.AppendText(MsgRulesFileName))
            {
                // Each entry has the form "NewType;SubstituteType".
                sw.Write((needSeparator ? "\r\n" : "") + NewType + ";" + SubstituteType);
            }
        }
        catch (Exception ex)
        {
            // Without the rule the message would fail again, so the reason is shown instead.
            throw new ApplicationException("The message rules file was not updated: " + ex.Message);
        }
    }

    #region treeview handling

    /// <summary>
    /// Clear Event treeview
    /// </summary>
    private void ClearEventTree()
    {
        lblEventStructrure.Text = "";
        tvEventStructure.Nodes.Clear();
    }

    /// <summary>
    /// Load event structure
    /// </summary>
    /// <param name="EvTypes">Message event type list</param>
    public void LoadEventStructure(List<string> EvTypes)
    {
        ClearEventTree();

        // Without event types or a version there is nothing to look up, so the tree stays cleared.
        if ((EvTypes != null) && (EvTypes.Count > 0) && (_MsgVersion != ""))
        {
            tvEventStructure.BeginUpdate();

            // Both counters start at 1 and grow together over every typed node of all event types,
            // while _CurFldNum restarts at 1 under each untyped node.
            _CurFldNumEvent = 1;
            _TotalFldNumEvent = 1;
            TreeNode treeRootNode = new TreeNode("MessageTypes");

            try
            {
                IFlavor hl7Flavor = FlavorFactory.CreateFlavor(_PathToFlavor, _MsgVersion, _SegmentSeparator);
                IMessage msg = null;
                String src = String.Empty;
                XmlDocument xdDoc = null;
                TreeNode mainNode = null;

                foreach (string type in EvTypes)
                {
                    msg = hl7Flavor.CreateMessage();
                    src = msg.WriteMessageStructureToXML(type);

                    xdDoc = new XmlDocument();
                    xdDoc.XmlResolver = null;
                    xdDoc.LoadXml(src);

                    mainNode = new TreeNode(type);

                    mainNode.Tag = null;

                    LoadNodeToEventTreeView(mainNode, xdDoc.DocumentElement, "");
                    MSH_Fields_Patch(mainNode);
                    treeRootNode.Nodes.Add(mainNode);
                }
                // The root is added only after every type succeeded. Any failure leaves the event
                // tree and its label empty.
                tvEventStructure.Nodes.Add(treeRootNode);
                lblEventStructrure.Text = "Structure of the messages";

                treeRootNode.Expand();
            }
            catch (Exception)
            {
                //do nothing...
            }
            finally
            {
                tvEventStructure.EndUpdate();
            }
        }
    }

    /// <summary>
    /// Event structure Tree patch for patching MSH.1  and MSH.2 fields
    /// </summary>
    /// <param name="parTreeViewNode"> Tree</param>
    private void MSH_Fields_Patch(TreeNode parTreeViewNode)
    {
        // Assumes the node has at least one child. With none, Nodes[0] throws and the caller's
        // catch handles it.
        TreeNode mshNode = parTreeViewNode.Nodes[0];
        TreeNode fieldNode = null;
        for (int i = 0; i < mshNode.Nodes.Count; i++)
        {
            fieldNode = mshNode.Nodes[i];
            string text = fieldNode.Text;
            // Once "Field Separator" is first, the loop returns at index 0, so patching the same
            // node twice changes nothing.
            if (text.Replace(" ", "").Contains("FieldSeparator")) return;
            int p = text.IndexOf(".");
            // MSH.1 is the field separator itself and has no node of its own, so child i is
            // renumbered i+2: "1. X (ST)" becomes "2. X (ST)". Only the label changes; tags keep
            // the parser's numbers.
            text = (i + 2).ToString() + text.Substring(p);
            fieldNode.Text = text;
        }
        // selectAllField looks for the tag "FieldSeparator".
        mshNode.Nodes.Insert(0, "1. Field Separator");
        mshNode.Nodes[0].Tag = "FieldSeparator";
    }

    /// <summary>
    /// Load a message structure xml node data to a event treeview
    /// </summary>
    /// <param name="parTreeViewNode">ParTreeViewNode</param>
    /// <param name="parXMLNod">Xml document node</param>
    /// <param name="XPath">XML Path</param>
    private void LoadNodeToEventTreeView(TreeNode parTreeViewNode, XmlNode parXMLNod, string XPath)
    {
        TreeNode tn;
        foreach (XmlNode xmlNod in parXMLNod)
        {
            tn = new TreeNode();
            if (xmlNod.Attributes["type"] != null)
            {
                string type = xmlNod.Attributes["type"].Value.ToString();
                tn.Text = _CurFldNum.ToString() + ". " + xmlNod.Name + " (" + type + ")";
                SenderMessageNodeInfo fldLocation = new SenderMessageNodeInfo(_TotalFldNumEvent, _CurFldNumEvent, type, xmlNod.Name, XPath, xmlNod.ParentNode.Name);
                tn.Tag = fldLocation;
                _CurFldNumEvent++;
                _TotalFldNumEvent++;
                _CurFldNum++;
            }
            else
            {
                tn.Text = xmlNod.Name;
                tn.Tag = null;
                _CurFldNum = 1;
            }

            parTreeViewNode.Nodes.Add(tn);

            if (xmlNod.Attributes["type"] == null)
            {
                string nxpath = XPath;
                // Here, only names in the segment list extend the path passed to children.
                if (segParser.IsSegmentInList(xmlNod.Name))
                {
                    nxpath = nxpath + ((nxpath != "") ? "/" : "") + xmlNod.Name;
                }
                LoadNodeToEventTreeView(tn, xmlNod, nxpath);
            }

        }
    }

    /// <summary>
    /// Load a message structure xml node data to a treeview
    /// </summary>
    /// <param name="parTreeViewNode">ParTreeViewNode</param>
    /// <param name="parXMLNod">Xml document node</param>
    /// <param name="XPath">XML Path</param>
    private void LoadNodeToTreeView(TreeNode parTreeViewNode, XmlNode parXMLNod, string XPath)
    {
        TreeNode tn;
        string value = "";
        foreach (XmlNode xmlNod in parXMLNod)
        {
            tn = new TreeNode();
            tn.Tag = "";
            // A node without child elements is a field leaf.
            if (!xmlNod.InnerXml.Contains("<"))
            {
                value = "";
                if (xmlNod.Attributes["type"] != null)
                    value = xmlNod.Attributes["type"].Value.ToString();
                tn.Text = _CurFldNum.ToString() + ". " + xmlNod.Name + " (" + value + ")";
                if (xmlNod.InnerText != "")
                {
                    tn.ToolTipText = ConvertFromXMLFormat(xmlNod.InnerText);
                }
                else
                {
                    tn.ToolTipText = "No value";
                }
                // A leaf tag is "segment:field", e.g. "2:5". The field number is the index after
                // splitting the line on '|', with 0 being the segment name.
                tn.Tag = _CurSegNum.ToString() + ":" + _CurFldNum.ToString();
                _CurFldNum++;
            }
            else
            {
                tn.Text = xmlNod.Name;
                _CurFldNum = 1;
            }

            parTreeViewNode.Nodes.Add(tn);
            if (xmlNod.InnerXml.Contains("<"))
            {
                string nxpath = XPath;
                // Groups that are not segments extend the path; segments are counted instead.
                if (!segParser.IsSegmentInList(xmlNod.Name))
                {
                    nxpath = nxpath + ((nxpath != "") ? "/" : "") + xmlNod.Name;
                }
                else
                {
                    _CurSegNum++;
                    // Segment nodes get an int tag, which selectAllField treats as a whole-line
                    // selection, and they add their number to every ancestor.
                    tn.Tag = _CurSegNum;
                    LoadSegmentToAllHisAliases(parTreeViewNode);
                    _segNodes.Add(tn);
                }
                LoadNodeToTreeView(tn, xmlNod, nxpath);
            }

        }
    }

    /// <summary>
    /// Load segment data in the treeview node tag
    /// </summary>
    /// <param name="parTreeViewNode">Node where segment data are loaded</param>
    private void LoadSegmentToAllHisAliases(TreeNode parTreeViewNode)
    {
        // Tags build up as comma-terminated lists, so a group over segments 2 and 3 gets "2,3,". A
        // null tag concatenates as empty.
        parTreeViewNode.Tag = parTreeViewNode.Tag + _CurSegNum.ToString() + ",";
        if (parTreeViewNode.Parent != null)
        {
            LoadSegmentToAllHisAliases(parTreeViewNode.Parent);
        }
    }

    #endregion

    /// <summary>
    /// Convert string from xml format
    /// </summary>
    /// <param name="ToConvert">String to convert</param>
    /// <returns></returns>
    private string ConvertFromXMLFormat(string ToConvert)
    {
        string output = ToConvert.Replace("&lt;", "<");
        output = output.Replace("&gt;", ">");
        // "&amp;" is replaced after "&lt;" and "&gt;", so "&amp;lt;" yields "&lt;" rather than
        // "<".
        output = output.Replace("&amp;", "&");
        output = output.Replace("&quot;", "\"");
        output = output.Replace("&apos;", "'");
        return output;
    }

    /// <summary>
    /// Sets / gets position of splitter between the "tree" box and "message text" box
    /// parent split will be automatically handled 
    /// </summary>
    /// <returns>Spitter Position</returns>
    public int GetSpitterPosition()
    {
        return spMain.SplitterDistance;
    }

    /// <summary>
    /// Sets / gets position of splitter between the "tree" box and "message text" box
    /// parent split will be automatically handled 
    /// </summary>
    /// <param name="NewValue">New spitter position</param>
    public void SetSpitterPosition(int NewValue)
    {
        spMain.SplitterDistance = NewValue;
    }

    /// <summary>
    /// Gets all messages from message text box
    /// </summary>
    /// <returns>Messages collection each element is a single message</returns>
    public string[] GetAllMessagesText()
    {
        return XMessage.FixMessageTextFromGUIOrFile(txtMessage.Text, _SegmentSeparator);
    }

    /// <summary>
    /// Gets specific message
    /// </summary>
    /// <param name="SelIdx">Message index</param>
    /// <returns>Message</returns>
    public string GetSelectedMessageText(int SelIdx)
    {
        string[] mess = XMessage.FixMessageTextFromGUIOrFile(txtMessage.Text, _SegmentSeparator);
        // A SelIdx outside the message count throws IndexOutOfRangeException.
        return mess[SelIdx];
    }

    /// <summary>
    /// Clear cursor in message text box
    /// </summary>
    public void ResetSelection()
    {
        txtMessage.Select(0, 0);
    }

    #region structure

    /// <summary>
    /// Select the text of the clicked structure node, or reset the cursor if the node holds no location
    /// </summary>
    /// <param name="sender">NA</param>
    /// <param name="e">Clicked node data</param>
    private void tvStruct_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
    {
        if (e.Node.Tag != null && e.Node.Tag.ToString() != "")
        {
            tvStruct.SelectedNode = e.Node;
            // The selection is applied on the next tmrMain tick, after the tree has finished
            // processing the click. The tick stops the timer, so it runs once per click.
            tmrMain.Start();
            return;
        }
        // A node without a tag, or with an empty one, moves the caret to the start.
        txtMessage.SelectionStart = 0;
        txtMessage.SelectionLength = 0;
        txtMessage.ScrollToCaret();
    }

    /// <summary>
    /// Select single segment component in the text box
    /// </summary>
    /// <param name="SegNum">Segment number</param>
    /// <param name="ComNum">Component number</param>
    /// <returns>false when the text has no such component</returns>
    bool FindComponentInTextBox(int SegNum, int ComNum)
    {

        int textLength = 0;
        int Seg = 0;
        for (int i = 0; i < txtMessage.Lines.Length; i++)
        {
            if (txtMessage.Lines[i] != "")
            {
                Seg++;
            }
            if (Seg < SegNum)
            {
                textLength += (txtMessage.Lines[i].Length + 2);
            }
            else
            {
                // Lines are split on a literal '|', whatever the message's field separator is.
                string[] fl = txtMessage.Lines[i].Split('|');
                for (int j = 0; j < fl.Length; j++)
                {
                    if (j < ComNum)
                    {
                        // In "PID|1|12345", ComNum 2 selects "12345" at 4 + 2 = 6 characters past
                        // the line start.
                        textLength += fl[j].Length + 1;
                    }
                    else
                    {
                        txtMessage.SelectionStart = textLength;
                        txtMessage.SelectionLength = fl[j].Length;
                        txtMessage.ScrollToCaret();
                        txtMessage.Focus();
                        return true;
                    }
                }
                // A ComNum at or past the field count selects nothing and keeps the previous
                // selection.
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Select message block in the text box
    /// </summary>
    /// <param name="segs">Message header locations information</param>
    void FindAliasInTextBox(string[] segs)
    {
        int Seg = 0;

        int BlockBegin = Convert.ToInt32(segs[0]);
        // The trailing comma leaves an empty last element, so the last segment number sits at
        // Length - 2: "2,3," splits into "2", "3" and "".
        int BlockEnd = Convert.ToInt32(segs[segs.Length - 2]);
        int TextBegin = 0;
        int TextEnd = 0;
        for (int i = 0; i < txtMessage.Lines.Length; i++)
        {
            if (txtMessage.Lines[i] != "")
            {
                Seg++;
            }
            if (Seg < BlockBegin)
            {
                TextBegin += (txtMessage.Lines[i].Length + 2);
            }
            else
            {
                // Ends after the block's last segment, before any blank line that follows it.
                if (Seg > BlockEnd || Seg == BlockEnd && txtMessage.Lines[i] == "")
                {
                    break;
                }
                TextEnd += (txtMessage.Lines[i].Length + 2);
            }
        }

        txtMessage.SelectionStart = TextBegin;
        // Subtracting two drops the line break after the block. Lines "PID|1" and "PV1|1" give
        // TextEnd 14, and 12 characters are selected.
        txtMessage.SelectionLength = TextEnd - 2;
        txtMessage.ScrollToCaret();
        txtMessage.Focus();
    }

    /// <summary>
    /// Select the first appearance of segment
    /// </summary>
    /// <param name="SegNum">Segment number</param>
    void FindSegmentInTextBox(int SegNum)
    {
        int textLength = 0;
        int Seg = 0;
        for (int i = 0; i < txtMessage.Lines.Length; i++)
        {
            if (txtMessage.Lines[i] != "")
            {
                Seg++;
            }
            if (Seg < SegNum)
            {
                textLength += (txtMessage.Lines[i].Length + 2);
            }
            else
            {
                txtMessage.SelectionStart = textLength;
                txtMessage.SelectionLength = txtMessage.Lines[i].Length;
                txtMessage.ScrollToCaret();
                txtMessage.Focus();
                return;
            }
        }
    }

    /// <summary>
    /// replace \n with \r\n in the txtbox if nessesary
    /// </summary>
    /// <param name="sender">NA</param>
    /// <param name="e">NA</param>
    private void txtMessage_TextChanged(object sender, EventArgs e)
    {
            // The whole box is normalized only while _curText is empty. A paste into an empty box
            // therefore gets "\r\n" lines, while later edits are parsed as typed. The handler is
            // detached so the rewrite does not re-enter.
            if (_curText == "")
            {
                    txtMessage.TextChanged -= this.txtMessage_TextChanged;
                    txtMessage.Text = FixMessageTextToGUI(txtMessage.Text);
                    txtMessage.TextChanged += txtMessage_TextChanged;
            }

            _curText = txtMessage.Text;
        _Edited = true;

        LoadTree(txtMessage.Text);
        // Puts the remembered field range past any caret, so HandleCursor recounts.
        CurrCompStart = txtMessage.Text.Length + 1;
        CurrCompLength = 0;


        HandleCursor();
    }

    /// <summary>
    /// Timer tick selects segment or component in the text box
    /// </summary>
    /// <param name="sender">NA</param>
    /// <param name="e">NA</param>
    private void tmrMain_Tick(object sender, EventArgs e)
    {
        selectAllField();
        tmrMain.Stop();
    }
    #endregion

    /// <summary>
    /// Selecte segment or component in the text box
    /// </summary>
    private void selectAllField()
    {
        if (tvStruct.SelectedNode == null || tvStruct.SelectedNode.Tag == null)
        {
            return;
        }
        string selTag = tvStruct.SelectedNode.Tag.ToString();
        if (selTag == "FieldSeparator")
        {
            // Offset 3 is the character after "MSH" on the first line of the box.
            txtMessage.Select(3, 1);
            return;
        }
        if (selTag.Contains(":"))
        {
            string[] comp = tvStruct.SelectedNode.Tag.ToString().Split(':');
            FindComponentInTextBox(Convert.ToInt32(comp[0]), Convert.ToInt32(comp[1]));
        }
        else if (selTag.Contains(","))
        {
            string[] aliases = tvStruct.SelectedNode.Tag.ToString().Split(',');
            FindAliasInTextBox(aliases);
        }
        else
        {
            FindSegmentInTextBox(Convert.ToInt32(tvStruct.SelectedNode.Tag));
        }

    }

    public void PlaceTextToMessageBySegmentComponent(Int32 SegNum, Int32 ComNum, String Value)
    {
        // Value replaces the component, and a position that is not in the text changes nothing.
        // The change fires TextChanged and the tree is rebuilt.
        if (FindComponentInTextBox(SegNum, ComNum))
        {
            txtMessage.SelectedText = Value;
        }
    }

    public string GetComponentText(Int32 SegNum, Int32 ComNum)
    {
        // If no component matches, the text is empty.
        return FindComponentInTextBox(SegNum, ComNum) ? txtMessage.SelectedText : "";
    }

    /// <summary>
    /// If tvStruct is opened - handle cursor , else - do the usually
    /// </summary>
    /// <param name="sender">NA</param>
    /// <param name="e">NA</param>
    private void txtMessageDown(object sender, MouseEventArgs e)
    {
        HandleCursor();
    }

    /// <summary>
    /// If tvStruct is opened - handle cursor , else - do the usually
    /// </summary>
    /// <param name="sender">NA</param>
    /// <param name="e">NA</param>
    private void txtMessageKeyUp(object sender, KeyEventArgs e)
    {
        // Enter edits the text, and txtMessage_TextChanged already ends with HandleCursor.
        if (e.KeyCode == Keys.Return)
        {
            return;
        }
        HandleCursor();
    }

    /// <summary>
    /// Handle cursor - select and fix mouse down/key up event 
    /// in order to make window work as IHE Gazelle hl7 message editors do
    /// </summary>
    private void HandleCursor()
    {
        int txtBoxPosition = txtMessage.SelectionStart;
        // While the caret stays inside the last found field, both ends included, nothing is
        // recomputed. Setting CurrCompStart to the text length plus one puts the range past any
        // caret and forces a recount.
        if (txtBoxPosition >= CurrCompStart && txtBoxPosition <= CurrCompStart + CurrCompLength)
        {
            return;
        }
        int textLength = 0;
        int segNum = 0;
        int totalSeg = 0;
        for (int i = 0; i < txtMessage.Lines.Length; i++)
        {
            //calculate Segment number and total segment length
            if (txtMessage.Lines[i] == "")
            {
                // Blank lines are counted so that segNum becomes the zero-based index among
                // non-empty lines, matching the order of _segNodes.
                totalSeg++;
            }
            // Each line takes its length plus two for "\r\n".
            if (txtBoxPosition < textLength + txtMessage.Lines[i].Length + 2)
            {
                segNum = i - totalSeg;
                break;
            }
            textLength += (txtMessage.Lines[i].Length + 2);
        }
        // Lines with no node, such as those after a failed parse that left _segNodes empty, change
        // nothing.
        if (segNum < _segNodes.Count)
        {
            // segNum + totalSeg gives back the line index.
            string[] fl = txtMessage.Lines[segNum + totalSeg].Split('|');
            //calculate component number and total component length
            int check = 0;
            // A line with a single '|' maps to the first child without updating the remembered
            // field range.
            if (fl.Length == 2)
            {
                check = 1;
            }
            else
            {
                // A caret in the segment name leaves check at 0, and the segment node is selected.
                for (int j = 0; j < fl.Length; j++)
                {
                    // In "PID|1|12345" starting at offset 0, caret 3 stays in field 0 and selects
                    // the segment node. Caret 4 gives check 1, with CurrCompStart 4 and
                    // CurrCompLength 1.
                    if (txtBoxPosition <= textLength + fl[j].Length)
                    {
                        check = j;
                        CurrCompStart = textLength;
                        CurrCompLength = fl[j].Length;
                        break;
                    }
                    textLength += fl[j].Length + 1;
                }
            }


            // if "check" is 0 - select segment , else - check component
            if (segNum >= 0 && segNum < _segNodes.Count)
            {
                if (check == 0)
                {
                    tvStruct.SelectedNode = _segNodes[segNum];
                    return;
                }
                for (int i = 0; i < _segNodes[segNum].Nodes.Count; i++)
                {
                    if (i == (check - 1))
                    {
                        // In MSH the inserted Field Separator node shifts the children by one.
                        // Text field fl[1] holds MSH.2, which is child 1, not child 0.
                        if (_segNodes[segNum].Text == "MSH")
                        {
                            // With no node after i there is no match, and the selection stays as
                            // it is.
                            if (i + 1 >= _segNodes[segNum].Nodes.Count)
                            {
                                break;
                            }
                            tvStruct.SelectedNode = _segNodes[segNum].Nodes[i + 1];
                            return;
                        }
                        tvStruct.SelectedNode = _segNodes[segNum].Nodes[i];
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Set message editor parametrs
    /// </summary>
    /// <param name="PathToFlavor">Path to flavor fuiles</param>
    /// <param name="MsgVersion">Message version</param>
    /// <param name="SegmentSeparator">Segment separator charecter</param>
    public void MessageViewInit(string PathToFlavor, string MsgVersion, string SegmentSeparator)
    {
        _PathToFlavor = PathToFlavor;
        _MsgVersion = MsgVersion;
        _SegmentSeparator = SegmentSeparator;
        HL7Library.FlavorFactory.CreateFlavor(_PathToFlavor, _MsgVersion, _SegmentSeparator);

        // segment parser
        segParser = new SegmentsListParser(PathToFlavor + "segDefs" + MsgVersion);
        // An empty _curText makes the first text change normalize the whole box.
        _curText = "";
        // Each call adds one more subscription. StartNewMessage and LoadMessage remove one and add
        // one, so they leave the count unchanged. Removing a handler that is not attached does
        // nothing.
        txtMessage.TextChanged += txtMessage_TextChanged;
    }

    /// <summary>
    /// Select the field where user clicks 
    /// </summary>
    /// <param name="sender">NA</param>
    /// <param name="e">NA</param>
    private void txtMessage_DoubleClick(object sender, EventArgs e)
    {
        // The Click before this double click has already moved the tree selection to the node
        // under the caret. This widens the text selection to that node's field or segment.
        selectAllField();
    }

    /// <summary>
    /// Handle cursor
    /// </summary>
    /// <param name="sender">NA</param>
    /// <param name="e">NA</param>
    private void txtMessage_Click(object sender, EventArgs e)
    {
        HandleCursor();
    }


    /// <summary>
    /// Is point (X, Y) inside the text editor panel
    /// </summary>
    /// <param name="editorPoint">Editor Panel Point</param>
    /// <param name="X">X coordith to check</param>
    /// <param name="Y">Y coordinate to check</param>
    /// <returns>true if inside</returns>
    public bool IfPointIsWithinEditor(Point editorPoint, int X, int Y)
    {
        // The text box is taken to begin the tree's width to the right of editorPoint, at the same
        // top. X and Y must use the same coordinates as editorPoint.
        Rectangle editorRect = new Rectangle(editorPoint.X + tvStruct.Width, editorPoint.Y, txtMessage.Width, txtMessage.Height);
        return (editorRect.Contains(X, Y));
    }

    /// <summary>
    /// CRTL + A in textBox Hendling.
    /// </summary>
    /// <param name="sender">NA</param>
    /// <param name="e">NA</param>
    private void txtMessage_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Control && e.KeyCode == Keys.A)
        {
            // A multiline TextBox does not select all on Ctrl+A by itself.
            txtMessage.SelectAll();
        }
    }

    /// <summary>
    /// Clear status message
    /// </summary>
    public void ResetStatus()
    {
        lblStatus.Text = string.Empty;
    }

    /// <summary>
    /// Set current message version and segment separator
    /// </summary>
    /// <param name="MsgVer">Message version</param>
    /// <param name="SegmentSeparator">Segment separator charecter</param>
    public void SetCurrentMsgVersion(string MsgVer, string SegmentSeparator)
    {
        _MsgVersion = MsgVer;
        // Takes effect on the next parse; call UpdateMessage to re-parse the current text.
        _SegmentSeparator = SegmentSeparator;
        HL7Library.FlavorFactory.CreateFlavor(_PathToFlavor, _MsgVersion, _SegmentSeparator);
        segParser = new SegmentsListParser(_PathToFlavor + "segDefs" + _MsgVersion);
    }

    /// <summary>
    /// Update message
    /// </summary>
    public void UpdateMessage()
    {
        if (txtMessage.Text != null)
        {
            LoadTree(txtMessage.Text);
        }
    }
}
