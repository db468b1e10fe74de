/*
 * Defines a string element holding the current time, formatted, optionally converted to a named
 * system time zone and shifted by a six-part delta. LoadDataFromXml reads the Timezone, TimeFormat
 * and TimeDelta attributes and then calls UpdateTime, which computes Time and stores its formatted
 * text through SetValue. An unknown time zone id falls back silently to local time, and an invalid
 * format string falls back to DefaultTimeFormat.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Obdenix.Common;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Defines a element containing the current date and time. Allow timezones
    /// </summary>
    public class TimeElement : DataElement<string>
    {
        /// <summary>
        /// The default time format
        /// </summary>
        public const string DefaultTimeFormat = "MM/dd/yyyy HH:mm:ss";

        /// <summary>
        /// The timezone 
        /// </summary>
        public string Timezone { get; set; }

        /// <summary>
        /// The time format
        /// </summary>
        public string TimeFormat { get; set; }

        /// <summary>
        /// The time
        /// </summary>
        public DateTime Time { get; set; }


        /// <summary>
        /// Gets or sets the time delta.
        /// </summary>
        /// <value>
        /// The time delta.
        /// </value>
        public int[] TimeDelta { get; set; }

        /// <summary>
        /// Updates the time.
        /// </summary>
        public virtual void UpdateTime()
        {
            var time = DateTime.Now;
            var timeUtc = DateTime.UtcNow;
            // With no Timezone set, the machine's local time is used.
            if (!Timezone.IsNullOrWhiteSpace())
            {
                try
                {
                    // FindSystemTimeZoneById throws for an unknown id. The empty catch then keeps
                    // the local time computed above.
                    var tzinfo = TimeZoneInfo.FindSystemTimeZoneById(Timezone);
                    time = TimeZoneInfo.ConvertTime(timeUtc, tzinfo);
                }
                catch
                {
                }
            }

            // Only arrays of exactly six entries are applied; any other length is ignored.
            if (TimeDelta != null)
            {
                //years,months,days,hours,minutes,seconds
                if (TimeDelta.Length == 6)
                {
                    // Offsets are applied from years down to seconds. Months are therefore added
                    // before days, so AddMonths clamps to the month's last day before the day
                    // offset is applied.
                    time = time.AddYears(TimeDelta[0]);
                    time = time.AddMonths(TimeDelta[1]);
                    time = time.AddDays(TimeDelta[2]);
                    time = time.AddHours(TimeDelta[3]);
                    time = time.AddMinutes(TimeDelta[4]);
                    time = time.AddSeconds(TimeDelta[5]);
                }
            }

            Time = time;
            string value = null;
            try
            {
                // An invalid format string throws FormatException, and the text is then produced
                // with DefaultTimeFormat instead.
                value = Time.ToString(TimeFormat);
            }
            catch
            {
                value = Time.ToString(DefaultTimeFormat);
            }
            SetValue(value);
        }

        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            // A missing Timezone attribute leaves null, which UpdateTime treats as local time.
            Timezone = element.AttributeValueOrDefault("Timezone",(string)null);
            TimeFormat = element.AttributeValueOrDefault("TimeFormat", DefaultTimeFormat);

            // time delta
            string timeDelta = element.AttributeValueOrDefault("TimeDelta", (string)null);
            if (timeDelta.IsNotNullOrEmpty())
            {
                // The attribute must split on ';' into exactly six parts in the order years,
                // months, days, hours, minutes, seconds. For example, "0;0;1;0;0;0" adds one day.
                var splittetTimeDelta = timeDelta.Split(';');
                if (splittetTimeDelta.Length == 6)
                {
                    if (timeDelta.Any(t => !t.Equals("0")))
                    {
                        TimeDelta = new int[6];
                        for (int i = 0; i < 6; i++)
                        {
                            try
                            {
                                // A part that does not parse as an int is skipped, leaving that
                                // slot at 0.
                                TimeDelta[i] = int.Parse(splittetTimeDelta[i]);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }

            try
            {
                Value = Time.ToString(TimeFormat);
            }
            catch
            {
                Value = Time.ToString(DefaultTimeFormat);
            }

            // Running UpdateTime last replaces the value formatted above with the actual current
            // time right after loading.
            UpdateTime();
        }


        /// <summary>
        /// Create a <see cref="TimeElement"/> from an XElement
        /// </summary>
        /// <param name="element">The XElement</param>
        /// <returns>The <see cref="TimeElement"/></returns>
        public static TimeElement FromXml(XElement element)
        {
            return FromXml(new TimeElement(), element, "Time");
        }
     
    }
}
