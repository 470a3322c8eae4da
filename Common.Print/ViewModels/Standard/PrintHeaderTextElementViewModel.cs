/*
 * Builds the element's display from its RTF text. Each change of Text, and each Load, replaces
 * Content with a new read-only RichTextBox. When Load was last called with printing set, the
 * client placeholders in the text are swapped for the selected client's data, escaped for RTF,
 * before the box parses it. Until Load runs, the editor shows the raw placeholders.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Common.Interfaces.Data;
using Common.Print.ViewModels;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Standard
{
    /// <summary>
    /// A header block of RTF text. Printed, it shows the selected client's data in place of $cfull (full name),
    /// $caddress (address) and $cphone (phone).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintHeaderTextElementViewModel : PrintElementViewModel
    {
        private string m_text;
        /// <summary>
        /// Only Load sets this, so a changed Text is rendered in the mode of the most recent Load.
        /// </summary>
        private bool m_printing;

        public PrintHeaderTextElementViewModel(int headerId)
        {
            HeaderId = headerId;
        }

        public int HeaderId { get; }

        [JsonProperty]
        public string Text
        {
            get => m_text;
            set
            {
                // UpdateContent runs only when SetProperty reports true, so setting the same text
                // again does not rebuild the box.
                if (SetProperty(value, ref m_text))
                    UpdateContent();
            }
        }

        public override bool Load(bool printing)
        {
            m_printing = printing;
            UpdateContent();
            return true;
        }

        private void UpdateContent()
        {
            // A new box is made on every call, so null or empty text yields an empty, borderless
            // box.
            var box = new RichTextBox { IsReadOnly = true, BorderThickness = new Thickness(0) };
            string text = m_printing ? ReplaceClientFields(m_text) : m_text;
            if (!string.IsNullOrEmpty(text))
            {
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
                    new TextRange(box.Document.ContentStart, box.Document.ContentEnd).Load(stream, DataFormats.Rtf);
            }
            Content = box;
        }

        private string ReplaceClientFields(string text)
        {
            if (text == null)
                return null;
            IClient client = ModuleController?.Database?.SelectedClient;
            // Empty name parts are skipped: first "Ann", middle null and last "Lee" give "Ann
            // Lee".
            string fullName = Join(" ", client?.FirstName, client?.MiddleName, client?.LastName);
            // Zip and city join first. Address1 "A", Address2 "", ZipCode "Z", City "C" and State
            // null give "A, Z C".
            string address = Join(", ", client?.Address1, client?.Address2, Join(" ", client?.ZipCode, client?.City), client?.State);
            // The home phone is used unless it is empty, and then the mobile phone. With no client
            // this is null, and ToRtf turns it into "".
            string phone = string.IsNullOrEmpty(client?.HomePhone) ? client?.MobilePhone : client.HomePhone;
            return text.Replace("$cfull", ToRtf(fullName)).Replace("$caddress", ToRtf(address)).Replace("$cphone", ToRtf(phone));
        }

        private static string Join(string separator, params string[] parts)
        {
            // Null and empty parts are filtered before joining, so no separator is doubled or left
            // dangling.
            return string.Join(separator, Array.FindAll(parts, p => !string.IsNullOrEmpty(p)));
        }

        /// <summary>Escapes RTF's control characters and writes characters beyond ASCII as \uN?.</summary>
        private static string ToRtf(string value)
        {
            var rtf = new StringBuilder();
            foreach (char c in value ?? string.Empty)
            {
                // Backslash and braces are RTF's control characters, so each is escaped with a
                // backslash.
                if (c == '\\' || c == '{' || c == '}')
                    rtf.Append('\\').Append(c);
                else if (c > 127)
                    rtf.Append("\\u").Append((short)c).Append('?');
                else
                    rtf.Append(c);
            }
            return rtf.ToString();
        }
    }
}
