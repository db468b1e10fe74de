using Syncfusion.Windows.Controls.RichTextBoxAdv;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Obdenix.Designer
{
    internal static class RichTextBoxExtensions
    {
        /// <summary>
        ///     Sets the specified RTF string as input.
        /// </summary>       
        public static void SetRTF(this SfRichTextBoxAdv richTextBox, string document)
        {
            // The RTF string is encoded as UTF-8; Load reads from the start of the stream.
            using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(document)))
            {
                memoryStream.Position = 0;
                richTextBox.Load(memoryStream, FormatType.Rtf);
            }
        }

        /// <summary>
        ///     Gets the RTF string representation of the RichTextBoxAdv's whole content.
        /// </summary>
        /// <returns>RTF string</returns>
        public static async Task<string> GetRTF(this SfRichTextBoxAdv richTextBox)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // The saved RTF bytes are decoded as UTF-8, matching the encoding SetRTF uses.
                await richTextBox.SaveAsync(stream, FormatType.Rtf);
                stream.Position = 0;
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
