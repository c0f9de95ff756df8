using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using HL7MSG;

namespace CommonControls
{
    /// <summary>
    /// The views of the message editor; it shows the message text decoded.
    /// </summary>
    public enum MessageViewType
    {
        Decoded
    }

    public partial class MessageView
    {
        /// <summary>
        /// Set by the form designer; the editor does not use it.
        /// </summary>
        public object ClearRulesParent { get; set; }

        /// <summary>
        /// Set by the form designer; the editor does not use it.
        /// </summary>
        public object LoadRulesForEventTypeParent { get; set; }

        /// <summary>
        /// Chooses the view; Decoded is the only one.
        /// </summary>
        public void SetViewMode(MessageViewType ViewMode)
        {
        }

        /// <summary>
        /// Reads an HL7 v2.XML file, one message or an HL7MessagesSet of them, as message text
        /// </summary>
        /// <param name="PathToXML">Path of the file</param>
        /// <returns>"NotXML" when the file is no XML; the message text; "" after showing the error
        /// for other XML</returns>
        public string TryToOpenXML(string PathToXML)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.Load(PathToXML);
            }
            catch (Exception)
            {
                return "NotXML";
            }

            XmlElement root = doc.DocumentElement;
            List<XmlElement> messages = new List<XmlElement>();
            if (root.NamespaceURI == XMessage.V2XmlNamespace)
            {
                messages.Add(root);
            }
            else if (root.Name == "HL7MessagesSet")
            {
                messages.AddRange(root.SelectNodes("*").Cast<XmlElement>());
            }
            if (messages.Count == 0 || messages.Exists(message => message.NamespaceURI != XMessage.V2XmlNamespace))
            {
                MessageBox.Show("The file is not an HL7 V2.XML file", "Open XML", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return "";
            }

            StringBuilder text = new StringBuilder();
            foreach (XmlElement message in messages)
            {
                // Field, component, repetition, escape and subcomponent separators; MSH.1 and
                // MSH.2 replace them.
                string separators = "|^~\\&";
                foreach (XmlElement segment in message.SelectNodes("*"))
                {
                    text.Append(SegmentFromXMLV2(segment, ref separators)).Append("\r");
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// The text of a v2.XML segment, with its fields in their numbered places.
        /// </summary>
        private static string SegmentFromXMLV2(XmlElement segment, ref string separators)
        {
            bool header = segment.LocalName == "MSH";
            List<string> fields = new List<string>();
            fields.Add(segment.LocalName);
            foreach (XmlElement field in segment.SelectNodes("*"))
            {
                int number = PartNumber(field);
                if (header && number == 1 && field.InnerText != "")
                {
                    separators = field.InnerText[0] + separators.Substring(1);
                }
                if (header && number == 2)
                {
                    separators = separators[0] + field.InnerText + "^~\\&".Substring(Math.Min(field.InnerText.Length, 4));
                }
                string value = JoinParts(field, separators[1], separators[4]);
                while (fields.Count <= number)
                {
                    fields.Add(null);
                }
                fields[number] = fields[number] == null ? value : fields[number] + separators[2] + value;
            }
            for (int i = 0; i < fields.Count; i++)
            {
                fields[i] = fields[i] ?? "";
            }
            string fieldSeparator = separators[0].ToString();
            if (header && fields.Count > 2)
            {
                return "MSH" + fieldSeparator + string.Join(fieldSeparator, fields.GetRange(2, fields.Count - 2));
            }
            return string.Join(fieldSeparator, fields);
        }

        /// <summary>
        /// The text of an element: its own text, or its TYPE.n parts joined by the separator.
        /// </summary>
        private static string JoinParts(XmlElement element, char separator, char subSeparator)
        {
            XmlNodeList children = element.SelectNodes("*");
            if (children.Count == 0)
            {
                return element.InnerText;
            }
            List<string> parts = new List<string>();
            foreach (XmlElement part in children)
            {
                int number = PartNumber(part);
                while (parts.Count < number)
                {
                    parts.Add("");
                }
                parts[number - 1] = JoinParts(part, subSeparator, subSeparator);
            }
            return string.Join(separator.ToString(), parts);
        }

        /// <summary>
        /// The number after the last dot of a v2.XML element name: 5 for PID.5.
        /// </summary>
        private static int PartNumber(XmlElement element)
        {
            return Convert.ToInt32(element.LocalName.Substring(element.LocalName.LastIndexOf('.') + 1));
        }
    }
}
