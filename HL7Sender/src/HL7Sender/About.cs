/*
 * Lays out a fixed, non-resizable dialog entirely in code: a label with the product name and
 * version, and an OK button that closes it.
 */
using System.Windows.Forms;

namespace HL7Sender
{
    /// <summary>
    /// Shows the program's name and version.
    /// </summary>
    public class About : Form
    {
        public About()
        {
            Label lblName = new Label();
            Button btnOK = new Button();
            lblName.Location = new System.Drawing.Point(12, 12);
            lblName.Size = new System.Drawing.Size(260, 40);
            // The version shown is that of the assembly this form belongs to.
            lblName.Text = Application.ProductName + "\r\nVersion " + typeof(About).Assembly.GetName().Version;
            // Setting DialogResult closes a modally shown dialog without a click handler, and
            // AcceptButton below lets Enter do the same.
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new System.Drawing.Point(197, 60);
            btnOK.Text = "OK";
            this.AcceptButton = btnOK;
            this.ClientSize = new System.Drawing.Size(284, 95);
            this.Controls.Add(lblName);
            this.Controls.Add(btnOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "About HL7Sender";
        }
    }
}
