/*
 * Pairs a box permission ID with a list of named permissions, each flagged as selected or not.
 */
using System.Collections.Generic;

namespace Obdenix.HUB.BLL.DTO.Request.UserManagement;

public class BoxPermissionRequest
{
    public int BoxPermissionId { get; set; }

    public List<PermissionModel> Permissions { get; set; }
}

public class PermissionModel
{
    public string Name { get; set; }

    public bool IsSelected { get; set; }
}
