using System.Drawing;
using System.Windows.Forms;

namespace CommonControls
{
    /// <summary>
    /// The main menu strip of the HL7 forms.
    /// </summary>
    public class HL7MainMenu : MenuStrip
    {
    }

    /// <summary>
    /// The combo box of the HL7 forms: it draws its items itself, in the colours of the main menu.
    /// </summary>
    public class HL7ComboBox : ComboBox
    {
        /// <summary>
        /// Set by the form designer; the combo box does not use it.
        /// </summary>
        public object GetItemValuesHandler { get; set; }

        public HL7ComboBox()
        {
            BackColor = Color.FromArgb(9, 40, 68);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0)
            {
                TextRenderer.DrawText(e.Graphics, GetItemText(Items[e.Index]), e.Font, e.Bounds, e.ForeColor,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
            }
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }
    }

    /// <summary>
    /// The button with an icon of the HL7 forms.
    /// </summary>
    public class HL7IconButton : Button
    {
    }

    /// <summary>
    /// What a node of the event structure tree stands for: a field of a segment of the rule.
    /// </summary>
    public class SenderMessageNodeInfo
    {
        public int TotalFieldNum { get; private set; }
        public int FieldNum { get; private set; }
        public string Type { get; private set; }
        public string Name { get; private set; }
        public string XPath { get; private set; }
        public string ParentName { get; private set; }

        public SenderMessageNodeInfo(int TotalFieldNum, int FieldNum, string Type, string Name, string XPath, string ParentName)
        {
            this.TotalFieldNum = TotalFieldNum;
            this.FieldNum = FieldNum;
            this.Type = Type;
            this.Name = Name;
            this.XPath = XPath;
            this.ParentName = ParentName;
        }
    }
}
