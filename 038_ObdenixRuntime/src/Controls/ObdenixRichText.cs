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
                // The stream must be RTF; loading into Selection replaces the current selection,
                // not the whole document.
                BaseControl.Selection.Load(stream, DataFormats.Rtf);
            }
        }
    }
}
