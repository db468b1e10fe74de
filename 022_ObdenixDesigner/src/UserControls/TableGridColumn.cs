/*
 * Describes one column of a table grid: the control type, bound data element, caption, size, font,
 * alignment and format, all held as strings. Validate requires only DataElementName and Caption to
 * be non-blank.
 */
using System.Diagnostics;

namespace Obdenix.Designer.UserControls
{
    [DebuggerDisplay("{Name} - {Caption}")]
    internal class TableGridColumn
    {
        public string ControlType { get; set; } = "TextBlock";
        public string DataElementName { get; set; }
        public string Caption { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public string Font { get; set; }
        public string Aligment { get; set; } = "Left";
        public string Format { get; set; }

        public bool Validate()
        {
            return !(this.DataElementName.IsNullOrWhiteSpace() || this.Caption.IsNullOrWhiteSpace());
        }
    }
}
