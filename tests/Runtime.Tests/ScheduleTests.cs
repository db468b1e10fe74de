using Xunit;
using Obdenix.Designer.DataModels;

// The tests share RuntimeApplication.Current, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obdenix.Runtime.Tests;

/// <summary>
/// OnSchedule timers and scheduled screen reloads: the interval to the next reload time on a
/// ticked weekday, read on the clock of the package's time data source.
/// </summary>
public class ScheduleTests
{
    /// <summary>A time data source whose clock stands still at the given time.</summary>
    private sealed class FixedClock : TimeElement
    {
        private readonly DateTime _now;

        public FixedClock(string name, DateTime now)
        {
            Name = name;
            _now = now;
        }

        public override void UpdateTime() => Time = _now;
    }

    private static TimerScriptScheduleSettingsModel Schedule(DateTime now, string json)
    {
        var data = new Data();
        data.Elements.Add(new FixedClock("Clock", now));
        RuntimeApplication.Current.Data = data;

        var schedule = TimerScriptScheduleSettingsModel.FromJson(json);
        schedule.InitSchedule();
        return schedule;
    }

    // 2026-12-14 is a Monday.
    private static readonly DateTime Monday0930 = new(2026, 12, 14, 9, 30, 0);

    [Fact]
    public void Designer_schedule_fires_at_next_reload_time_on_the_package_clock()
    {
        var schedule = Schedule(Monday0930,
            "{\"tn\":\"Clock\",\"rt\":[{\"Hour\":12,\"Minute\":0,\"Second\":0},{\"Hour\":10,\"Minute\":15,\"Second\":0}],\"m\":true}");

        Assert.IsType<FixedClock>(schedule.TimeDataSource);
        Assert.Equal(TimeSpan.FromMinutes(45).Ticks, schedule.GetNextScheduleIntervalTicks());
    }

    [Fact]
    public void Passed_times_move_to_the_next_ticked_weekday()
    {
        // Monday 09:30 is exactly a reload time: it counts as passed, so Wednesday 08:00 is next.
        var schedule = Schedule(Monday0930,
            "{\"tn\":\"Clock\",\"rt\":[{\"Hour\":8,\"Minute\":0,\"Second\":0},{\"Hour\":9,\"Minute\":30,\"Second\":0}],\"m\":true,\"w\":true}");

        Assert.Equal((new DateTime(2026, 12, 16, 8, 0, 0) - Monday0930).Ticks, schedule.GetNextScheduleIntervalTicks());
    }

    [Fact]
    public void Only_ticked_weekday_passed_today_waits_a_week()
    {
        var schedule = Schedule(Monday0930, "{\"tn\":\"Clock\",\"rt\":[{\"Hour\":9,\"Minute\":0,\"Second\":0}],\"m\":true}");

        Assert.Equal((TimeSpan.FromDays(7) - TimeSpan.FromMinutes(30)).Ticks, schedule.GetNextScheduleIntervalTicks());
    }

    [Fact]
    public void Unknown_time_source_leaves_the_schedule_unresolved()
    {
        var schedule = Schedule(Monday0930, "{\"tn\":\"Other\",\"rt\":[{\"Hour\":10,\"Minute\":0,\"Second\":0}],\"m\":true}");

        Assert.Null(schedule.TimeDataSource);
        Assert.Equal(TimeSpan.TicksPerDay, schedule.GetNextScheduleIntervalTicks());
    }

    [Fact]
    public void Malformed_schedule_json_gives_no_schedule()
    {
        Assert.Null(TimerScriptScheduleSettingsModel.FromJson("{\"rt\":"));
    }
}
