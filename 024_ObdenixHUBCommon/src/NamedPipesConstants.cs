/*
 * Pairs a pipe name with a display name for each of two pipe servers, the on-premises hub and the
 * online hub.
 */
namespace Obdenix.HUB.Common;

public static class NamedPipesConstants
{
    public const string OnPremHubServerPipeName = "OnPremHubServerPipeName_hubpipe";
    public const string OnPremHubServerPipeFriendlyName = "OnPrem Hub Pipe Server";

    public const string OnlineHubServerPipeName = "OnlineHubServerPipeName_onlinehubpipe";
    public const string OnlineHubServerPipeFriendlyName = "Online Hub Pipe Server";
}
