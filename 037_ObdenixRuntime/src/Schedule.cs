/*
 * Holds a schedule made of a time element name, a set of weekdays and a sorted, duplicate-free
 * list of times of day. It converts to and from a text definition of the form name|days|hhmm,hhmm.
 * ToString writes the days as their integer flag value, and FromDefintion reads them back through
 * Enum.TryParse. IsValid requires a name, at least one day and at least one time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Obdenix.Runtime;

public class Schedule
{
    public string TimeElementName { get; set; }

    public ScheduleDays Days { get; set; }

    public List<TimeSpan> Times { get; }

    public Schedule()
    {
        Days = ScheduleDays.None;
        Times = new List<TimeSpan>();
    }

    /// <summary>
    /// Adds a whole-minute time if hour is 0–23, minute is 0–59 and the time is not already listed,
    /// then re-sorts the list. It returns the added time, for example 07:05:00 for AddTime(7, 5),
    /// or TimeSpan.MinValue for out-of-range or duplicate input.
    /// </summary>
    public TimeSpan AddTime(int hour, int minute)
    {
        if (hour >= 0 && hour <= 23 && minute >= 0 && minute <= 59)
        {
            TimeSpan time = new TimeSpan(hour, minute, 0);
            if (!Times.Contains(time))
            {
                Times.Add(time);
                Times.Sort();
                return time;
            }
        }
        return TimeSpan.MinValue;
    }

    public bool IsValid() => TimeElementName.IsNotNullOrWhiteSpace() && Days != 0 && Times != null && Times.Count > 0;

    public override string ToString()
    {
        var sb = new StringBuilder();
        if (TimeElementName.IsNotNullOrWhiteSpace())
        {
            sb.Append(TimeElementName);
        }
        sb.Append("|");
        // A days value of None leaves this field empty between the separators.
        if ((int)Days > 0)
        {
            sb.Append((int)Days);
        }
        sb.Append("|");
        if (Times != null && Times.Count > 0)
        {
            for (var i = 0; i < Times.Count; i++)
            {
                // The hhmm format writes two-digit hours and minutes with no separator, so times
                // 07:05 and 18:30 give 0705,1830.
                sb.Append(Times[i].ToString("hhmm"));
                if (i < Times.Count - 1)
                {
                    sb.Append(",");
                }
            }
        }
        var ret = sb.ToString();
        // A schedule with no name, no days and no times gives null instead of two bare separators.
        if (ret == "||")
        {
            return null;
        }
        return ret;
    }

    public static Schedule FromDefintion(string format)
    {
        var schedule = new Schedule();
        if (format.IsNotNullOrWhiteSpace())
        {
            // Empty entries are kept, so a definition with an empty name keeps the days and times
            // in their own fields.
            var parts = format.Split(new[] { '|' }, StringSplitOptions.None);
            if (parts.Length > 0)
            {
                schedule.TimeElementName = parts[0].Trim();
                if (parts.Length > 1)
                {
                    var daysStr = parts[1].Trim();
                    // If the days part is blank or unparsable, parsing stops here, so Days stays
                    // None, the times are ignored and IsValid fails.
                    if (daysStr.IsNotNullOrWhiteSpace() && Enum.TryParse(daysStr, out ScheduleDays days))
                    {
                        schedule.Days = days;
                        if (parts.Length > 2)
                        {
                            parts = parts[2].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var part in parts)
                            {
                                // Entries that do not match hhmm, such as 07:05 or 0760, are
                                // skipped, and repeated times are kept once.
                                if (TimeSpan.TryParseExact(part, "hhmm", CultureInfo.InvariantCulture, out TimeSpan time))
                                {
                                    if (!schedule.Times.Contains(time))
                                    {
                                        schedule.Times.Add(time);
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
