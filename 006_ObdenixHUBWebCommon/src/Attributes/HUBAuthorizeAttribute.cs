/*
 * Carries the access rights an action or controller demands, plus whether controller-level rights
 * should be ignored; it holds data only and checks nothing itself.
 */
using Obdenix.HUB.Data.Common.Enums;

namespace Obdenix.HUB.Web.Common.Attributes;

[AttributeUsage(AttributeTargets.All)]
public class HUBAuthorizeAttribute : Attribute
{
    public AccessRightEnum[] AccessRights { get; }
    public bool IgnoreControllerAccessRights { get; }

    public HUBAuthorizeAttribute(AccessRightEnum[] accessRights,
        bool ignoreControllerAccessRights = false)
    {
        AccessRights = accessRights;
        IgnoreControllerAccessRights = ignoreControllerAccessRights;
    }

    public HUBAuthorizeAttribute(bool applyAllAccessRights)
    {
        if (applyAllAccessRights)
        {
            // True selects every defined AccessRightEnum value and false an empty array;
            // IgnoreControllerAccessRights stays false on this path.
            AccessRights = Enum.GetValues(typeof(AccessRightEnum)) as AccessRightEnum[];
        }
        else
        {
            AccessRights = Array.Empty<AccessRightEnum>();
        }
    }
}
