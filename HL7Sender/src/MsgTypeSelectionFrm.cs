/*
 * Builds the picker in code and fills it from the rules file before it is shown. The OK button and
 * a double-click on the list share one handler, which closes the dialog only when a code is
 * selected.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace CommonControls
{
    /// <summary>
    /// Lists the rule codes of a msgRules file that start with a prefix. OK puts the chosen code
    /// in AccessibleDescription; Cancel leaves it null.
    /// </summary>
    public class MsgTypeSelectionFrm : Form
    {
        private ListBox lstTypes;
        private Button btnOK;
        private Button btnCancel;

        public MsgTypeSelectionFrm(string RulesFileName, string Prefix)
        {
            // This must run first, because the loop below adds to the list it creates.
            InitializeComponent();
            foreach (string line in File.ReadAllLines(RulesFileName))
            {
                int colon = line.IndexOf(':');
                // Requiring colon > 0 skips lines with no colon or one at the start, so an empty
                // code is never listed; with prefix "ADT", the line "ADTA01: MSH EVN" yields
                // "ADTA01".
                if (colon > 0 && line.StartsWith(Prefix))
                {
                    lstTypes.Items.Add(line.Substring(0, colon).Trim());
                }
            }
            if (lstTypes.Items.Count > 0)
            {
                lstTypes.SelectedIndex = 0;
            }
        }

        private void InitializeComponent()
        {
            this.lstTypes = new ListBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lstTypes.Location = new System.Drawing.Point(12, 12);
            this.lstTypes.Size = new System.Drawing.Size(200, 160);
            this.lstTypes.DoubleClick += new EventHandler(this.btnOK_Click);
            this.btnOK.Location = new System.Drawing.Point(12, 180);
            this.btnOK.Size = new System.Drawing.Size(95, 25);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(117, 180);
            this.btnCancel.Size = new System.Drawing.Size(95, 25);
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(224, 217);
            this.Controls.Add(this.lstTypes);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Substitute message type";
            this.ResumeLayout(false);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // With nothing selected, the click does nothing and the dialog stays open.
            if (lstTypes.SelectedItem != null)
            {
                this.AccessibleDescription = lstTypes.SelectedItem.ToString();
                this.DialogResult = DialogResult.OK;
            }
        }
    }
}
