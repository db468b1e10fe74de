/*
 * Box overview change kinds, values 0 to 6; here PullBoxes is 2, not 6.
 */
namespace Obdenix.HUB.Common.SignalR;

public enum BoxOverviewActionEnum
{
    Add = 0,
    Delete = 1,
    PullBoxes = 2,
    BoxGroupChange = 3,
    BoxGroupNameChange = 4,
    AvailableBoxVersionUpdate = 5,
    AvailableBoxBranchUpdate = 6
}
