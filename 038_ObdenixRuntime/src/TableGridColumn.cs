/*
 * Column settings for a table grid, kept as strings, with ControlType defaulting to TextBlock and
 * Aligment to Left.
 */
namespace Obdenix.Runtime
{
    using System.Diagnostics;

    [DebuggerDisplay("{Name} - {Caption}")]
    internal class TableGridColumn
    {
        public string DataElementName { get; set; }

        public string Caption { get; set; }

        public string Width { get; set; }

        public string ControlType { get; set; } = "TextBlock";

        public string Height { get; set; }

        public string Aligment { get; set; } = "Left";

        public string Font { get; set; }

        public string Format { get; set; }

        /// <summary>
        /// A column is usable only when both DataElementName and Caption are non-blank; width,
        /// height, font and format may stay empty.
        /// </summary>
        public bool Validate()
        {
            return !DataElementName.IsNullOrWhiteSpace() && !Caption.IsNullOrWhiteSpace();
        }
    }
}
