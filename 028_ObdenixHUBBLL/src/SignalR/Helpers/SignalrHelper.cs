/*
 * Maps an entity kind and a key to a SignalR group name of the form prefix-key, so the same pair
 * always yields the same name.
 */
using Obdenix.HUB.BLL.SignalR.Core;

namespace Obdenix.HUB.BLL.SignalR.Helpers;

public static class SignalrHelper
{
    #region Methods

    /// <summary>
    /// The key is formatted by string interpolation, so Box with key 42 gives "boxGroup-42" and a
    /// null key gives "boxGroup-". An enum value without a case throws InvalidOperationException.
    /// </summary>
    public static string GetGroupNameForEnum(SignalrEntityEnum signalrEntityEnum, object entityKeyword) =>
        signalrEntityEnum switch
        {
            SignalrEntityEnum.List => $"listGroup-{entityKeyword}",
            SignalrEntityEnum.Alert => $"alertGroup-{entityKeyword}",
            SignalrEntityEnum.Variable => $"variableGroup-{entityKeyword}",
            SignalrEntityEnum.BoxesOverview => $"boxesOverviewGroup-{entityKeyword}",
            SignalrEntityEnum.Box => $"boxGroup-{entityKeyword}",
            SignalrEntityEnum.BoxPrivileged => $"boxPrivilegedGroup-{entityKeyword}",
            SignalrEntityEnum.BoxSystemInformation => $"boxSystemInformationGroup-{entityKeyword}",
            SignalrEntityEnum.FlowProjects => $"flowProjectsGroup-{entityKeyword}",
            SignalrEntityEnum.WebRuntimes => $"webRuntimesGroup-{entityKeyword}",
            _ => throw new InvalidOperationException()
        };

    #endregion
}
