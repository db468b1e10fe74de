/*
 * Applies a format string to a string, number, date or time span in one call by parsing it into a
 * FormatConverter and converting the value. Any exception from parsing or converting is swallowed.
 * In that case, and when parsing yields null, a string comes back unchanged and other values come
 * back through their own ToString in the current culture.
 */
using System;
using System.Text;

namespace Obdenix.Designer
{
    public static class FormatEngine
    {
        public static string Convert(string value, string format) 
        {
            try
            {
                var c = FormatConverter.Parse(format);
                if (c != null) return c.Convert(value);
            }
            catch { }
            return value;
        }
        public static string Convert(double value, string format) 
        {
            try
            {
                var c = FormatConverter.Parse(format);
                if (c != null) return c.Convert(value);
            }
            catch { }
            return value.ToString();
        }
        public static string Convert(DateTime value, string format)
        {
            try
            {
                var c = FormatConverter.Parse(format);
                if (c != null) return c.Convert(value);
            }
            catch { }
            return value.ToString();
        }
        public static string Convert(TimeSpan value, string format)
        {
            try
            {
                var c = FormatConverter.Parse(format);
                if (c != null) return c.Convert(value);
            }
            catch { }
            return value.ToString();
        }
    }
}
