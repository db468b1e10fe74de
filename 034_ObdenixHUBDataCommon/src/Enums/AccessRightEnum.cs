namespace Obdenix.HUB.Data.Common.Enums
{
    /// <summary>
    /// Values from ManageHubFlows on are pinned at 11 and up, so new members must not shift them.
    /// </summary>
    public enum AccessRightEnum
    {
        SuperAdmin,
        Admin,
        Application,
        SystemInformation,
        Connections,
        Lists,
        Variables,
        Users,
        Alerts,
        Settings,
        ManageHubFlows = 11,
        Files,
        MqttDataExchange,
        ManageObdenixLinks
    }
}
