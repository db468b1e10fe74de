using Obdenix.Designer.DataModels;
using Xunit;

namespace Obdenix.Designer.Tests;

/// <summary>
/// A flow's schedule trigger keeps its schedule as text ("element|days|hhmm,..."); the editor reads
/// it back from that text.
/// </summary>
public class ScheduleTriggerTests
{
    [Fact]
    public void A_schedule_saved_before_its_time_element_is_chosen_reads_back_its_days_and_times()
    {
        var schedule = new Schedule { Days = ScheduleDays.Monday | ScheduleDays.Wednesday };
        schedule.AddTime(8, 0);

        var read = Schedule.FromDefintion(schedule.ToString());

        Assert.Equal(schedule.Days, read.Days);
        Assert.Equal(schedule.Times, read.Times);
    }
}
