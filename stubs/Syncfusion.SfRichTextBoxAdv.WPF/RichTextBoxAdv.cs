// Stand-in for Syncfusion.SfRichTextBoxAdv.WPF (Syncfusion's rich text editor; paid licence, not
// served). A plain control that keeps the loaded document's bytes and saves them back unchanged; it
// renders and edits nothing. No licence logic.
using System.IO;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Controls.RichTextBoxAdv")]

namespace Syncfusion.Windows.Controls.RichTextBoxAdv
{
    public enum FormatType { Docx, Rtf, Html, Txt, Xaml }

    public class SfRichTextBoxAdv : Control
    {
        private byte[] _content = [];
        private FormatType _format;

        public void Load(Stream stream, FormatType formatType)
        {
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            _content = buffer.ToArray();
            _format = formatType;
        }

        /// <summary>Writes the loaded document back; only its own format can be written.</summary>
        public Task SaveAsync(Stream stream, FormatType formatType)
        {
            if (formatType != _format && _content.Length > 0)
                throw new NotSupportedException($"The stand-in cannot convert {_format} to {formatType}.");
            return stream.WriteAsync(_content, 0, _content.Length);
        }
    }
}
