/*
 * Maps one data value of a timeline grid to a color; Validate accepts the mapping only when
 * DataValue is not blank.
 */
using System.Diagnostics;
using System.Windows.Media;

namespace Obdenix.Designer.UserControls
{
    [DebuggerDisplay("{DataValue} - {Color}")]
    internal class TimelineGridValueToColorMapping 
    {
        public string DataValue { get; set; }
        public Color Color { get; set; }

        public bool Validate()
        {
            return !this.DataValue.IsNullOrWhiteSpace();
        }
    }
}
