using Newtonsoft.Json;
using Obdenix.Runtime;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// The runtime's half of the Designer's timer schedule: when an OnSchedule timer (or a screen's
    /// scheduled reload) fires, at the listed reload times on the ticked weekdays, read on the clock
    /// of a time data source.
    /// </summary>
    internal partial class TimerScriptScheduleSettingsModel
    {
        /// <summary>
        /// The time element whose clock (time zone and delta) the reload times are read on; set by
        /// <see cref="InitSchedule"/> from <see cref="TimeDataSourceName"/>.
        /// </summary>
        [JsonIgnore]
        public TimeElement TimeDataSource { get; set; }

        /// <summary>The ticked weekdays.</summary>
        [JsonIgnore]
        public List<DayOfWeek> WeekDays
        {
            get
            {
                var days = new List<DayOfWeek>();
                if (Monday) days.Add(DayOfWeek.Monday);
                if (Tuesday) days.Add(DayOfWeek.Tuesday);
                if (Wednesday) days.Add(DayOfWeek.Wednesday);
                if (Thursday) days.Add(DayOfWeek.Thursday);
                if (Friday) days.Add(DayOfWeek.Friday);
                if (Saturday) days.Add(DayOfWeek.Saturday);
                if (Sunday) days.Add(DayOfWeek.Sunday);
                return days;
            }
        }

        /// <summary>
        /// Looks up the time data source by name in the running package's data, unless one is set.
        /// </summary>
        public void InitSchedule()
        {
            if (TimeDataSource == null && !string.IsNullOrWhiteSpace(TimeDataSourceName))
            {
                TimeDataSource = RuntimeApplication.Current.Data?.Elements?.OfType<TimeElement>()
                    .FirstOrDefault(e => string.Equals(e.Name, TimeDataSourceName, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Forgets the looked-up time data source, so the next <see cref="InitSchedule"/> finds it
        /// again (after a package or clock change).
        /// </summary>
        public void ResetSchedule()
        {
            TimeDataSource = null;
        }

        /// <summary>
        /// Ticks from now on the time data source's clock to the next reload time that falls on a
        /// ticked weekday; a reload time equal to now counts as passed. Without weekdays, reload
        /// times or time data source, the next check is in one day.
        /// </summary>
        public long GetNextScheduleIntervalTicks()
        {
            var weekDays = WeekDays;
            if (TimeDataSource == null || ReloadTimes == null || ReloadTimes.Count == 0 || weekDays.Count == 0)
            {
                return TimeSpan.TicksPerDay;
            }

            TimeDataSource.UpdateTime();
            var now = TimeDataSource.Time;
            var times = ReloadTimes
                .Select(t => new TimeSpan(t.Hour, t.Minute, t.Second))
                .OrderBy(t => t)
                .ToList();

            // Eight days cover a reload time earlier today on the only ticked weekday.
            for (var day = 0; day <= 7; day++)
            {
                var date = now.Date.AddDays(day);
                if (!weekDays.Contains(date.DayOfWeek))
                {
                    continue;
                }

                foreach (var time in times)
                {
                    var due = date + time;
                    if (due > now)
                    {
                        return (due - now).Ticks;
                    }
                }
            }

            return TimeSpan.TicksPerDay;
        }
    }
}
