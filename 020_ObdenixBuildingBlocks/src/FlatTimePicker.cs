/*
 * A PbTimePicker with its own default style, whose OutputFormat is taken from the constructor
 * argument, or is "HH:mm:ss" when that argument is null or empty.
 */
using Obdenix.Controls;

namespace Obdenix.BuildingBlocks
{
    public class FlatTimePicker : PbTimePicker
    {
        public FlatTimePicker() : this(null)
        {
        }

        public FlatTimePicker(string defaultFormatString)
        {
            DefaultStyleKey = typeof(FlatTimePicker);
            if (string.IsNullOrEmpty(defaultFormatString))
            {
                defaultFormatString = "HH:mm:ss";
            }

            OutputFormat = defaultFormatString;
        }
    }
}
