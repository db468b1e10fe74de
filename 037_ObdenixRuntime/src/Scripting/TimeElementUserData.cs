using System;
using System.Globalization;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>Lua handle for a time element: the current time in the element's time zone.</summary>
    [PublicAPI]
    public class TimeElementUserData : ComplexElementUserData<TimeElement>
    {
        public TimeElementUserData(TimeElement value) : base(value)
        {
        }

        [MoonSharpVisible(true)]
        public bool IsLoaded => true;

        /// <summary>
        /// Seconds since local midnight of 1 January 1970 for the current time in the element's
        /// zone; the zone name "Obdenix" (or none) stands for the machine's local zone.
        /// </summary>
        [MoonSharpVisible(true)]
        public int GetLuaDate()
        {
            var unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
            var timezone = string.IsNullOrWhiteSpace(Value?.Timezone) || Value.Timezone.Equals(nameof(Obdenix))
                ? TimeZoneInfo.Local
                : TimeZoneInfo.FindSystemTimeZoneById(Value.Timezone);
            return Convert.ToInt32(TimeZoneInfo.ConvertTime(DateTime.Now, timezone).Subtract(unixEpoch).TotalSeconds);
        }

        [MoonSharpVisible(true)]
        public string Format(string format) => DateTime.Now.ToString(format);

        [MoonSharpVisible(true)]
        public string Format(string format, string culture) => DateTime.Now.ToString(format, new CultureInfo(culture));
    }
}
