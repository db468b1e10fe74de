/*
 * Marks code with the file-management rights it requires, stored in RequiredRights for whatever
 * reads the attribute.
 */
using Obdenix.HUB.Data.Common.Enums;

namespace Obdenix.HUB.Web.Common.Attributes;

public class FileManagementAccessAttribute : Attribute
{
    public FileManagementAccessEnum RequiredRights;

    public FileManagementAccessAttribute(FileManagementAccessEnum access)
    {
        RequiredRights = access;
    }
}
