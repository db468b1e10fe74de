/*
 * Lists the users and roles of a box. The two-argument constructor maps each BoxUser to a
 * BoxUserResponse and each BoxRole to a BoxRoleResponse, field by field and in the given order.
 * The empty constructor leaves both lists null, and NotAuthorized stays false until it is set.
 * BoxRoleResponse also offers GetPBAdminRole, a preset role with most permission flags turned on.
 */
using Obdenix.HUB.BoxConnection.Shared.Models;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.HUB.BLL.DTO.Response;

public class BoxManageUsersResponse
{
    public BoxManageUsersResponse()
    {
    }

    /// <summary>
    /// Both lists must be non-null, because Select throws on a null source.
    /// </summary>
    public BoxManageUsersResponse(List<BoxUser> users, List<BoxRole> roles)
    {
        Users = users.Select(p => new BoxUserResponse(p)).ToList();
        Roles = roles.Select(p => new BoxRoleResponse(p)).ToList();
    }


    public List<BoxUserResponse> Users { get; set; }
    public List<BoxRoleResponse> Roles { get; set; }
    public bool NotAuthorized { get; set; }
}

public class BoxUserResponse
{
    public BoxUserResponse(BoxUser user)
    {
        ID           = user.ID;
        Username     = user.Username;
        // The hash is copied exactly as the box user model holds it; no hashing happens here.
        PasswordHash = user.PasswordHash;
        RoleID       = user.RoleID;
        RoleName     = user.RoleName;
    }

    public string ID           { get; set; }
    public string Username     { get; set; }
    public string PasswordHash { get; set; }
    public string RoleID       { get; set; }
    public string RoleName     { get; set; }
}

public class BoxRoleResponse
{
    /// <summary>
    /// Empty so that GetPBAdminRole can build a role with an object initializer. Any flag the
    /// initializer does not set keeps its default of false.
    /// </summary>
    public BoxRoleResponse()
    {
        
    }
    
    /// <summary>
    /// Copies the id, the name and all twelve permission flags one to one from the BoxRole.
    /// </summary>
    public BoxRoleResponse(BoxRole p)
    {
        ID = p.ID;
        Name = p.Name;
        CanManageLogs = p.CanManageLogs;
        CanManageUsers = p.CanManageUsers;
        CanManageVisualizations = p.CanManageVisualizations;
        CanPairWithPBIO = p.CanPairWithPBIO;
        CanReadData = p.CanReadData;
        CanWriteData = p.CanWriteData;
        CanSetProperties = p.CanSetProperties;
        CanSetResources = p.CanSetResources;
        CanSetResolution = p.CanSetResolution;
        CanTakeScreenshot = p.CanTakeScreenshot;
        CanSetSystemSettings = p.CanSetSystemSettings;
        CanUseCloudCommunication = p.CanUseCloudCommunication;
    }


    public string ID                       { get; set; }
    public string Name                     { get; set; }
    public bool   CanManageLogs            { get; set; }
    public bool   CanManageUsers           { get; set; }
    public bool   CanManageVisualizations  { get; set; }
    public bool   CanPairWithPBIO          { get; set; }
    public bool   CanReadData              { get; set; }
    public bool   CanWriteData             { get; set; }
    public bool CanSetProperties { get; set; }
    public bool CanSetResources { get; set; }
    public bool CanSetResolution { get; set; }
    public bool CanTakeScreenshot { get; set; }
    public bool CanSetSystemSettings { get; set; }
    public bool CanUseCloudCommunication { get; set; }

    /// <summary>
    /// Builds a new role on each call, with ID and Name left null. Ten of the twelve flags are
    /// true. CanPairWithPBIO and CanUseCloudCommunication stay false because the initializer does
    /// not set them.
    /// </summary>
    public static BoxRoleResponse GetPBAdminRole()
    {
        return new BoxRoleResponse
        {
            CanManageLogs           = true,
            CanManageUsers          = true,
            CanManageVisualizations = true,
            CanReadData             = true,
            CanWriteData            = true,
            CanSetProperties        = true,
            CanSetResolution        = true,
            CanSetResources         = true,
            CanSetSystemSettings    = true,
            CanTakeScreenshot       = true
        };
    }
}
