using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// Shows the source file as simple text within the given box.
    /// </summary>
    public class ObdenixRichText : ObdenixResourceControl<RichTextBox>
    {
        /// <summary>
        /// Identifies the <see cref="RichText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RichTextProperty = DependencyProperty.Register(
            nameof(RichText),
            typeof(string), typeof(ObdenixRichText), new PropertyMetadata(null));

        /// <summary>
        /// The inline RTF that the Designer writes, UTF-8 in Base64, when no resource is set; the
        /// control loads a resource's RTF only and holds this one.
        /// </summary>
        public string RichText
        {
            get => (string)GetValue(RichTextProperty);
            set => SetValue(RichTextProperty, value);
        }

        /// <inheritdoc/>
        public ObdenixRichText()
        {
            DefaultStyleKey = typeof(ObdenixRichText);
        }

        /// <inheritdoc/>
        protected override async Task UpdateResourceOverrideAsync(Resource resource)
        {
            using (Stream stream = await resource.GetStreamAsync())
            {
                // The stream must be RTF; the whole document is selected first, so loading into
                // Selection replaces all of it.
                BaseControl.SelectAll();
                BaseControl.Selection.Load(stream, DataFormats.Rtf);
            }
        }
    }
}
