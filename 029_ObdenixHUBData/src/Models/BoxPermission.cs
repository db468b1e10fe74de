/*
 * Lists the permission flags granted for one UserGroupBox row, one bool per capability, from user
 * and log management through screenshots and system settings to cloud communication.
 */
#pragma warning disable CS8632
using System.ComponentModel.DataAnnotations.Schema;

namespace Obdenix.HUB.Data.Models;

public class BoxPermission
{
    public int BoxPermissionId { get; set; }

    /// <summary>
    /// UserGroupBoxId is the foreign key matching the UserGroupBox navigation below, which is not
    /// virtual.
    /// </summary>
    public int UserGroupBoxId { get; set; }

    public bool ManageUsers { get; set; }

    public bool ManageLogs { get; set; }

    public bool ManageApplications { get; set; }

    public bool ReadData { get; set; }

    public bool WriteData { get; set; }

    public bool SetProperties { get; set; }

    public bool SetResources { get; set; }

    public bool TakeScreenshot { get; set; }

    public bool SystemSettings { get; set; }

    public bool AllowCloudCommunication { get; set; }

    public UserGroupBox UserGroupBox { get; set; }
}
