using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Represents a single schedule that consists of the name of a time data source (optional), 
    /// days and one or more distinct times.
    /// </summary>
    class Schedule
    {
        /// <summary>
        /// Creates a new Schedule.
        /// </summary>
        public Schedule()
        {
            Days = ScheduleDays.None;
            Times = new List<TimeSpan>();
        }

        /// <summary>
        /// Gets or sets the name of the element that represents a time that is used instead of the time defined in the schedule.
        /// </summary>
        public string TimeElementName { get; set; }

        /// <summary>
        /// Gets or sets the days.
        /// </summary>
        public ScheduleDays Days { get; set; }

        /// <summary>
        /// Gets or sets the times.
        /// </summary>
        public List<TimeSpan> Times { get; }

        /// <summary>
        /// Adds a time to the schedule.
        /// </summary> 
        /// <param name="hour">The hour.</param> 
        /// <param name="minute">The minute.</param> 
        /// <returns>The time span that was added. If the time between was not added, then the value TimeSpan.MinValue will be returned.</returns>
        public TimeSpan AddTime(int hour, int minute)
        {
            // Out-of-range values are rejected silently; e.g. 24:00 returns TimeSpan.MinValue.
            if (hour >= 0 && hour <= 23 && minute >= 0 && minute <= 59)
            {
                var timeSpan = new TimeSpan(hour, minute, 0);
                // A duplicate time also returns MinValue, so callers cannot tell a duplicate from
                // an invalid input.
                if (!Times.Contains(timeSpan))
                {
                    Times.Add(timeSpan);
                    // The list is kept sorted, so the order stays the same in ToString.
                    Times.Sort();

                    return timeSpan;
                }
            }

            return TimeSpan.MinValue;
        }

        /// <summary>
        /// Determines if this instance is valid.
        /// </summary>
        /// <returns>If the instance is valid, then true, otherweise false.</returns>
        public bool IsValid()
        {
            // A schedule without a time element name is invalid here, even though the summary
            // calls that name optional.
            return !string.IsNullOrWhiteSpace(TimeElementName)
                && Days != ScheduleDays.None
                && Times != null
                && Times.Count > 0;
        }

        /// <summary>
        /// Returns a string that represents the schedule.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(TimeElementName))
            {
                sb.Append(TimeElementName);
            }

            // The separators are always written, so the element name, days and times keep fixed
            // positions.
            sb.Append("|");

            if (Days > 0)
            {
                // Days are written as their integer flag value, which Enum.TryParse in
                // FromDefintion accepts.
                sb.Append((int)Days);
            }

            sb.Append("|");

            if (Times is not null && Times.Count > 0)
            {
                for (int i = 0; i < Times.Count; i++)
                {
                    // Each time becomes four digits, e.g. 7:05 gives "0705", and times are joined
                    // by commas.
                    sb.Append(Times[i].ToString("hhmm"));

                    if (i < Times.Count - 1)
                    {
                        sb.Append(",");
                    }
                }
            }

            var result = sb.ToString();
            // An empty schedule gives "||", which is returned as null.
            if (result == "||")
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Returns an instance of <see cref="Schedule"/> based on the specified definition.
        /// </summary>
        /// <param name="format">The definition.</param>
        /// <returns>The schedule.</returns>
        public static Schedule FromDefintion(string format)
        {
            var schedule = new Schedule();

            if (!string.IsNullOrWhiteSpace(format))
            {
                // Empty entries are kept, so the element name, days and times stay in their fixed
                // positions, e.g. "|5|0800" has an empty element name.
                var parts = format.Split(new[] { '|' }, StringSplitOptions.None);
                if (parts.Length > 0)
                {
                    schedule.TimeElementName = parts[0].Trim();
                    if (parts.Length > 1)
                    {
                        string dayPart = parts[1].Trim();

                        // When the day part does not parse, the times are skipped as well.
                        if (!string.IsNullOrWhiteSpace(dayPart) && Enum.TryParse(dayPart, out ScheduleDays parsedDayPart))
                        {
                            schedule.Days = parsedDayPart;

                            if (parts.Length > 2)
                            {
                                var timeParts = parts[2].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (var ti in timeParts)
                                {
                                    // Entries that fail to parse are dropped without an error.
                                    if (TimeSpan.TryParseExact(ti, "hhmm", CultureInfo.InvariantCulture, out TimeSpan timeSpan))
                                    {
                                        if (schedule.Times.Contains(timeSpan) == false)
                                        {
                                            schedule.Times.Add(timeSpan);
                                        }
                                    }
                                }
                                if (schedule.Times.Count > 0)
                                {
                                    schedule.Times.Sort();
                                }
                            }
                        }
                    }
                }
            }

            return schedule;
        }
    }
}
