/*
 * Collects patient, order, schedule and result details on a four-tab form and turns them into
 * (group, field) string entries in a list supplied by the caller. The constructor stores the
 * configuration and the list before it builds the controls, because the Load handler reads the
 * configuration for the department choices and empties the list. Each button fills the list in one
 * of two modes and then closes the form. After that, the list and AccessibleDescription carry the
 * result: ORMO01 for an order, ORUR01 for results.
 */
namespace RISSimulator
{
    using System;
    using System.Configuration;
    using System.Windows.Forms;

    public class RISSimulatorFrm : Form
    {
        private Label label2;
        private Label label3;
        private Label label4;
        private Label lblClinicalHistory;
        private Label lblConclusion;
        private Label lblDate;
        private Label lblDepartment;
        private Label lblFinding;
        private Label lblFirstName;
        private Label lblInternalID;
        private Label lblLastName;
        private Label lblMiddleInitial;
        private Label lblReading;
        private Label lblReason;
        private Label lblRefDoc;
        private Label lblRefDocFN;
        private Label lblRefDocLN;
        private Label lblRefDocNum;
        private Label lblSex;
        private Label lblSSN;
        private Label lblTime;
        private Label lblTransportMode;
        private Label lblBirthDate;
        private RadioButton rbFinal;
        private RadioButton rbPreliminary;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// May be null or lack a Departments key; the Load handler catches either case and uses a
        /// built-in list.
        /// </summary>
        private System.Configuration.Configuration config;
        private ComboBox cbDepartment;
        private ComboBox cbSex;
        private DateTimePicker dtpBirthDate;
        private DateTimePicker dtpDate;
        private GroupBox gbStatus;
        /// <summary>
        /// Supplied by the caller and shared with it; this form only empties it on load and adds
        /// entries on a button click.
        /// </summary>
        private RISSimulatorInfoList _RISList;
        private CommonControls.HL7IconButton btnBuild;
        private CommonControls.HL7IconButton btnResults;
        private MaskedTextBox txtTime;
        private Panel panel1;
        private Panel panel2;
        private Panel panel3;
        private Panel panel4;
        private TabControl tcMessage;
        private TabPage tpOrder;
        private TabPage tpPatient;
        private TabPage tpResults;
        private TabPage tpSchedule;
        private TextBox txtClinicalHistory;
        private TextBox txtConclusion;
        private TextBox txtFinding;
        private TextBox txtFirstName;
        private TextBox txtInternalID;
        private TextBox txtLastName;
        private TextBox txtMiddleInitial;
        private TextBox txtReadingDocFN;
        private TextBox txtReadingDocID;
        private TextBox txtReadingDocLN;
        private TextBox txtReason;
        private TextBox txtRefDocFN;
        private TextBox txtRefDocLN;
        private TextBox txtRefDocNum;
        private TextBox txtSSN;
        private TextBox txtTransportMode;

        /// <summary>
        /// Order mode. The list is filled before Close, so its entries are in place by the time the
        /// form closes.
        /// </summary>
        private void btnBuild_Click(object sender, EventArgs e)
        {
            this.FillRISList(false);
            base.Close();
        }

        /// <summary>
        /// Results mode adds groups 6 to 8 and the reading physician at 9, then closes the same
        /// way.
        /// </summary>
        private void btnResults_Click(object sender, EventArgs e)
        {
            this.FillRISList(true);
            base.Close();
        }

        /// <summary>
        /// Writes the entered values into the shared list as (group, field) entries. Results mode
        /// leaves out the two order-only stamps and adds the report parts and reading physician.
        /// </summary>
        private void FillRISList(bool WithResults)
        {
            // Apart from which entries are present, this property is the only record of which
            // button was clicked.
            this.AccessibleDescription = WithResults ? "ORUR01" : "ORMO01";
            // Local time to the minute, 12 digits. The clock is read again separately for the
            // order number and the stamps below.
            this._RISList.AddNewValue(1, 6, DateTime.Now.ToString("yyyyMMddHHmm"));
            this._RISList.AddNewValue(2, 3, this.txtInternalID.Text.Trim());
            // Parts are joined with ^ even when empty, so a missing middle initial still gives
            // "Last^First^".
            this._RISList.AddNewValue(2, 5, this.txtLastName.Text.Trim() + @"^" + this.txtFirstName.Text.Trim() + @"^" + this.txtMiddleInitial.Text.Trim());
            this._RISList.AddNewValue(2, 7, this.dtpBirthDate.Value.ToString("yyyyMMdd"));
            this._RISList.AddNewValue(2, 8, this.cbSex.Text.Trim());
            this._RISList.AddNewValue(2, 19, this.txtSSN.Text.Trim());
            // Identifier, last name and first name in that order, joined like the patient name
            // above.
            this._RISList.AddNewValue(3, 8, this.txtRefDocNum.Text.Trim() + @"^" + this.txtRefDocLN.Text.Trim() + @"^" + this.txtRefDocFN.Text.Trim());
            // An empty department falls back to RA for this identifier only; the field set at 24
            // below keeps the raw, possibly empty, text.
            string department = (this.cbDepartment.Text == string.Empty) ? "RA" : this.cbDepartment.Text;
            // The same value goes to both entries below, so they always match. For example,
            // department CT gives "CT" followed by today's yyyyMMdd.
            string orderNumber = department + DateTime.Now.ToString("yyyyMMdd");
            this._RISList.AddNewValue(4, 3, orderNumber);
            this._RISList.AddNewValue(5, 3, orderNumber);
            if (!WithResults)
            {
                // Seconds since midnight with the decimal point removed. For example, 3723.456
                // gives "3723456".
                this._RISList.AddNewValue(5, 19, DateTime.Now.TimeOfDay.TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(".", ""));
            }
            // Not trimmed, unlike the neighbouring fields, so spaces typed into the editable combo
            // box are kept.
            this._RISList.AddNewValue(5, 24, this.cbDepartment.Text);
            this._RISList.AddNewValue(5, 30, this.txtTransportMode.Text.Trim());
            // Line breaks become spaces so the text stays on one line.
            this._RISList.AddNewValue(5, 31, this.txtReason.Text.Trim().Replace("\r\n", " "));
            // The mask's colon is excluded from Text. A partly typed time is right-padded with
            // zeros to four digits, so "93" gives "9300".
            string time = this.txtTime.Text;
            // The mask allows at most four digits, so this is 0 to 4 and the loop never runs for a
            // full entry. An emptied box gives 0000. A time of 09:30 appends 0930 to the date.
            int missingDigits = 4 - time.Length;
            for (int i = 1; i <= missingDigits; i++)
            {
                time = time + "0";
            }
            this._RISList.AddNewValue(5, 36, this.dtpDate.Value.ToString("yyyyMMdd") + time);
            if (!WithResults)
            {
                // 19 characters, made of three parts separated by dots. In results mode group 6
                // holds the clinical history instead.
                this._RISList.AddNewValue(6, 1, DateTime.Now.ToString("yyyyMMdd.HHmmss.fff"));
            }
            if (WithResults)
            {
                // Every result part shares one status, P or F. The radio buttons' Tag values are
                // not read here.
                string resultStatus = this.rbPreliminary.Checked ? "P" : "F";
                // Groups 6 to 8 follow one pattern: a label prefix plus flattened text in field 5,
                // and the status in field 11. An empty box still yields its label, so an empty
                // finding gives "Finding: ".
                this._RISList.AddNewValue(6, 5, "Clinical History: " + this.txtClinicalHistory.Text.Trim().Replace("\r\n", " "));
                this._RISList.AddNewValue(6, 11, resultStatus);
                this._RISList.AddNewValue(7, 5, "Finding: " + this.txtFinding.Text.Trim().Replace("\r\n", " "));
                this._RISList.AddNewValue(7, 11, resultStatus);
                this._RISList.AddNewValue(8, 5, "Conclusion: " + this.txtConclusion.Text.Trim().Replace("\r\n", " "));
                this._RISList.AddNewValue(8, 11, resultStatus);
                // Reading physician as identifier^last^first, the same order as the referring
                // physician at (3, 8).
                this._RISList.AddNewValue(9, 2, this.txtReadingDocID.Text.Trim() + @"^" + this.txtReadingDocLN.Text.Trim() + @"^" + this.txtReadingDocFN.Text.Trim());
            }
        }

        /// <summary>
        /// Builds the four tabs and the bottom button panel, and wires both Click handlers and
        /// Load. The sex and department combo boxes keep the default editable style. Because
        /// FillRISList reads their Text, a typed value outside the items list passes straight
        /// through. Preliminary starts checked, so results default to status P.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RISSimulatorFrm));
            this.tcMessage = new TabControl();
            this.tpPatient = new TabPage();
            this.lblRefDoc = new Label();
            this.lblRefDocNum = new Label();
            this.txtRefDocNum = new TextBox();
            this.lblRefDocFN = new Label();
            this.txtRefDocFN = new TextBox();
            this.lblRefDocLN = new Label();
            this.txtRefDocLN = new TextBox();
            this.lblSSN = new Label();
            this.txtSSN = new TextBox();
            this.lblSex = new Label();
            this.lblBirthDate = new Label();
            this.cbSex = new ComboBox();
            this.dtpBirthDate = new DateTimePicker();
            this.lblMiddleInitial = new Label();
            this.txtMiddleInitial = new TextBox();
            this.lblFirstName = new Label();
            this.txtFirstName = new TextBox();
            this.lblLastName = new Label();
            this.txtLastName = new TextBox();
            this.lblInternalID = new Label();
            this.txtInternalID = new TextBox();
            this.tpOrder = new TabPage();
            this.lblReason = new Label();
            this.cbDepartment = new ComboBox();
            this.lblTransportMode = new Label();
            this.txtTransportMode = new TextBox();
            this.lblDepartment = new Label();
            this.txtReason = new TextBox();
            this.tpSchedule = new TabPage();
            this.txtTime = new MaskedTextBox();
            this.lblTime = new Label();
            this.lblDate = new Label();
            this.dtpDate = new DateTimePicker();
            this.tpResults = new TabPage();
            this.lblReading = new Label();
            this.label2 = new Label();
            this.txtReadingDocID = new TextBox();
            this.label3 = new Label();
            this.txtReadingDocFN = new TextBox();
            this.label4 = new Label();
            this.txtReadingDocLN = new TextBox();
            this.txtConclusion = new TextBox();
            this.txtFinding = new TextBox();
            this.txtClinicalHistory = new TextBox();
            this.gbStatus = new GroupBox();
            this.rbFinal = new RadioButton();
            this.rbPreliminary = new RadioButton();
            this.lblConclusion = new Label();
            this.lblFinding = new Label();
            this.lblClinicalHistory = new Label();
            this.panel1 = new Panel();
            this.btnResults = new CommonControls.HL7IconButton();
            this.btnBuild = new CommonControls.HL7IconButton();
            this.panel2 = new Panel();
            this.panel3 = new Panel();
            this.panel4 = new Panel();
            this.tcMessage.SuspendLayout();
            this.tpPatient.SuspendLayout();
            this.tpOrder.SuspendLayout();
            this.tpSchedule.SuspendLayout();
            this.tpResults.SuspendLayout();
            this.gbStatus.SuspendLayout();
            this.panel1.SuspendLayout();
            base.SuspendLayout();
            this.tcMessage.Controls.Add(this.tpPatient);
            this.tcMessage.Controls.Add(this.tpOrder);
            this.tcMessage.Controls.Add(this.tpSchedule);
            this.tcMessage.Controls.Add(this.tpResults);
            this.tcMessage.Dock = DockStyle.Fill;
            this.tcMessage.Font = new System.Drawing.Font("Arial", 9.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0xcc);
            this.tcMessage.Location = new System.Drawing.Point(10, 11);
            this.tcMessage.Name = "tcMessage";
            this.tcMessage.SelectedIndex = 0;
            this.tcMessage.Size = new System.Drawing.Size(371, 0x196);
            this.tcMessage.TabIndex = 0;
            this.tpPatient.BackColor = System.Drawing.Color.White;
            this.tpPatient.Controls.Add(this.lblRefDoc);
            this.tpPatient.Controls.Add(this.lblRefDocNum);
            this.tpPatient.Controls.Add(this.txtRefDocNum);
            this.tpPatient.Controls.Add(this.lblRefDocFN);
            this.tpPatient.Controls.Add(this.txtRefDocFN);
            this.tpPatient.Controls.Add(this.lblRefDocLN);
            this.tpPatient.Controls.Add(this.txtRefDocLN);
            this.tpPatient.Controls.Add(this.lblSSN);
            this.tpPatient.Controls.Add(this.txtSSN);
            this.tpPatient.Controls.Add(this.lblSex);
            this.tpPatient.Controls.Add(this.lblBirthDate);
            this.tpPatient.Controls.Add(this.cbSex);
            this.tpPatient.Controls.Add(this.dtpBirthDate);
            this.tpPatient.Controls.Add(this.lblMiddleInitial);
            this.tpPatient.Controls.Add(this.txtMiddleInitial);
            this.tpPatient.Controls.Add(this.lblFirstName);
            this.tpPatient.Controls.Add(this.txtFirstName);
            this.tpPatient.Controls.Add(this.lblLastName);
            this.tpPatient.Controls.Add(this.txtLastName);
            this.tpPatient.Controls.Add(this.lblInternalID);
            this.tpPatient.Controls.Add(this.txtInternalID);
            this.tpPatient.Font = new System.Drawing.Font("Arial", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0xcc);
            this.tpPatient.Location = new System.Drawing.Point(4, 0x19);
            this.tpPatient.Name = "tpPatient";
            this.tpPatient.Padding = new Padding(3);
            this.tpPatient.Size = new System.Drawing.Size(0x16b, 0x179);
            this.tpPatient.TabIndex = 0;
            this.tpPatient.Text = "Patient info";
            this.lblRefDoc.BackColor = System.Drawing.Color.Gainsboro;
            this.lblRefDoc.Font = new System.Drawing.Font("Arial", 9f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0xcc);
            this.lblRefDoc.ForeColor = System.Drawing.Color.Black;
            this.lblRefDoc.Location = new System.Drawing.Point(0x13, 0x106);
            this.lblRefDoc.Name = "lblRefDoc";
            this.lblRefDoc.Size = new System.Drawing.Size(0x146, 0x13);
            this.lblRefDoc.TabIndex = 20;
            this.lblRefDoc.Text = "Referring physician";
            this.lblRefDoc.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.lblRefDocNum.Location = new System.Drawing.Point(0x10, 0x11c);
            this.lblRefDocNum.Name = "lblRefDocNum";
            this.lblRefDocNum.Size = new System.Drawing.Size(0x35, 0x1c);
            this.lblRefDocNum.TabIndex = 15;
            this.lblRefDocNum.Text = "Physician identifier";
            this.txtRefDocNum.Location = new System.Drawing.Point(0x56, 0x120);
            this.txtRefDocNum.Name = "txtRefDocNum";
            this.txtRefDocNum.Size = new System.Drawing.Size(0x103, 20);
            this.txtRefDocNum.TabIndex = 14;
            this.lblRefDocFN.AutoSize = true;
            this.lblRefDocFN.Location = new System.Drawing.Point(0x10, 0x158);
            this.lblRefDocFN.Name = "lblRefDocFN";
            this.lblRefDocFN.Size = new System.Drawing.Size(0x39, 14);
            this.lblRefDocFN.TabIndex = 0x13;
            this.lblRefDocFN.Text = "First name";
            this.txtRefDocFN.Location = new System.Drawing.Point(0x56, 0x154);
            this.txtRefDocFN.Name = "txtRefDocFN";
            this.txtRefDocFN.Size = new System.Drawing.Size(0x103, 20);
            this.txtRefDocFN.TabIndex = 0x12;
            this.lblRefDocLN.AutoSize = true;
            this.lblRefDocLN.Location = new System.Drawing.Point(0x10, 0x13e);
            this.lblRefDocLN.Name = "lblRefDocLN";
            this.lblRefDocLN.Size = new System.Drawing.Size(0x39, 14);
            this.lblRefDocLN.TabIndex = 0x11;
            this.lblRefDocLN.Text = "Last name";
            this.txtRefDocLN.Location = new System.Drawing.Point(0x56, 0x13a);
            this.txtRefDocLN.Name = "txtRefDocLN";
            this.txtRefDocLN.Size = new System.Drawing.Size(0x103, 20);
            this.txtRefDocLN.TabIndex = 0x10;
            this.lblSSN.Location = new System.Drawing.Point(0x10, 0xc9);
            this.lblSSN.Name = "lblSSN";
            this.lblSSN.Size = new System.Drawing.Size(0x38, 0x2a);
            this.lblSSN.TabIndex = 13;
            this.lblSSN.Text = "Social Security Number";
            this.txtSSN.Location = new System.Drawing.Point(0x56, 210);
            this.txtSSN.Name = "txtSSN";
            this.txtSSN.Size = new System.Drawing.Size(0x103, 20);
            this.txtSSN.TabIndex = 12;
            this.lblSex.AutoSize = true;
            this.lblSex.Location = new System.Drawing.Point(0x10, 0xb1);
            this.lblSex.Name = "lblSex";
            this.lblSex.Size = new System.Drawing.Size(0x1a, 14);
            this.lblSex.TabIndex = 11;
            this.lblSex.Text = "Sex";
            this.lblBirthDate.AutoSize = true;
            this.lblBirthDate.Location = new System.Drawing.Point(0x10, 0x8d);
            this.lblBirthDate.Name = "lblBirthDate";
            this.lblBirthDate.Size = new System.Drawing.Size(0x35, 14);
            this.lblBirthDate.TabIndex = 9;
            this.lblBirthDate.Text = "Birth date";
            this.cbSex.FormattingEnabled = true;
            this.cbSex.Items.AddRange(new object[] { "M", "F", "U" });
            this.cbSex.Location = new System.Drawing.Point(0x56, 0xad);
            this.cbSex.Name = "cbSex";
            this.cbSex.Size = new System.Drawing.Size(0x103, 0x16);
            this.cbSex.TabIndex = 10;
            this.dtpBirthDate.Checked = false;
            this.dtpBirthDate.Format = DateTimePickerFormat.Short;
            this.dtpBirthDate.Location = new System.Drawing.Point(0x56, 0x89);
            this.dtpBirthDate.Name = "dtpBirthDate";
            this.dtpBirthDate.Size = new System.Drawing.Size(0x103, 20);
            this.dtpBirthDate.TabIndex = 8;
            this.dtpBirthDate.Value = new DateTime(1900, 1, 1, 0, 0, 0, 0);
            this.lblMiddleInitial.AutoSize = true;
            this.lblMiddleInitial.Location = new System.Drawing.Point(0x10, 0x68);
            this.lblMiddleInitial.Name = "lblMiddleInitial";
            this.lblMiddleInitial.Size = new System.Drawing.Size(0x3f, 14);
            this.lblMiddleInitial.TabIndex = 7;
            this.lblMiddleInitial.Text = "Middle initial";
            this.txtMiddleInitial.Location = new System.Drawing.Point(0x56, 0x65);
            this.txtMiddleInitial.Name = "txtMiddleInitial";
            this.txtMiddleInitial.Size = new System.Drawing.Size(0x103, 20);
            this.txtMiddleInitial.TabIndex = 6;
            this.lblFirstName.AutoSize = true;
            this.lblFirstName.Location = new System.Drawing.Point(0x10, 80);
            this.lblFirstName.Name = "lblFirstName";
            this.lblFirstName.Size = new System.Drawing.Size(0x39, 14);
            this.lblFirstName.TabIndex = 5;
            this.lblFirstName.Text = "First name";
            this.txtFirstName.Location = new System.Drawing.Point(0x56, 0x4c);
            this.txtFirstName.Name = "txtFirstName";
            this.txtFirstName.Size = new System.Drawing.Size(0x103, 20);
            this.txtFirstName.TabIndex = 4;
            this.lblLastName.AutoSize = true;
            this.lblLastName.Location = new System.Drawing.Point(0x10, 0x37);
            this.lblLastName.Name = "lblLastName";
            this.lblLastName.Size = new System.Drawing.Size(0x39, 14);
            this.lblLastName.TabIndex = 3;
            this.lblLastName.Text = "Last name";
            this.txtLastName.Location = new System.Drawing.Point(0x56, 0x34);
            this.txtLastName.Name = "txtLastName";
            this.txtLastName.Size = new System.Drawing.Size(0x103, 20);
            this.txtLastName.TabIndex = 2;
            this.lblInternalID.AutoSize = true;
            this.lblInternalID.Location = new System.Drawing.Point(0x10, 0x13);
            this.lblInternalID.Name = "lblInternalID";
            this.lblInternalID.Size = new System.Drawing.Size(0x36, 14);
            this.lblInternalID.TabIndex = 1;
            this.lblInternalID.Text = "Internal ID";
            this.txtInternalID.Location = new System.Drawing.Point(0x56, 0x10);
            this.txtInternalID.Name = "txtInternalID";
            this.txtInternalID.Size = new System.Drawing.Size(0x103, 20);
            this.txtInternalID.TabIndex = 0;
            this.tpOrder.BackColor = System.Drawing.Color.White;
            this.tpOrder.Controls.Add(this.lblReason);
            this.tpOrder.Controls.Add(this.cbDepartment);
            this.tpOrder.Controls.Add(this.lblTransportMode);
            this.tpOrder.Controls.Add(this.txtTransportMode);
            this.tpOrder.Controls.Add(this.lblDepartment);
            this.tpOrder.Controls.Add(this.txtReason);
            this.tpOrder.Font = new System.Drawing.Font("Arial", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0xcc);
            this.tpOrder.Location = new System.Drawing.Point(4, 0x19);
            this.tpOrder.Name = "tpOrder";
            this.tpOrder.Padding = new Padding(3);
            this.tpOrder.Size = new System.Drawing.Size(0x16b, 0x179);
            this.tpOrder.TabIndex = 1;
            this.tpOrder.Text = "Order info";
            this.lblReason.Location = new System.Drawing.Point(13, 0x59);
            this.lblReason.Name = "lblReason";
            this.lblReason.Size = new System.Drawing.Size(0x36, 40);
            this.lblReason.TabIndex = 0x11;
            this.lblReason.Text = "Reason for study";
            this.cbDepartment.FormattingEnabled = true;
            this.cbDepartment.Location = new System.Drawing.Point(0x60, 0x12);
            this.cbDepartment.Name = "cbDepartment";
            this.cbDepartment.Size = new System.Drawing.Size(0xf6, 0x16);
            this.cbDepartment.TabIndex = 0x10;
            this.lblTransportMode.AutoSize = true;
            this.lblTransportMode.Location = new System.Drawing.Point(13, 0x39);
            this.lblTransportMode.Name = "lblTransportMode";
            this.lblTransportMode.Size = new System.Drawing.Size(0x53, 14);
            this.lblTransportMode.TabIndex = 15;
            this.lblTransportMode.Text = "Transport mode";
            this.txtTransportMode.Location = new System.Drawing.Point(0x60, 0x36);
            this.txtTransportMode.Name = "txtTransportMode";
            this.txtTransportMode.Size = new System.Drawing.Size(0xf6, 20);
            this.txtTransportMode.TabIndex = 14;
            this.lblDepartment.AutoSize = true;
            this.lblDepartment.Location = new System.Drawing.Point(13, 0x16);
            this.lblDepartment.Name = "lblDepartment";
            this.lblDepartment.Size = new System.Drawing.Size(0x3e, 14);
            this.lblDepartment.TabIndex = 13;
            this.lblDepartment.Text = "Department";
            this.txtReason.Location = new System.Drawing.Point(0x60, 0x59);
            this.txtReason.Multiline = true;
            this.txtReason.Name = "txtReason";
            this.txtReason.ScrollBars = ScrollBars.Both;
            this.txtReason.Size = new System.Drawing.Size(0xf6, 0x5e);
            this.txtReason.TabIndex = 12;
            this.tpSchedule.BackColor = System.Drawing.Color.White;
            this.tpSchedule.Controls.Add(this.txtTime);
            this.tpSchedule.Controls.Add(this.lblTime);
            this.tpSchedule.Controls.Add(this.lblDate);
            this.tpSchedule.Controls.Add(this.dtpDate);
            this.tpSchedule.Font = new System.Drawing.Font("Arial", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0xcc);
            this.tpSchedule.Location = new System.Drawing.Point(4, 0x19);
            this.tpSchedule.Name = "tpSchedule";
            this.tpSchedule.Padding = new Padding(3);
            this.tpSchedule.Size = new System.Drawing.Size(0x16b, 0x179);
            this.tpSchedule.TabIndex = 2;
            this.tpSchedule.Text = "Schedule";
            this.txtTime.Culture = new System.Globalization.CultureInfo("en-US");
            this.txtTime.Location = new System.Drawing.Point(0xef, 0x18);
            this.txtTime.Mask = "99:99";
            this.txtTime.Name = "txtTime";
            this.txtTime.Size = new System.Drawing.Size(100, 20);
            this.txtTime.TabIndex = 14;
            this.txtTime.Text = "0000";
            this.txtTime.TextMaskFormat = MaskFormat.ExcludePromptAndLiterals;
            this.txtTime.ValidatingType = typeof(DateTime);
            this.lblTime.AutoSize = true;
            this.lblTime.Location = new System.Drawing.Point(0xcb, 0x1b);
            this.lblTime.Name = "lblTime";
            this.lblTime.Size = new System.Drawing.Size(0x1d, 14);
            this.lblTime.TabIndex = 13;
            this.lblTime.Text = "Time";
            this.lblDate.AutoSize = true;
            this.lblDate.Location = new System.Drawing.Point(0x11, 0x1b);
            this.lblDate.Name = "lblDate";
            this.lblDate.Size = new System.Drawing.Size(0x1d, 14);
            this.lblDate.TabIndex = 11;
            this.lblDate.Text = "Date";
            this.dtpDate.Checked = false;
            this.dtpDate.Format = DateTimePickerFormat.Short;
            this.dtpDate.Location = new System.Drawing.Point(0x35, 0x17);
            this.dtpDate.Name = "dtpDate";
            this.dtpDate.Size = new System.Drawing.Size(100, 20);
            this.dtpDate.TabIndex = 10;
            this.tpResults.BackColor = System.Drawing.Color.White;
            this.tpResults.Controls.Add(this.lblReading);
            this.tpResults.Controls.Add(this.label2);
            this.tpResults.Controls.Add(this.txtReadingDocID);
            this.tpResults.Controls.Add(this.label3);
            this.tpResults.Controls.Add(this.txtReadingDocFN);
            this.tpResults.Controls.Add(this.label4);
            this.tpResults.Controls.Add(this.txtReadingDocLN);
            this.tpResults.Controls.Add(this.txtConclusion);
            this.tpResults.Controls.Add(this.txtFinding);
            this.tpResults.Controls.Add(this.txtClinicalHistory);
            this.tpResults.Controls.Add(this.gbStatus);
            this.tpResults.Controls.Add(this.lblConclusion);
            this.tpResults.Controls.Add(this.lblFinding);
            this.tpResults.Controls.Add(this.lblClinicalHistory);
            this.tpResults.Font = new System.Drawing.Font("Arial", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0xcc);
            this.tpResults.Location = new System.Drawing.Point(4, 0x19);
            this.tpResults.Name = "tpResults";
            this.tpResults.Padding = new Padding(3);
            this.tpResults.Size = new System.Drawing.Size(0x16b, 0x179);
            this.tpResults.TabIndex = 3;
            this.tpResults.Text = "Results";
            this.lblReading.BackColor = System.Drawing.Color.Gainsboro;
            this.lblReading.Font = new System.Drawing.Font("Arial", 9f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0xcc);
            this.lblReading.ForeColor = System.Drawing.Color.Black;
            this.lblReading.Location = new System.Drawing.Point(0x10, 0x105);
            this.lblReading.Name = "lblReading";
            this.lblReading.Size = new System.Drawing.Size(0x146, 0x13);
            this.lblReading.TabIndex = 0x1b;
            this.lblReading.Text = "Reading physician";
            this.lblReading.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.label2.Location = new System.Drawing.Point(13, 0x11b);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(0x35, 0x1c);
            this.label2.TabIndex = 0x16;
            this.label2.Text = "Physician identifier";
            this.txtReadingDocID.Location = new System.Drawing.Point(0x53, 0x11e);
            this.txtReadingDocID.Name = "txtReadingDocID";
            this.txtReadingDocID.Size = new System.Drawing.Size(0x103, 20);
            this.txtReadingDocID.TabIndex = 0x15;
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(13, 0x156);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(0x39, 14);
            this.label3.TabIndex = 0x1a;
            this.label3.Text = "First name";
            this.txtReadingDocFN.Location = new System.Drawing.Point(0x53, 0x153);
            this.txtReadingDocFN.Name = "txtReadingDocFN";
            this.txtReadingDocFN.Size = new System.Drawing.Size(0x103, 20);
            this.txtReadingDocFN.TabIndex = 0x19;
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(13, 0x13d);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(0x39, 14);
            this.label4.TabIndex = 0x18;
            this.label4.Text = "Last name";
            this.txtReadingDocLN.Location = new System.Drawing.Point(0x53, 0x139);
            this.txtReadingDocLN.Name = "txtReadingDocLN";
            this.txtReadingDocLN.Size = new System.Drawing.Size(0x103, 20);
            this.txtReadingDocLN.TabIndex = 0x17;
            this.txtConclusion.Location = new System.Drawing.Point(0x4b, 140);
            this.txtConclusion.Multiline = true;
            this.txtConclusion.Name = "txtConclusion";
            this.txtConclusion.ScrollBars = ScrollBars.Both;
            this.txtConclusion.Size = new System.Drawing.Size(0x10b, 0x3b);
            this.txtConclusion.TabIndex = 6;
            this.txtFinding.Location = new System.Drawing.Point(0x4b, 0x4c);
            this.txtFinding.Multiline = true;
            this.txtFinding.Name = "txtFinding";
            this.txtFinding.ScrollBars = ScrollBars.Both;
            this.txtFinding.Size = new System.Drawing.Size(0x10b, 0x3b);
            this.txtFinding.TabIndex = 4;
            this.txtClinicalHistory.Location = new System.Drawing.Point(0x4b, 13);
            this.txtClinicalHistory.Multiline = true;
            this.txtClinicalHistory.Name = "txtClinicalHistory";
            this.txtClinicalHistory.ScrollBars = ScrollBars.Both;
            this.txtClinicalHistory.Size = new System.Drawing.Size(0x10b, 0x3b);
            this.txtClinicalHistory.TabIndex = 2;
            this.gbStatus.Controls.Add(this.rbFinal);
            this.gbStatus.Controls.Add(this.rbPreliminary);
            this.gbStatus.Font = new System.Drawing.Font("Arial", 9f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0xcc);
            this.gbStatus.Location = new System.Drawing.Point(0x10, 210);
            this.gbStatus.Name = "gbStatus";
            this.gbStatus.Size = new System.Drawing.Size(0x146, 0x25);
            this.gbStatus.TabIndex = 7;
            this.gbStatus.TabStop = false;
            this.gbStatus.Text = " Status";
            this.rbFinal.AutoSize = true;
            this.rbFinal.Font = new System.Drawing.Font("Arial", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0xcc);
            this.rbFinal.Location = new System.Drawing.Point(0xd8, 13);
            this.rbFinal.Name = "rbFinal";
            this.rbFinal.Size = new System.Drawing.Size(0x2f, 0x12);
            this.rbFinal.TabIndex = 1;
            this.rbFinal.Tag = "F";
            this.rbFinal.Text = "Final";
            this.rbFinal.UseVisualStyleBackColor = true;
            this.rbPreliminary.AutoSize = true;
            this.rbPreliminary.Checked = true;
            this.rbPreliminary.Font = new System.Drawing.Font("Arial", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0xcc);
            this.rbPreliminary.Location = new System.Drawing.Point(120, 13);
            this.rbPreliminary.Name = "rbPreliminary";
            this.rbPreliminary.Size = new System.Drawing.Size(0x4d, 0x12);
            this.rbPreliminary.TabIndex = 0;
            this.rbPreliminary.TabStop = true;
            this.rbPreliminary.Tag = "P";
            this.rbPreliminary.Text = "Preliminary";
            this.rbPreliminary.UseVisualStyleBackColor = true;
            this.lblConclusion.Location = new System.Drawing.Point(13, 140);
            this.lblConclusion.Name = "lblConclusion";
            this.lblConclusion.Size = new System.Drawing.Size(0x4d, 40);
            this.lblConclusion.TabIndex = 5;
            this.lblConclusion.Text = "Conclusion:";
            this.lblFinding.Location = new System.Drawing.Point(13, 0x4c);
            this.lblFinding.Name = "lblFinding";
            this.lblFinding.Size = new System.Drawing.Size(0x4d, 40);
            this.lblFinding.TabIndex = 3;
            this.lblFinding.Text = "Finding:";
            this.lblClinicalHistory.Location = new System.Drawing.Point(13, 13);
            this.lblClinicalHistory.Name = "lblClinicalHistory";
            this.lblClinicalHistory.Size = new System.Drawing.Size(0x4d, 40);
            this.lblClinicalHistory.TabIndex = 1;
            this.lblClinicalHistory.Text = "Clinical History:";
            this.panel1.BackColor = System.Drawing.Color.FromArgb(0xec, 0xec, 0xec);
            this.panel1.Controls.Add(this.btnResults);
            this.panel1.Controls.Add(this.btnBuild);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 0x1a1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(0x187, 0x27);
            this.panel1.TabIndex = 1;
            this.btnResults.BackColor = System.Drawing.Color.FromArgb(0xd4, 0xd4, 0xd4);
            this.btnResults.Cursor = Cursors.Hand;
            this.btnResults.FlatAppearance.BorderSize = 0;
            this.btnResults.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(0xc4, 0xc4, 0xc4);
            this.btnResults.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(0xcc, 0xcc, 0xcc);
            this.btnResults.FlatStyle = FlatStyle.Flat;
            this.btnResults.Font = new System.Drawing.Font("Arial", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0xcc);
            this.btnResults.ForeColor = System.Drawing.Color.FromArgb(0x33, 0x33, 0x33);
            this.btnResults.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnResults.Location = new System.Drawing.Point(0x112, 7);
            this.btnResults.Name = "btnResults";
            this.btnResults.Size = new System.Drawing.Size(0x68, 0x19);
            this.btnResults.TabIndex = 1;
            this.btnResults.Text = "Create Results";
            this.btnResults.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnResults.UseVisualStyleBackColor = false;
            this.btnResults.Click += new EventHandler(this.btnResults_Click);
            this.btnBuild.BackColor = System.Drawing.Color.FromArgb(0xd4, 0xd4, 0xd4);
            this.btnBuild.Cursor = Cursors.Hand;
            this.btnBuild.FlatAppearance.BorderSize = 0;
            this.btnBuild.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(0xc4, 0xc4, 0xc4);
            this.btnBuild.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(0xcc, 0xcc, 0xcc);
            this.btnBuild.FlatStyle = FlatStyle.Flat;
            this.btnBuild.Font = new System.Drawing.Font("Arial", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0xcc);
            this.btnBuild.ForeColor = System.Drawing.Color.FromArgb(0x33, 0x33, 0x33);
            this.btnBuild.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnBuild.Location = new System.Drawing.Point(0xa4, 7);
            this.btnBuild.Name = "btnBuild";
            this.btnBuild.Size = new System.Drawing.Size(0x68, 0x19);
            this.btnBuild.TabIndex = 0;
            this.btnBuild.Text = "Create Order";
            this.btnBuild.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnBuild.UseVisualStyleBackColor = false;
            this.btnBuild.Click += new EventHandler(this.btnBuild_Click);
            this.panel2.BackColor = System.Drawing.Color.FromArgb(0xec, 0xec, 0xec);
            this.panel2.Dock = DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(0x187, 0xb);
            this.panel2.TabIndex = 2;
            this.panel3.Dock = DockStyle.Left;
            this.panel3.Location = new System.Drawing.Point(0, 11);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(10, 0x196);
            this.panel3.TabIndex = 3;
            this.panel4.Dock = DockStyle.Right;
            this.panel4.Location = new System.Drawing.Point(0x17d, 11);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(10, 0x196);
            this.panel4.TabIndex = 4;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 14f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(0x187, 0x1c8);
            base.Controls.Add(this.tcMessage);
            base.Controls.Add(this.panel4);
            base.Controls.Add(this.panel3);
            base.Controls.Add(this.panel2);
            base.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Arial", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0xcc);
            this.ForeColor = System.Drawing.Color.Black;
            base.Icon = (System.Drawing.Icon) resources.GetObject("$this.Icon");
            base.Name = "RISSimulatorFrm";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "CPOE/RIS Simulator";
            base.Load += new EventHandler(this.RISSimulatorFrm_Load);
            this.tcMessage.ResumeLayout(false);
            this.tpPatient.ResumeLayout(false);
            this.tpPatient.PerformLayout();
            this.tpOrder.ResumeLayout(false);
            this.tpOrder.PerformLayout();
            this.tpSchedule.ResumeLayout(false);
            this.tpSchedule.PerformLayout();
            this.tpResults.ResumeLayout(false);
            this.tpResults.PerformLayout();
            this.gbStatus.ResumeLayout(false);
            this.gbStatus.PerformLayout();
            this.panel1.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void RISSimulatorFrm_Load(object sender, EventArgs e)
        {
            this.dtpBirthDate.Value = this.dtpBirthDate.MinDate;
            this.dtpBirthDate.Value = new DateTime(1900, 1, 1);
            try
            {
                // A missing key, a null config or any other failure falls back to the built-in
                // list.
                this.cbDepartment.DataSource = this.config.AppSettings.Settings["Departments"].Value.Split(new char[] { ',' });
            }
            catch (Exception)
            {
                // The leading empty item makes an empty department selectable, which FillRISList
                // maps to RA for the order number.
                this.cbDepartment.DataSource = new string[] { "", "LAB", "RA", "PATH", "PT" };
            }
            // Preselects RA, which the built-in list contains.
            this.cbDepartment.SelectedItem = "RA";
            // The list is cleared on each load, so only values from this form are kept.
            this._RISList.ClearAll();
        }

        public RISSimulatorFrm(System.Configuration.Configuration conf, RISSimulatorInfoList RISLst)
        {
            // These are stored before InitializeComponent because the Load handler uses both.
            this.config = conf;
            this._RISList = RISLst;
            this.InitializeComponent();
        }
    }
}
