/*
 * Turns a TestSyncSchedule row into an ID, a day string and a formatted time string.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.UserGroups;

public class TestSyncScheduleResponse
{
    public int TestSyncScheduleId { get; set; }

    public string DayOfWeek { get; set; }

    public string TimeOfDay { get; set; }

    public TestSyncScheduleResponse(TestSyncSchedule dbModel)
    {
        TestSyncScheduleId = dbModel.TestSyncScheduleID;
        DayOfWeek = dbModel.DayOfWeek;
        // The backslash makes the colon a literal character between the hh and mm fields.
        TimeOfDay = dbModel.TimeOfDay.ToString("hh\\:mm");
    }
}
