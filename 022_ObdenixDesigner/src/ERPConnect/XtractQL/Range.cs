/*
 * Plain holder for one selection range: an include or exclude sign, a comparison option, and low
 * and high values kept as strings. The parameterless constructor sets sign and option to Unknown
 * and blanks both values. The other constructor stores whatever it is given, including null.
 */
using System.Diagnostics;

namespace ERPConnect.XtractQL
{
    [DebuggerDisplay("Sign = {Sign}, Option {Option}, LowValue = {LowValue}, HighValue = {HighValue}")]
    public class Range
    {
        public enum Signs
        {
            Include,
            Exclude,
            Unknown
        }

        public enum Options
        {
            EQ,
            NE,
            GT,
            LT,
            GE,
            LE,
            BT,
            MP,
            Unknown
        }

        public Signs Sign { get; set; }
        public Options Option { get; set; }
        public string LowValue { get; set; }
        public string HighValue { get; set; }

        public Range()
        {
            Sign = Signs.Unknown;
            Option = Options.Unknown;
            LowValue = string.Empty;
            HighValue = string.Empty;
        }

        public Range(Signs sign, Options option, string lowValue, string highValue)
        {
            Sign = sign;
            Option = option;
            LowValue = lowValue;
            HighValue = highValue;
        }
    }
}
