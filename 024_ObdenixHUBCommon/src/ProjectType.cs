namespace Obdenix.HUB.Common;

/// <summary>
/// Tells which of the two hosts is running shared code.
/// </summary>
public enum ProjectType
{
    Hub,
    HubApi
}
