// Stand-in for Syncfusion.SfRichTextBoxAdv.WPF (Syncfusion's rich text editor; paid licence, not
// served). A plain control that keeps the loaded document as its text (RTF as its RTF source),
// draws a TextBox on that text (Themes/Generic.xaml) and saves it back as it stands; it renders no
// formatting. No licence logic.
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Controls.RichTextBoxAdv")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Syncfusion.Windows.Controls.RichTextBoxAdv
{
    public enum FormatType { Docx, Rtf, Html, Txt, Xaml }

    public class SfRichTextBoxAdv : Control
    {
        /// <summary>The loaded document's text (UTF-8), as the user edits it.</summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(SfRichTextBoxAdv),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private FormatType _format;

        static SfRichTextBoxAdv() => DefaultStyleKeyProperty.OverrideMetadata(typeof(SfRichTextBoxAdv), new FrameworkPropertyMetadata(typeof(SfRichTextBoxAdv)));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public void Load(Stream stream, FormatType formatType)
        {
            using var reader = new StreamReader(stream, Encoding.UTF8, leaveOpen: true);
            Text = reader.ReadToEnd();
            _format = formatType;
        }

        /// <summary>Writes the document's text back; only its own format can be written.</summary>
        public Task SaveAsync(Stream stream, FormatType formatType)
        {
            if (formatType != _format && Text.Length > 0)
                throw new NotSupportedException($"The stand-in cannot convert {_format} to {formatType}.");
            var content = Encoding.UTF8.GetBytes(Text);
            return stream.WriteAsync(content, 0, content.Length);
        }
    }
}
