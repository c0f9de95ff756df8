/*
 * Drives an HL7 message editor and sender. Startup runs in a fixed order: resolve the executable
 * directory, open its .config, list message versions, fill the text boxes from settings, restore
 * the window from HL7Sender.ttd, build the version objects, then open a file or start a blank
 * message. Sending goes through SendHL7Message. It validates the text boxes, parses each editor
 * message into _messagesToSend, opens or reuses a TcpClient, stamps the MSH application fields and
 * writes every message through IClientConnection, optionally reading an ACK after each one.
 * Unsaved edits are tracked by the static Edited flag, which a timer copies from
 * messageEditor.Edited. SetMessageVersion must run before any load, parse or XML save, because it
 * refreshes MsgVers and _xMess.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using HL7MSG;
using CommonControls;
using RISSimulator;

namespace HL7Sender
{
    /// <summary>
    /// Maim application form class.
    /// </summary>
    public partial class MainForm : Form
    {
        #region Private fields

        /// <summary>
        /// TcpClient object for connection
        /// </summary>
        private TcpClient tcp_client = null;

        /// <summary>
        /// TcpClient connection.
        /// It is used to open connection and send messages in one of the two
        /// message types
        /// </summary>
        private IClientConnection connection = null;

        /// <summary>
        /// List of IMessage objects, that are need to be send.
        /// There can be one IMessage or messagess structure
        /// with related messages in one IMessage object
        /// </summary>
        private List<IHL7.IMessage> _messagesToSend;

        #endregion

        //------------------------------------------------------------------
        
        public MainForm()
        {
            // Builds the controls. An empty CurrentFilePath makes MainForm_Load start a blank
            // message instead of opening a file.
            InitializeComponent();

            CurrentFilePath = "";
        }

        //------------------------------------------------------------------

        public MainForm(string InitMessagePath)
        {
            InitializeComponent();
            // A path that does not exist is ignored silently: CurrentFilePath keeps its ""
            // initializer and the form starts with a new message.
            if (File.Exists(InitMessagePath))
            {
                CurrentFilePath = InitMessagePath;
            }
        }

        //------------------------------------------------------------------

        /// <summary>
        /// This method updates form Text to end with asterisk
        /// </summary>
        public void SetAsterisk()
        {
            // Compares only the last character, so repeated calls add a single asterisk. It needs
            // a non-empty title, and every title this form assigns is non-empty.
            if (this.Text.Substring(this.Text.Length - 1) != "*")
            {
                this.Text += "*";
            }
        }

        /// <summary>
        /// Set to true only by tmr_Tick. It is cleared by new, load and successful saves, and read
        /// by the close prompt and CheckEditingStatus. Being static, it is shared by every MainForm
        /// instance.
        /// </summary>
        public static bool Edited;

        /// <summary>
        /// Directory of the executable, ending in a backslash. It is the base for the .config file,
        /// the msgRules.* version files, hl7types.xml, the RIS templates and HL7Sender.ttd.
        /// </summary>
        private string PathToVers;

        /// <summary>
        /// An empty value means there is no backing file, so Save falls back to the save dialog. A
        /// value containing ".xml" makes Save write HL7 V2.XML instead of plain text.
        /// </summary>
        private string CurrentFilePath = "";

        /// <summary>
        /// Folder of the last file picked in the save dialog. SaveGUI writes it as the seventh line
        /// of HL7Sender.ttd, and LoadGUI reads it back as the dialog's starting folder.
        /// </summary>
        private string SavePath = "";

        #region Form events

        #region Form loading

        /// <summary>
        /// Stays null if opening the exe configuration fails. Load and save of settings are then
        /// skipped, but SetMessageVersion still reads it when the version combo has no selection.
        /// </summary>
        private System.Configuration.Configuration config;

        private void MainForm_Load(object sender, EventArgs e)
        {
            messageEditor.SetViewMode(MessageViewType.Decoded);

            // Routes library log events into the log box. FormClosed removes the handler again.
            Logger.LogEvent += new Logger.LogEventHandler(logToTextLog);

            _RISList = new RISSimulatorInfoList();

            // Used by the drag-drop handler to open the dropped file later through BeginInvoke.
            m_DelegateOpenFile = new DelegateOpenFile(OpenHL7MessageFromFile);

            // Both flags start cleared so the timer does not mark the title as edited right after
            // startup.
            Edited = false;
            messageEditor.Edited = false;

            try
            {
                // Element 0 is the executable path. Removing everything after the last backslash
                // keeps the folder, so "X:\dir\HL7Sender.exe" becomes "X:\dir\". With no
                // backslash, LastIndexOf gives -1, Remove(0) leaves "", and all file paths become
                // relative to the working directory.
                PathToVers = Environment.GetCommandLineArgs()[0];
                PathToVers = PathToVers.Remove(PathToVers.LastIndexOf("\\") + 1);
                string path = Path.Combine(PathToVers,"HL7Sender.exe");
                // OpenExeConfiguration takes the executable path and opens the .config file that
                // sits beside it.
                config = System.Configuration.ConfigurationManager.OpenExeConfiguration(path);

                // Runs before LoadAllConfigValues, which selects the saved version only when the
                // combo already has items.
                LoadMsgVersions();

                LoadAllConfigValues();
                LoadGUI();

                // Needs both the config and the combo selection. It sets MsgVers and _xMess, which
                // MessageViewInit and the first load depend on.
                SetMessageVersion();
                messageEditor.MessageViewInit(PathToVers, MsgVers,
                    ConfigurationHandler.GetSegmentSeparator(txtSegmentSeparator.Text.Trim()));

                // Opens the command-line file when the constructor accepted one; otherwise starts
                // an empty message.
                if (CurrentFilePath != "")
                {
                    OpenHL7MessageFromFile(CurrentFilePath);
                }
                else
                {
                    NewHL7Message();
                }
            }
            catch(Exception err)
            {
                // Any startup failure is shown, and the remaining steps of the try block are
                // skipped. The timer below still starts.
                MessageBox.Show(err.Message,
                    "HL7 Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // The designer sets no Interval, so the Timer's default period is used for polling the
            // editor's edited state.
            tmr.Start();
        }

        private void logToTextLog(Logger.LogEventArgs e)
        {
            // Appends "Type : Message" and adds no line break of its own.
            txtLog.Text += e.Type.ToString() + " : " + e.Message;
        }

        /// <summary>
        /// Copy all message files to user folder (if files are not exists)
        /// </summary>
        private void CopyMsgVersionFilesToUserFolderIfNeed()
        {
            CopyFilesByName("msgRules");
            CopyFilesByName("segDefs");
        }

        private void CopyFilesByName(string NamePattern)
        {
            // Matches every file in the executable folder named NamePattern with any extension,
            // for example msgRules.231.
            string[] Names = Directory.GetFiles(PathToVers, NamePattern + ".*");
            foreach (string s in Names)
            {
                FileInfo fil = new FileInfo(s);
                string LocDest = PathToVers + fil.Name;
                if (!File.Exists(LocDest))
                {
                    File.Copy(s, LocDest);
                }
            }
        }

        //------------------------------------------------------------------

        private void LoadGUI()
        {
            // Desktop is the fallback starting folder. The seventh line of HL7Sender.ttd overrides
            // it when that line is not empty.
            SavePath = "";
            sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            // The outer catch swallows a missing or unreadable HL7Sender.ttd, so a first run keeps
            // the designer layout.
            try
            {
                // Line order, as SaveGUI writes it: maximized flag, Top, Left, Width, Height,
                // splitter position, save folder.
                using (StreamReader SR = File.OpenText(PathToVers + "HL7Sender.ttd"))
                {
                    try
                    {
                        string s;
                        int i = 0;
                        do
                        {
                            // i advances once per line read, so it selects the value by line
                            // position. Lines after the seventh are read but ignored.
                            s = SR.ReadLine();
                            if (s != null)
                            {
                                switch (i)
                                {
                                    case 0:
                                        if (s == "true")
                                        {
                                            this.WindowState = FormWindowState.Maximized;
                                        }
                                        break;
                                    case 1:
                                        // "-1" marks a bound that was not stored, which SaveGUI
                                        // writes while maximized, and leaves the designer value.
                                        // The value -32000 is replaced with 250.
                                        if (s != "-1")
                                        {
                                            if (s == "-32000")
                                            {
                                                this.Top = 250;
                                            }
                                            else
                                            {
                                                this.Top = Convert.ToInt32(s);
                                            }
                                        }
                                        break;
                                    case 2:
                                        if (s != "-1")
                                        {
                                            if (s == "-32000")
                                            {
                                                this.Left = 250;
                                            }
                                            else
                                            {
                                                this.Left = Convert.ToInt32(s);
                                            }
                                        }
                                        break;
                                    case 3:
                                        if (s != "-1")
                                        {
                                            this.Width = Convert.ToInt32(s);
                                        }
                                        break;
                                    case 4:
                                        if (s != "-1")
                                        {
                                            this.Height = Convert.ToInt32(s);
                                        }
                                        break;
                                    case 5:
                                        // A non-numeric line makes Convert.ToInt32 throw. The
                                        // inner catch shows the error, and the lines after it are
                                        // not applied.
                                        messageEditor.SetSpitterPosition(Convert.ToInt32(s));
                                        break;
                                    case 6:
                                        // An empty line keeps the Desktop default set above.
                                        if (s != "")
                                        {
                                            sfd.InitialDirectory = s;
                                        }
                                        break;
                                }
                                i++;
                            }
                        }
                        while (s != null);
                    }
                    catch (Exception err)
                    {
                        // Reports bad content, such as a non-numeric bound. Failing to open the
                        // file is swallowed silently by the outer catch instead.
                        MessageBox.Show(err.Message,
                            "HL7 Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception) { }
        }

        #endregion

        #region File operations

        /// <summary>
        /// Choosing of file, that contains HL7 message
        /// </summary>
        private void openHL7FileToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // CheckEditingStatus may save first. Cancel aborts the open, while Yes or No
            // continues.
            if (CheckEditingStatus() == DialogResult.Cancel)
            {
                return;
            }

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                OpenHL7MessageFromFile(ofd.FileName);
            }
        }

        private void sendMessageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // false selects plain-text sending rather than HL7 V2.XML.
            SendHL7Message(false);
        }

        private void saveToHL7FileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A message built by the RIS simulator comes from a template, so Save acts as Save As.
            // The same happens when there is no current file yet.
            bool saveAs = RISStarted;
            if (CurrentFilePath == "")
            {
                saveAs = true;
            }
            SaveCurrentHl7messagetoFile(saveAs);
        }

        private void loadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LoadAllConfigValues();
        }

        private void saveToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            SaveAllConfigValues();
        }

        private void OpenHL7MessageFromFile(string FilePath)
        {
            // Refreshes MsgVers and _xMess from the combo so the file is parsed with the selected
            // version.
            SetMessageVersion();

            // "NotXML" means the file is read below as plain text. An empty result stops the open
            // with nothing changed. Any other result is the message text taken from the XML.
            string MessageText = messageEditor.TryToOpenXML(FilePath);

            if (MessageText != "NotXML")
            {
                if (MessageText == string.Empty)
                {
                    return;
                }
            }

            StreamReader sr = null;
            try
            {
                // Set before the file is read, so the new path takes effect even if LoadMessage
                // later throws.
                CurrentFilePath = FilePath;
                if(MessageText == "NotXML" || MessageText == string.Empty)
                {
                    // The last argument enables byte-order-mark detection; without a BOM the
                    // system default code page is used.
                    sr = new StreamReader(FilePath, System.Text.Encoding.Default,true);
                    MessageText = sr.ReadToEnd();
                }
                
                Edited = false;
                messageEditor.Edited = false;
                // Removes the edited marker from the title before the title is replaced with the
                // file name below.
                this.Text = this.Text.Replace("*", "");

                messageEditor.LoadMessage(MessageText, PathToVers, MsgVers, ConfigurationHandler.GetSegmentSeparator(txtSegmentSeparator.Text.Trim()), true, false);

                // The designer leaves Save and Save As disabled; they become usable once any
                // message is loaded or created.
                saveAsToolStripMenuItem.Enabled = true;
                saveToHL7FileToolStripMenuItem.Enabled = true;

                FileInfo fil = new FileInfo(FilePath);
                this.Text = "HL7 Sender  - " + fil.Name;
                
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message,
                    "HL7 Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }
        }
        
        private void SetMessageVersion()
        {
            // Combo items are file extensions such as ".231". Without a selection, the
            // MsgConfigVersion setting is used instead.
            if (cbMessageConfiguratuionVersions.SelectedItem != null)
            {
                MsgVers = cbMessageConfiguratuionVersions.SelectedItem.ToString();
            }
            else
            {
                MsgVers = config.AppSettings.Settings["MsgConfigVersion"].Value;
            }
            // Adds the leading dot that setting values may lack, so "231" becomes ".231". An empty
            // version makes Substring throw.
            if (MsgVers.Substring(0,1) != ".")
            {
                MsgVers = "." + MsgVers;
            }

            // Rebuilt on every call using hl7types.xml from the executable folder. Both the V2.XML
            // send and SaveAsXMLV2 use the version chosen at the latest call.
            _xMess = new XMessage(PathToVers, MsgVers,
                Path.Combine(PathToVers, "hl7types.xml"),
                ConfigurationHandler.GetSegmentSeparator(txtSegmentSeparator.Text.Trim()));
        }

        #endregion

        #region Message send related methods

        /// <summary>
        /// This method cheks all variables are not throws any errors during the messages sending
        /// and fills _messagesToSend collection with need IMessage objects
        /// </summary>
        private bool CheckValuesBeforeSendAndFillMessagesToSend()
        {

            // Field parsing must succeed before any message is parsed. FillMessagesToSend appends
            // to _messagesToSend, which SendHL7Message has just cleared.
            if (!CheckValuesBeforeSend())
                return false;

            if (!FillMessagesToSend())
                return false;

            return true;
        }

        /// <summary>
        /// This method cheks all variables are not throws any errors during the messages sending

        /// </summary>
        /// <returns>
        /// Bool value that shows that all variables are fine
        /// for message sending
        /// </returns>
        private bool CheckValuesBeforeSend()
        {
            // Stores the parsed bytes in _prefix and _suffix. SendRequest and ReadResponse read
            // these fields later to frame and unframe each message.
            if (!CheckAndGetPrefixSuffix(ref _prefix, txtMLPEnvelopePrefix.Text, "Prefix"))
                return false;
            if (!CheckAndGetPrefixSuffix(ref _suffix, txtMLPEnvelopeSuffix.Text, "Suffix"))
                return false;

            try
            {
                // Convert.ToInt32 throws on text that is not a number or does not fit an int. The
                // port range is not checked here: TcpClient.Connect rejects it later, in
                // OpenConnection.
                _portToSend = Convert.ToInt32(txtRemoteApplicationPort.Text);
            }
            catch (Exception)
            {
                MessageBox.Show("Remote application port value is not correct!!!",
                    "HL7 Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            try
            {
                _maxMessageLength = Convert.ToInt32(txtMaxMessageLength.Text);
            }
            catch (Exception)
            {
                MessageBox.Show("Max message length value is not correct!!!",
                    "HL7 Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            try
            {
                _sendTimeout = Convert.ToInt32(txtSendConnectionTimeout.Text);
            }
            catch (Exception)
            {
                MessageBox.Show("Send timeout value is not correct!!!",
                    "HL7 Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            try
            {
                _ReceiveTimeout = Convert.ToInt32(txtReceiveConnectionTimeout.Text);
            }
            catch (Exception)
            {
                MessageBox.Show("Receive timeout value is not correct!!!",
                    "HL7 Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            try
            {
                // Refreshes MsgVers so the file check and the flavor match the current combo
                // selection.
                SetMessageVersion();
    
                // Requires at least two files in the executable folder whose names end in the
                // version extension. LoadMsgVersions alone only proves that a msgRules file
                // exists.
                string[] Items = Directory.GetFiles(PathToVers, "*" + MsgVers);
                if (Items.Length < 2)
                {
                    MessageBox.Show("One or more of configuration files are not exists!!!\r\n",
                        "HL7 Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // _flavor is what FillMessagesToSend uses to create each IMessage.
                _flavor = HL7Library.FlavorFactory.CreateFlavor(PathToVers, MsgVers,
                    ConfigurationHandler.GetSegmentSeparator(txtSegmentSeparator.Text.Trim()));
            }
            catch (Exception exc)
            {
                MessageBox.Show("Message Configuratuion files are not valid!!!\r\n" + exc.Message,
                    "HL7 Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// This method fills _messagesToSend collection with need IMessage objects
        /// </summary>
        /// <returns>
        /// Bool value that shows that all variables are fine
        /// </returns>
        private unsafe bool FillMessagesToSend()
        {
            try
            {
                // A null array means the editor holds no message, and nothing is sent.
                string[] messageTexts = messageEditor.GetAllMessagesText();
                if (messageTexts == null)
                {
                    MessageBox.Show("Message is empty!!!",
                        "HL7 Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return false;
                }

                IHL7.IMessage message = null;
                foreach (string messageText in messageTexts)
                {
                    // Each editor message becomes its own IMessage from the current flavor, so a
                    // multi-message document is sent as several messages.
                    message = _flavor.CreateMessage();

                    // Each char is cast to a byte, keeping its low 8 bits: U+00E9 becomes 0xE9,
                    // and characters above U+00FF keep only their low byte.
                    char[] messageChars = messageText.ToCharArray();
                    byte[] messageBytes = new byte[messageChars.Length];
                    int index = 0;
                    foreach (char messageChar in messageChars)
                    {
                        messageBytes[index] = (byte)messageChar;
                        index++;
                    }
                    // fixed pins the array so the pointer stays valid while Read runs. index
                    // equals the byte count.
                    fixed (byte* messageBytesPtr = messageBytes)
                    {
                        message.Read(messageBytesPtr, index);
                    }
                    _messagesToSend.Add(message);
                }
            }
            catch (Exception exc)
            {
                // One bad message fails the whole send. Messages already parsed stay in the list
                // until the next send clears it.
                MessageBox.Show("Message is not valid!!!\r\n" + exc.Message,
                    "HL7 Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }
            
            return true;
        }

        /// <summary>
        /// This method checks and gets byte array of preffix and suffix values
        /// </summary>
        /// <param name="PrefSuff">
        /// reference to array that will be filed with byte values
        /// </param>
        /// <param name="StrToParse">
        /// string that will be parsed
        /// </param>
        /// <param name="ErrStr">
        /// this string will be added to error message, in case of errors
        /// </param>
        /// <returns>
        /// Bool value that shows that all variables are fine
        /// </returns>
        private bool CheckAndGetPrefixSuffix(ref byte[] PrefSuff,
            string StrToParse, string ErrStr)
        {
            try
            {
               // Tokens are split on single spaces; the empty tokens that repeated spaces produce
               // are skipped. The first pass counts tokens and the second converts them.
               string[] pfs = StrToParse.Split(' ');
                int Cnt = 0;
                for (int j = 0; j < pfs.Length; j++)
                {
                    if (pfs[j] != "")
                    {
                        Cnt++;
                    }
                }
                PrefSuff = new byte[Cnt];
                Cnt = 0;
                for (int j = 0; j < pfs.Length; j++)
                {
                    if (pfs[j] != "")
                    {
                        // Base-16 parsing accepts an optional "0x" prefix, so "0x1C 0xD" gives
                        // {0x1C, 0x0D}. Empty text gives an empty array. A token above 0xFF, or
                        // one that is not hex, throws and shows the error box.
                        PrefSuff[Cnt] = Convert.ToByte(pfs[j], 16);
                        Cnt++;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                MessageBox.Show(ErrStr + " value is not correct!!!",
                    "HL7 Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// This method waits for ACK message and check it status
        /// </summary>
        /// <returns>
        /// is IMessage object - ACK response
        /// returns null value in some errors
        /// </returns>
        private IHL7.IMessage CheckACKStatus(IClientConnection connection, int msgIdx, out bool IsACK)
        {
            // Runs synchronously on the UI thread. The read blocks for up to the receive timeout
            // set in OpenConnection.
            txtLog.Text += "Waiting for ACK\r\n";

            IsACK = true;
            // A local wrapper around the form's Configuration; it hides the config field inside
            // this method.
            ConfigurationHandler config = new ConfigurationHandler(this.config);
            string rs = "";

            // Strips the same prefix and suffix bytes used for sending.
            IHL7.IMessage message = connection.ReadResponse(config, _prefix, _suffix, ref rs);
            if (message == null)
            {
                // With no reply, field 10 of the sent message's first segment is logged; in HL7
                // that is the MSH message control ID.
                _messagesToSend[msgIdx].ReadFirstSegm();
                string MSHcode = _messagesToSend[msgIdx].ReadFieldValue(10);
                txtLog.Text += "No ACK was recieved in response to outbound message: " + MSHcode + "\r\n";
                return null;
            }
            string respMsgType = message.GetMessageType();
            // Any message type containing "ACK" is scanned for an MSA segment. Any other reply is
            // returned with IsACK false, which the caller logs as a plain response.
            if (respMsgType.Contains("ACK"))
            {
                string Seg = message.ReadFirstSegm();
                // The loop ends when the reader returns an empty segment name. An ACK with no MSA
                // segment falls through and is returned as an accepted ACK.
                while (Seg != "")
                {
                    if (Seg == "MSA")
                    {
                        string ackCode = message.ReadFieldValue(1, 0);
                        // Only MSA-1 equal to "AA" counts as success. Any other code logs MSA-3
                        // and returns null, which makes the caller count the message as failed.
                        if (ackCode == "AA")
                        {
                            return message;
                        }
                        else
                        {
                            string ackmsg = message.ReadFieldValue(3);
                            txtLog.Text += "ACK was recieved, but with error: " +
                                "\r\n" + ackmsg + "\r\n";
                            return null;
                        }
                    }
                    Seg = message.ReadNextSegment();
                }
            }
            else
            {
                IsACK = false;
                return message;
            }
            return message;
        }

        private bool CloseConnection()
        {
            // Safe to call with nothing open; the result is always true. Only tcp_client is
            // dropped, and connection keeps its last wrapper until the next open replaces it.
            if (tcp_client != null)
            {
                try
                {
                    // Closes the socket with a timeout that lets queued outgoing data go out, then
                    // closes the client.
                    tcp_client.Client.Close(500);
                    tcp_client.Close();
                    tcp_client = null;
                    txtLog.Text += "Connection closed\r\n";
                }
                catch (Exception err)
                {
                    txtLog.Text += "Error: " + err.Message + "\r\n";
                    // Even after a close error the client is dropped, so the next open creates a
                    // new one.
                    tcp_client = null;
                }
            }
            return true;
        }

        private bool OpenConnection()
        {
            // Refreshes port and timeouts from the text boxes, because OpenConnection is also
            // called directly by the Open Connection button; a wrong value opens nothing.
            if (!CheckValuesBeforeSend())
            {
                return false;
            }
            bool connectionOpenned = false;
            // A non-null client is reported as open without checking whether the remote side is
            // still connected.
            if (tcp_client == null)
            {
                try
                {
                    // Create TcpClient
                    tcp_client = new TcpClient();
                    tcp_client.Connect(txtRemoteApplicationHostName.Text, _portToSend);
                    // Both timeouts, taken from the text boxes, are in milliseconds and apply to
                    // every later send and receive on this client.
                    tcp_client.SendTimeout = _sendTimeout;
                    tcp_client.ReceiveTimeout = _ReceiveTimeout;
                    // A new wrapper is built for each new client. Sends and ACK reads then go
                    // through connection, not through tcp_client directly.
                    connection = new MLPClientConnecion(tcp_client);
                    connectionOpenned = true;
                    txtLog.Text += "Connection opened\r\n";
                }
                catch (ArgumentNullException argNullEx)
                {
                    // Each catch shows a box and writes to the log, leaving connectionOpenned
                    // false so the cleanup below runs.
                    MessageBox.Show(argNullEx.ParamName, argNullEx.ParamName +
                                         " is not between MinPort and MaxPort.: " +
                                         argNullEx.Message.ToString(),
                                         MessageBoxButtons.OK, MessageBoxIcon.Error);
                    txtLog.Text += "Error: " + argNullEx.Message + "\r\n";
                }
                catch (ArgumentOutOfRangeException argOutRngEx)
                {
                    MessageBox.Show(argOutRngEx.ParamName, argOutRngEx.ParamName + " is out of range: " +
                                         argOutRngEx.Message.ToString(),
                                         MessageBoxButtons.OK, MessageBoxIcon.Error);
                    txtLog.Text += "Error: " + argOutRngEx.Message + "\r\n";
                }
                catch (ObjectDisposedException argDispEx)
                {
                    MessageBox.Show(argDispEx.ObjectName, argDispEx.ObjectName + "  has been closed: " +
                                         argDispEx.Message.ToString(),
                                         MessageBoxButtons.OK, MessageBoxIcon.Error);
                    txtLog.Text += "Error: " + argDispEx.Message + "\r\n";
                }
                catch (Exception exc)
                {
                    MessageBox.Show("An error occurred while connecting: " +
                        exc.Message.ToString(), "HL7 Sender error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    txtLog.Text += "Error: " + exc.Message + "\r\n";
                }
            }
            else
            {
                connectionOpenned = true;
            }

            // A TcpClient whose Connect threw is closed and dropped here; otherwise a later call
            // would find it non-null and treat it as open.
            if (!connectionOpenned)
            {
                if (tcp_client != null)
                {
                    tcp_client.Close();
                }
                tcp_client = null;
            }
            return connectionOpenned;
        }

        /// <summary>
        /// This method send HL7 messages to remote application
        /// </summary>
        private void SendHL7Message(bool asXMLV2)
        {

            // The list is reused between sends and emptied first, so earlier messages are never
            // sent again.
            if (_messagesToSend == null)
            {
                _messagesToSend = new List<IHL7.IMessage>();
            }
            else
            {
                _messagesToSend.Clear();
            }
            
            // Validation or parse failures have already shown their own box, so only the editor
            // selection is reset.
            if (!CheckValuesBeforeSendAndFillMessagesToSend())
            {
                messageEditor.ResetSelection();
                return;
            }

            bool allMessagesSent = true;
            if (OpenConnection())
            {
                // The log is cleared after the connection opens, which also removes the
                // "Connection opened" line just written.
                txtLog.Text = string.Empty;
                try
                {
                    IHL7.IMessage message = null;
                    for (int i = 0; i < _messagesToSend.Count; i++)
                    {
                        message = _messagesToSend[i];
                        // Overwrites component 1 of fields 3 to 6 with the four text boxes. In
                        // HL7's MSH segment these are the sending and receiving application and
                        // facility.
                        message.PutField(txtThisApplicationName.Text, 3, 1);
                        message.PutField(txtThisApplicationFacility.Text, 4, 1);
                        message.PutField(txtRemoteApplicationName.Text, 5, 1);
                        message.PutField(txtRemoteApplicationFacility.Text, 6, 1);
                        if (asXMLV2)
                        {
                            // The XML form is produced by _xMess, built for the version that
                            // CheckValuesBeforeSend last selected.
                            connection.SendRequest(_xMess.HL7XMLV2(message).OuterXml, _prefix, _suffix, _maxMessageLength);
                        }
                        else
                        {

                            connection.SendRequest(message, _prefix, _suffix, _maxMessageLength);
                        }
                        // A missing or rejected ACK marks the run as failed, but the loop goes on
                        // to the next message.
                        if (chbWaitForACK.Checked)
                        {
                            bool IfAck = true;
                            IHL7.IMessage resmessage = CheckACKStatus(connection, i, out IfAck);
                            if (resmessage != null)
                            {
                                if (IfAck)
                                {
                                    txtLog.Text += "ACK received: " + resmessage.ToString() + "\r\n";
                                }
                                else
                                {
                                    txtLog.Text += "Response message received: " + resmessage.ToString() + "\r\n";
                                }
                            }
                            else
                            {
                                allMessagesSent = false;
                            }
                        }
                        else
                        {
                            txtLog.Text += message.GetMessageType() + " sent successfully \r\n";
                        }
                    }
                }
                catch (Exception exc)
                {
                    // An exception from a send or a read stops the remaining messages; the ones
                    // already sent stay sent.
                    txtLog.Text += exc.Message + "\r\n";
                    allMessagesSent = false;
                }
                finally
                {
                    // With "Leave connection opened" checked, the client survives the send and
                    // OpenConnection reuses it next time.
                    if (!chbConnOpened.Checked)
                    {
                        CloseConnection();
                    }
                }
            }
            else
            {
                allMessagesSent = false;
            }

            // Show message box with status of messages sending
            if (allMessagesSent)
            {
                MessageBox.Show("Messages were sent successfully!!!",
                "Messages sent", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("One or more messages were not sent successfully / some ACKs were not received\r\nSee log",
                    "HL7 Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            messageEditor.ResetSelection();


            // Selecting the second-to-last character and calling ScrollToCaret brings the end of
            // the log into view. The length guard keeps the index valid.
            if (txtLog.Text != null && txtLog.Text.Length > 3)
            {
                txtLog.Select(txtLog.Text.Length - 2, 1);
                txtLog.ScrollToCaret();
            }
        }

        /// <summary>
        /// This method saves the current messages to an XML file
        /// </summary>
        private void SaveAsXML(string PathToXML)
        {
            try
            {
                System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
                // Disables resolution of external resources while the XML is loaded.
                xd.XmlResolver = null;
                
                // Built from the current MsgVers and segment separator, without the validation
                // steps of the send path.
                IHL7.IFlavor flavor = HL7Library.FlavorFactory.CreateFlavor(PathToVers, MsgVers
                    , ConfigurationHandler.GetSegmentSeparator(txtSegmentSeparator.Text.Trim()));

                IHL7.IMessage im;
                string[] messageTexts = messageEditor.GetAllMessagesText();
                string fullCont = string.Empty;

                if (messageTexts != null)
                {
                    foreach (string messageText in messageTexts)
                    {
                        im = flavor.CreateMessage();
                        im.Read(messageText);

                        fullCont += im.WriteXML();
                    }
                }
                // Several messages are wrapped in one HL7MessagesSet element because LoadXml needs
                // a single root. With no messages the string stays empty, LoadXml throws, and the
                // error box is shown.
                if (messageTexts != null && messageTexts.Length > 1)
                {
                    fullCont = "<HL7MessagesSet>" + fullCont + "</HL7MessagesSet>";
                }
                // Parsing the combined string rejects malformed XML before anything is written to
                // disk.
                xd.LoadXml(fullCont); // Saving with validation
                
                xd.Save(PathToXML);
                messageEditor.ResetSelection();
            }
            catch (Exception exc)
            {
                MessageBox.Show("Message is not valid!!!\r\n" + exc.Message,
                    "Save XML", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// This method saves the current content of meesage to previously loaded file
        /// </summary>
        /// <param name="SaveAs"></param>
        private void SaveCurrentHl7messagetoFile(bool SaveAs)
        {
            // Reduces to SaveAs or no current file, and both show the save dialog. Cancelling the
            // dialog leaves everything unchanged.
            if (SaveAs || (!SaveAs && CurrentFilePath == ""))
            {
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    SavePath = Path.GetDirectoryName(sfd.FileName);
                    // Contains matches ".xml" anywhere in the name, so "a.xml.hl7" also takes the
                    // XML branch. That branch does not change CurrentFilePath, the edited flag or
                    // the title.
                    if (sfd.FileName.ToLower().Contains(".xml"))
                    {
                        SaveAsXML(sfd.FileName);
                        return;
                    }
                    else
                    {
                        CurrentFilePath = sfd.FileName;
                        
                        FileInfo fil = new FileInfo(CurrentFilePath);
                        this.Text = "HL7 Sender  - " + fil.Name;

                        // After a plain-text Save As, the message has a real file, so later Saves
                        // write to it directly.
                        RISStarted = false;
                    }
                }
                else
                {
                    return;
                }
            }

            // A current file with ".xml" in its name, for example one opened from XML, is
            // rewritten as HL7 V2.XML.
            if (CurrentFilePath.ToLower().Contains(".xml"))
            {
                // A save that failed keeps the edited flag, so closing still asks.
                if (!SaveAsXMLV2(CurrentFilePath))
                {
                    return;
                }
                Edited = false;
                messageEditor.Edited = false;
                this.Text = this.Text.Replace("*", "");
                return;
            }

            StreamWriter sw = null;
            try
            { 
            // Overwrites the file in the system default encoding.
            sw = new StreamWriter(CurrentFilePath, false, System.Text.Encoding.Default);

            string[] messageTexts = messageEditor.GetAllMessagesText();
            string fullText = string.Empty;

            if (messageTexts != null)
            {
                foreach (string messageText in messageTexts)
                {
                        // Messages are joined with no separator added between them.
                        fullText += messageText;
                    }
                }
                sw.Write(fullText);

                Edited = false;
                messageEditor.Edited = false;
                this.Text = this.Text.Replace("*", "");

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message,
                   "HL7 Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
            }

            messageEditor.ResetSelection();
        }

        /// <summary>
        /// This method looks through the message configuration files to get all available versions
        /// and fills list of choices for the user
        /// </summary>
        private void LoadMsgVersions()
        {
            // Each extension becomes a combo item, so "msgRules.231" adds ".231". Runs only at
            // startup, so files added later do not appear until restart.
            string[] Names = Directory.GetFiles(PathToVers, "msgRules.*");
            foreach (string s in Names)
            {
                FileInfo fil = new FileInfo(s);
                cbMessageConfiguratuionVersions.Items.Add(fil.Extension);
            }
        }

        /// <summary>
        /// Load all values from config file for appication  
        /// </summary>
        private void LoadAllConfigValues()
        {
            if (config != null)
            {
                try
                {
                    // The indexer returns null for a missing required key, so .Value throws. The
                    // catch then shows the error, and the settings after that key are not loaded.
                    txtThisApplicationName.Text = config.AppSettings.Settings["ThisApplicationName"].Value;
                    txtThisApplicationFacility.Text = config.AppSettings.Settings["ThisApplicationFacility"].Value;
                    txtRemoteApplicationName.Text = config.AppSettings.Settings["RemoteApplicationName"].Value;
                    txtRemoteApplicationFacility.Text = config.AppSettings.Settings["RemoteApplicationFacility"].Value;
                    txtRemoteApplicationHostName.Text = config.AppSettings.Settings["RemoteApplicationHostName"].Value;
                    txtRemoteApplicationPort.Text = config.AppSettings.Settings["RemoteApplicationPort"].Value;
                    txtMLPEnvelopePrefix.Text = config.AppSettings.Settings["MLPEnvelopePrefix"].Value;
                    txtMLPEnvelopeSuffix.Text = config.AppSettings.Settings["MLPEnvelopeSuffix"].Value;
                    
                    txtSendConnectionTimeout.Text = config.AppSettings.Settings["SendConnectionTimeout"].Value;
                    
                    txtReceiveConnectionTimeout.Text = config.AppSettings.Settings["ReceiveConnectionTimeout"].Value;

                    // SegmentSeparator and MaxMessageLength are optional, defaulting to "0xD" and
                    // "16384".
                    if (config.AppSettings.Settings["SegmentSeparator"] != null)
                    {
                        txtSegmentSeparator.Text = config.AppSettings.Settings["SegmentSeparator"].Value;
                    }
                    else
                    {
                        txtSegmentSeparator.Text = "0xD";
                    }

                    if (cbMessageConfiguratuionVersions.Items.Count > 0)
                    {

                        // A stored version that is not in the list leaves the combo without text,
                        // and the first item is selected instead.
                        cbMessageConfiguratuionVersions.SelectedItem =
                            config.AppSettings.Settings["MsgConfigVersion"].Value;
                        if (cbMessageConfiguratuionVersions.Text == string.Empty)
                            cbMessageConfiguratuionVersions.SelectedIndex = 0;
                    }
                    if (config.AppSettings.Settings["MaxMessageLength"] != null)
                    {
                        txtMaxMessageLength.Text = config.AppSettings.Settings["MaxMessageLength"].Value;
                    }
                    else
                    {
                        txtMaxMessageLength.Text = "16384";
                    }
                    // Only the exact string "true" checks the box.
                    chbWaitForACK.Checked = (config.AppSettings.Settings["WaitForACK"].Value == "true" ? true : false);

                    // Missing keys are added to the in-memory configuration, so later reads find
                    // them and a later save writes them to the file.
                    if (config.AppSettings.Settings["Departments"] == null)
                    {
                        config.AppSettings.Settings.Add("Departments", ",LAB,RA,PATH,PT");
                    }
                    if (config.AppSettings.Settings["ShowRIS"] == null)
                    {
                        config.AppSettings.Settings.Add("ShowRIS", "false");
                    }
                    if (config.AppSettings.Settings["ConnOpened"] == null)
                    {
                        config.AppSettings.Settings.Add("ConnOpened", "false");
                    }
                    else
                    {
                        // A missing ConnOpened key leaves the checkbox at its designer default of
                        // unchecked.
                        chbConnOpened.Checked = (config.AppSettings.Settings["ConnOpened"].Value == "true" ? true : false);
                    }
                    cPOERISSimulatorToolStripMenuItem.Visible =
                        (config.AppSettings.Settings["ShowRIS"].Value == "true" ? true : false);

                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message,
                        "HL7 Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Save all values to confi file for appication  
        /// </summary>
        private void SaveAllConfigValues()
        {
            if (config != null)
            {
                try
                {
                    // Each call creates the key if it is missing, so a settings file lacking keys
                    // gains them on save.
                    ResetOneSettingValue("ThisApplicationName", txtThisApplicationName.Text);
                    ResetOneSettingValue("ThisApplicationFacility", txtThisApplicationFacility.Text);
                    ResetOneSettingValue("RemoteApplicationName", txtRemoteApplicationName.Text);
                    ResetOneSettingValue("RemoteApplicationFacility", txtRemoteApplicationFacility.Text);
                    ResetOneSettingValue("RemoteApplicationHostName", txtRemoteApplicationHostName.Text);
                    ResetOneSettingValue("RemoteApplicationPort", txtRemoteApplicationPort.Text);
                    ResetOneSettingValue("MLPEnvelopePrefix", txtMLPEnvelopePrefix.Text);
                    ResetOneSettingValue("MLPEnvelopeSuffix", txtMLPEnvelopeSuffix.Text);
                    ResetOneSettingValue("MaxMessageLength", txtMaxMessageLength.Text);

                    ResetOneSettingValue("SendConnectionTimeout", txtSendConnectionTimeout.Text);
                    ResetOneSettingValue("ReceiveConnectionTimeout", txtReceiveConnectionTimeout.Text);

                    ResetOneSettingValue("SegmentSeparator", txtSegmentSeparator.Text);

                    if(cbMessageConfiguratuionVersions.SelectedItem !=null) {
                         ResetOneSettingValue("MsgConfigVersion", cbMessageConfiguratuionVersions.SelectedItem.ToString());
                    }
                    ResetOneSettingValue("WaitForACK", (chbWaitForACK.Checked ? "true" : "false"));
                    ResetOneSettingValue("ConnOpened", (chbConnOpened.Checked ? "true" : "false"));

                    // Full mode writes every setting, not only the changed ones.
                    config.Save(System.Configuration.ConfigurationSaveMode.Full);
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message,
                        "HL7 Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }

        }

        private void ResetOneSettingValue(string keyName, string newValue)
        {
            try
            {
                // An unchanged value is left alone. A changed one is removed and re-added with the
                // new text.
                if (config.AppSettings.Settings[keyName].Value != newValue)
                {
                    config.AppSettings.Settings.Remove(keyName);
                    config.AppSettings.Settings.Add(keyName, newValue);
                }
            }
            catch (Exception)
            {
                // A missing key makes the indexer return null, .Value throws, and the key is added
                // here.
                config.AppSettings.Settings.Add(keyName, newValue);
            }
        }

        #endregion

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Removing works with a new delegate instance because delegates compare equal by
            // target and method.
            Logger.LogEvent -= new Logger.LogEventHandler(logToTextLog);
            // Settings are saved on every close, whatever the user answered about unsaved message
            // edits.
            SaveAllConfigValues();
        }

        #region Menu events

        private void aboutHL7SenderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            About f = new About();
            f.ShowDialog();
        }

        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveCurrentHl7messagetoFile(true);
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Yes saves and then closes, even if the save dialog is cancelled. No closes without
            // saving. Cancel keeps the form open and skips SaveGUI.
            if (Edited)
            {
                DialogResult dr = MessageBox.Show("You have not saved your changes!!! \r\nDo you want to save it before exit?",
                    "HL7 Sender", MessageBoxButtons.YesNoCancel);
                if (dr == DialogResult.Yes)
                {
                    SaveCurrentHl7messagetoFile(RISStarted);
                }
                if (dr == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
            }
            SaveGUI();
        }

        private void SaveGUI()
        {
            // A minimized window writes nothing, so the file keeps the previous layout.
            if (this.WindowState == FormWindowState.Minimized)
            {
                return;
            }
            try
            {
                // Overwrites the file. The order of the lines must match the switch in LoadGUI.
                StreamWriter SR = File.CreateText(PathToVers + "HL7Sender.ttd");

                try
                {
                    bool IsMaximised = this.WindowState == FormWindowState.Maximized;
                    SR.WriteLine(IsMaximised ? "true" : "false");

                    // "-1" tells LoadGUI to leave a bound unchanged, so a maximized window does
                    // not store its maximized size.
                    SR.WriteLine(IsMaximised ? "-1" : this.Top.ToString());
                    SR.WriteLine(IsMaximised ? "-1" : this.Left.ToString());
                    SR.WriteLine(IsMaximised ? "-1" : this.Width.ToString());
                    SR.WriteLine(IsMaximised ? "-1" : this.Height.ToString());
                    SR.WriteLine(messageEditor.GetSpitterPosition().ToString());

                    // Falls back to the dialog's initial folder when nothing was saved this
                    // session.
                    string s = SavePath;
                    if (s == "")
                    {
                        s = sfd.InitialDirectory;
                    }
                    SR.WriteLine(s);
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message,
                        "HL7 Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    SR.Close();
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message,
                        "HL7 Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void tmr_Tick(object sender, EventArgs e)
        {
            // Only the change to edited is copied. Clearing the flags is done by load, save and
            // new.
            if (!Edited && messageEditor.Edited)
            {
                Edited = true;
                SetAsterisk();
            }
        }

        #endregion
        
        /// <summary>
        /// Created in MainForm_Load and shared with each simulator dialog, so entered values
        /// persist between openings.
        /// </summary>
        private RISSimulatorInfoList _RISList;

        private void cPOERISSimulatorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (CheckEditingStatus() == DialogResult.Cancel)
            {
                return;
            }

            NewHL7Message();
            try
            {
                // The simulator needs the ".231" version. Selecting it raises
                // SelectedValueChanged, which reloads the editor's version.
                cbMessageConfiguratuionVersions.SelectedItem = ".231";
                // Setting an item that is not in the list leaves the selection as it was.
                if (!".231".Equals(cbMessageConfiguratuionVersions.SelectedItem))
                {
                    throw new ApplicationException();
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Required message version (2.3.1) files not found",
                    "HL7 Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            RISSimulatorFrm f = new RISSimulatorFrm(this.config, _RISList);
            f.ShowDialog();

            // The dialog reports the chosen message type through AccessibleDescription; null means
            // nothing was chosen.
            if (f.AccessibleDescription != null)
            {
                // Set before the template opens, so a later Save acts as Save As and the template
                // is not overwritten.
                RISStarted = true;
                // The template comes from the executable folder, for example "ORMO01" opens
                // "ORMO01_Template.hl7".
                string DefMsgPath = f.AccessibleDescription + "_Template.hl7";
                OpenHL7MessageFromFile(Path.Combine(PathToVers, DefMsgPath));

                string comText;
                foreach (RISSimulatorInfo risInfoItem in _RISList.Items)
                {
                    // Empty simulator values leave the template text untouched.
                    if (risInfoItem.Value != string.Empty)
                    {
                        // For ORMO01, segment 6 component 1 keeps its template text, and only its
                        // placeholder is replaced by the value. Every other value replaces the
                        // whole component.
                        if (f.AccessibleDescription == "ORMO01" &&
                            risInfoItem.SegmentNum == 6 && risInfoItem.ComponentNum == 1)
                        {
                            comText = messageEditor.GetComponentText(
                                risInfoItem.SegmentNum, risInfoItem.ComponentNum);
                            comText = comText.Replace("YYYYMMDD.HHMMSS.TTT", risInfoItem.Value);
                            messageEditor.PlaceTextToMessageBySegmentComponent(
                                risInfoItem.SegmentNum, risInfoItem.ComponentNum, comText);
                        }
                        else
                        {
                            messageEditor.PlaceTextToMessageBySegmentComponent(
                                risInfoItem.SegmentNum, risInfoItem.ComponentNum, risInfoItem.Value);
                        }
                    }
                }
            }
        }

        private DialogResult CheckEditingStatus()
        {
            // Returns No when there is nothing to save. Callers continue on Yes or No and stop
            // only on Cancel.
            DialogResult dr = DialogResult.No;
            if (Edited)
            {
                dr = MessageBox.Show(
                    "You have not saved your changes!!! \r\nDo you want to save it before other message loading?"
                    , "HL7 Sender", MessageBoxButtons.YesNoCancel);
                if (dr == DialogResult.Yes)
                {
                    // Save acts as Save As when the message came from the RIS simulator.
                    SaveCurrentHl7messagetoFile(RISStarted);
                }
            }
            return dr;
        }

        private void NewMenuItem_Click(object sender, EventArgs e)
        {
            if (CheckEditingStatus() == DialogResult.Cancel)
            {
                return;
            }

            NewHL7Message();
        }

        private void NewHL7Message()
        {
            try
            {
                // Refreshes MsgVers so the blank message uses the currently selected version.
                SetMessageVersion();

                messageEditor.StartNewMessage(MsgVers,
                    ConfigurationHandler.GetSegmentSeparator(txtSegmentSeparator.Text.Trim()));

                saveAsToolStripMenuItem.Enabled = true;
                saveToHL7FileToolStripMenuItem.Enabled = true;

                this.Text = "HL7 Sender  - new message";
                Edited = false;
                messageEditor.Edited = false;

                messageEditor.ResetStatus();
                // Clearing the path makes the next Save ask for a file name.
                CurrentFilePath = "";
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message,
                    "HL7 Sender error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private delegate void DelegateOpenFile(string s);

        private DelegateOpenFile m_DelegateOpenFile;

        private void messageEditor_DragEnter(object sender, DragEventArgs e)
        {
            // Only file drops are accepted; any other dragged data shows the no-drop cursor.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void messageEditor_DragDrop(object sender, DragEventArgs e)
        {
            // The drop handler is attached to the form, so drops outside the editor's screen area
            // are ignored.
            if (!messageEditor.IfPointIsWithinEditor(
                this.PointToScreen(messageEditor.Location), e.X, e.Y))
            {
                return;
            }

            try
            {
                Array data = (Array)e.Data.GetData(DataFormats.FileDrop);

                // Only the first dropped file is opened, after the unsaved-changes prompt.
                if (data != null)
                {
                    // Get the path of file
                    string filePath = data.GetValue(0).ToString();

                    if (CheckEditingStatus() == DialogResult.Cancel)
                    {
                        return;
                    }
                    // Queues the open on the UI thread so it runs after this handler returns.
                    // Activate brings the form to the front. Errors in the drop are swallowed.
                    BeginInvoke(m_DelegateOpenFile, new object[] { filePath });
                    Activate();
                }
            }
            catch (Exception) { }
        }

        private void cbMessageConfiguratuionVersions_SelectedValueChanged(object sender, EventArgs e)
        {
            // Rebuilds MsgVers and _xMess, then passes the new version to the editor and redraws
            // the current message with it.
            SetMessageVersion();

            messageEditor.SetCurrentMsgVersion(MsgVers,
                ConfigurationHandler.GetSegmentSeparator(txtSegmentSeparator.Text.Trim()));
            messageEditor.UpdateMessage();
        }

        #endregion

        #region Private fields

        #region Message sending related fields
        /// <summary>
        /// Specifies HL7 messages prefix to use for Socket connection.
        /// Used only when MLP message sending is picked.
        /// </summary>
        private byte[] _prefix;

        /// <summary>
        /// Specifies HL7 messages suffix to use for Socket connection.
        /// Used only when MLP message sending is picked.
        /// </summary>
        private byte[] _suffix;

        /// <summary>
        /// Specifies the max message length.
        /// </summary>
        private int _maxMessageLength;
        #endregion
        /// <summary>
        /// Specifies port to use for Socket connection.
        /// </summary>
        private int _portToSend;

        /// <summary>
        /// HL7 message version to use where applicable
        /// </summary>
        private string MsgVers;

        /// <summary>
        /// Specifies timeout to use for Socket connection.
        /// </summary>
        private int _sendTimeout;

        /// <summary>
        /// Receive timeout in milliseconds, applied to the client in OpenConnection.
        /// </summary>
        private int _ReceiveTimeout;

        /// <summary>
        /// Current message flavor.
        /// </summary>
        private IHL7.IFlavor _flavor;

        /// <summary>
        /// Converts messages to HL7 V2.XML. It is replaced on every SetMessageVersion call.
        /// </summary>
        private HL7MSG.XMessage _xMess;

        #region RIS simulator fields

        /// <summary>
        /// True while the message comes from a simulator template. It makes Save act as Save As
        /// until a plain-text Save As clears it.
        /// </summary>
        private bool RISStarted;

        #endregion

        #endregion


        private void buttonOpenConn_Click(object sender, System.EventArgs e)
        {
            // The result is ignored; OpenConnection has already shown and logged any failure.
            OpenConnection();
        }

        private void buttonCloseConn_Click(object sender, System.EventArgs e)
        {
            CloseConnection();
        }

        private void saveAsHL7V2XMLToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // Writes a copy only: CurrentFilePath, the edited flag and the title stay as they
            // were.
            if (sfdAsV2.ShowDialog() == DialogResult.OK)
            {
                SaveAsXMLV2(sfdAsV2.FileName);
            }
        }

        /// <returns>false when the message could not be saved</returns>
        private bool SaveAsXMLV2(string PathToXml)
        {
            // Each message is parsed with _xMess.Flavor, the flavor of the version at the latest
            // SetMessageVersion call, and converted by HL7XMLV2.
            try
            {
                System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
                xd.XmlResolver = null;

                IHL7.IMessage im;
                string[] messageTexts = messageEditor.GetAllMessagesText();
                string fullCont = string.Empty;

                if (messageTexts != null)
                {
                    foreach (string messageText in messageTexts)
                    {
                        im = _xMess.Flavor.CreateMessage();
                        im.Read(messageText);

                        fullCont += _xMess.HL7XMLV2(im).OuterXml;
                    }
                }
                // Several messages share one HL7MessagesSet root. An empty editor leaves the
                // string empty, so LoadXml throws and false is returned.
                if (messageTexts != null && messageTexts.Length > 1)
                {
                    fullCont = "<HL7MessagesSet>" + fullCont + "</HL7MessagesSet>";
                }
                xd.LoadXml(fullCont); // Saving with validation

                xd.Save(PathToXml);
                messageEditor.ResetSelection();
                return true;
            }
            catch (Exception exc)
            {
                MessageBox.Show("Message is not valid!!!\r\n" + exc.Message,
                    "Save XML", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Same path as Send Message, but each message is sent as HL7 V2.XML text.
            SendHL7Message(true);
        }
    }
}
