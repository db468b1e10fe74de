/*
 * Holds one schedule entry: a day of week as text and a time of day.
 */
using System;

#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class TestSyncSchedule
    {
        public int TestSyncScheduleID { get; set; }
        public string DayOfWeek { get; set; }
        public TimeSpan TimeOfDay { get; set; }
    }
}
