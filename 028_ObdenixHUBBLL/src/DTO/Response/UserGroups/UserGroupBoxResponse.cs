/*
 * Builds the per-box row of a user group from a UserGroupBox entity. It reads the Box, BoxGroup
 * and optional BoxPermission navigations and turns the permission flags into a list of name and
 * selected pairs. The constructor reads dbModel.Box and dbModel.BoxGroup without null checks, so
 * both must be loaded before it is called.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.UserGroups;

public class UserGroupBoxResponse
{
    public int UserGroupBoxID { get; set; }

    public int BoxID { get; set; }

    public string Name { get; set; }

    public string UserName { get; set; }

    public string IPAddress { get; set; }

    public string ErrorMessage { get; set; }

    public bool IsHubAuthTrusted { get; set; }

    public string BoxGroupName { get; set; }
    public int BoxGroupId { get; set; }

    public int BoxPermissionId { get; set; }

    /// <summary>
    /// Null unless the box is trusted and has a permission row; clients must handle a missing list.
    /// </summary>
    public List<BoxPermissionItem> Permissions { get; set; }

    /// <summary>
    /// Leaves every ID at 0 and every reference, including Permissions, at null, for callers that
    /// fill the object themselves.
    /// </summary>
    public UserGroupBoxResponse() { }

    public UserGroupBoxResponse(UserGroupBox dbModel)
    {
        BoxID = dbModel.BoxId;
        Name = dbModel.Box.Name;
        UserName = dbModel.Username;
        IPAddress = dbModel.Box.IPAddress;
        UserGroupBoxID = dbModel.UserGroupBoxId;
        IsHubAuthTrusted = dbModel.Box.IsHubAuthTrusted;
        BoxGroupName = dbModel.BoxGroup.Name;
        BoxGroupId = dbModel.BoxGroup.BoxGroupId;

        // Both conditions must hold. An untrusted box, or a trusted box without a BoxPermission
        // row, keeps BoxPermissionId at 0 and Permissions at null.
        if (IsHubAuthTrusted && dbModel.BoxPermission != null)
        {
            BoxPermissionId = dbModel.BoxPermission.BoxPermissionId;
            // Names come from nameof on BoxPermission, so renaming a property changes the
            // key the front end sees.
            Permissions = new List<BoxPermissionItem>
            {
                new BoxPermissionItem() { Name = nameof(Obdenix.HUB.Data.Models.BoxPermission.ManageUsers), IsSelected = dbModel.BoxPermission.ManageUsers },
                new BoxPermissionItem() { Name = nameof(Obdenix.HUB.Data.Models.BoxPermission.ManageLogs), IsSelected = dbModel.BoxPermission.ManageLogs },
                new BoxPermissionItem() { Name = nameof(Obdenix.HUB.Data.Models.BoxPermission.ManageApplications), IsSelected = dbModel.BoxPermission.ManageApplications },
                new BoxPermissionItem() { Name = nameof(Obdenix.HUB.Data.Models.BoxPermission.ReadData), IsSelected = dbModel.BoxPermission.ReadData },
                new BoxPermissionItem() { Name = nameof(Obdenix.HUB.Data.Models.BoxPermission.WriteData), IsSelected = dbModel.BoxPermission.WriteData },
                new BoxPermissionItem() { Name = nameof(Obdenix.HUB.Data.Models.BoxPermission.SetProperties), IsSelected = dbModel.BoxPermission.SetProperties },
                new BoxPermissionItem() { Name = nameof(Obdenix.HUB.Data.Models.BoxPermission.SetResources), IsSelected = dbModel.BoxPermission.SetResources },
                new BoxPermissionItem() { Name = nameof(Obdenix.HUB.Data.Models.BoxPermission.TakeScreenshot), IsSelected = dbModel.BoxPermission.TakeScreenshot },
                new BoxPermissionItem() { Name = nameof(Obdenix.HUB.Data.Models.BoxPermission.SystemSettings), IsSelected = dbModel.BoxPermission.SystemSettings },
                new BoxPermissionItem() { Name = nameof(Obdenix.HUB.Data.Models.BoxPermission.AllowCloudCommunication), IsSelected = dbModel.BoxPermission.AllowCloudCommunication }
            };
        }
    }
}

/// <summary>
/// One entry per BoxPermission flag. The constructor adds ten of them in a fixed order, each
/// pairing a property name with that flag's current value.
/// </summary>
public class BoxPermissionItem
{
    public string Name { get; set; }

    public bool IsSelected { get; set; }
}
