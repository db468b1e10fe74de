/*
 * Carries a day of week and a time of day, both kept as plain strings.
 */
namespace Obdenix.HUB.BLL.DTO.Request.UserManagement;

public class SaveTestSyncScheduleRequest
{
    public string DayOfWeek { get; set; }

    public string TimeOfDay { get; set; }
}
