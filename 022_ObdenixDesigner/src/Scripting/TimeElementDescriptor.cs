/*
 * Exposes time elements to Lua scripts. TimeElementDescriptor binds TimeElementInfo to
 * TimeElementUserData. TimeElementStringDescriptor is a read-only string member: it looks up the
 * element under its own name and formats the current local time with that element's TimeFormat.
 * The user data gives seconds since 1970 in a chosen zone, and the current time in a format and
 * culture the caller gives.
 */
using System;
using System.Globalization;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{

    internal class TimeElementDescriptor : ComplexElementDescriptor<TimeElementInfo, TimeElementUserData>
    {
        public TimeElementDescriptor(string name)
            : base(name) 
        {
        }
    }

    internal class TimeElementStringDescriptor : HardwiredMemberDescriptor
    {
        public TimeElementStringDescriptor(string name) : base(typeof(string), name, false, MemberDescriptorAccess.CanRead)
        {
        }

        protected override object GetValueImpl(Script script, object obj)
        {
            // If no element is found under this name, or the element found is not a
            // TimeElementInfo, the member reads as an empty string.
            var timeElement = ((obj as IDataElementProvider).RunIfNotNull(p => p.GetElement(Name)) as TimeElementInfo);
            return timeElement != null ? DateTime.Now.ToString(timeElement.TimeFormat) : string.Empty;
        }
    }
    
    [MoonSharpUserData]
    internal class TimeElementUserData : ComplexElementUserData<TimeElementInfo>
    {
        public TimeElementUserData(TimeElementInfo value) : base(value)
        {
        }
        
        [MoonSharpVisible(true)]
        public bool IsLoaded => true;
        
        [MoonSharpVisible(true)]
        public int GetLuaDate()
        {
            // The epoch is read as local time, and DateTime subtraction ignores Kind, so the
            // converted clock time is counted directly. For example, a zone two hours ahead of the
            // local one raises the result by 7200.
            var unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Local);
            var now = DateTime.Now;
            // The name "Obdenix" selects the machine's local zone; any other value must be a
            // system time zone id, and null or unknown ids make FindSystemTimeZoneById throw.
            var timezone = Value?.Timezone?.Equals(nameof(Obdenix)) == true ? 
                TimeZoneInfo.Local : 
                TimeZoneInfo.FindSystemTimeZoneById(Value.Timezone);

            var nowWithTimezone = TimeZoneInfo.ConvertTime(now, timezone);
            var timeDifference = nowWithTimezone.Subtract(unixEpoch);
            // Convert.ToInt32 rounds fractional seconds to the nearest whole number. It throws
            // OverflowException once the span exceeds Int32.MaxValue seconds.
            return Convert.ToInt32(timeDifference.TotalSeconds);
        }
        
        [MoonSharpVisible(true)]
        public string Format(string format)
        {
            return DateTime.Now.ToString(format);
        }

        [MoonSharpVisible(true)]
        public string Format(string format, string culture)
        {
            // Month and day names and other culture-dependent parts come from the given culture
            // instead of the current thread culture.
            return DateTime.Now.ToString(format, new CultureInfo(culture));
        }

    }
}
