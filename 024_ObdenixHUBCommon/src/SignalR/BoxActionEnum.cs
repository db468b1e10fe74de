/*
 * Box change kinds passed as the action of box update notifications, with explicit values 0 to 10;
 * PullBoxes is 6.
 */
namespace Obdenix.HUB.Common.SignalR;

public enum BoxActionEnum
{
    StateUpdate = 0,
    IpAddressUpdate = 1,
    NameUpdate = 2,
    RuntimeVersionUpdate = 3,
    HubAuthTrustedUpdate = 4,
    BoxUpdatingInProcessUpdate = 5,
    PullBoxes = 6,
    ScreenshotUpdate = 7,
    StateMessageUpdate = 8,
    Write = 9,
    Archive = 10
}
