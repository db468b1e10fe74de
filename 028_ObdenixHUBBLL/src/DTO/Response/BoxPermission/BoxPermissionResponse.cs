namespace Obdenix.HUB.BLL.DTO.Response.BoxPermission;

/// <summary>
/// Represents the response of process related to the permission of a ObdeNix box.
/// </summary>
public record BoxPermissionResponse(
    bool ManageUsers,
    bool ManageLogs,
    bool ManageApplications,
    bool ReadData,
    bool WriteData,
    bool SetProperties,
    bool SetResources,
    bool TakeScreenshot,
    bool SystemSettings,
    bool AllowCloudCommunication);
