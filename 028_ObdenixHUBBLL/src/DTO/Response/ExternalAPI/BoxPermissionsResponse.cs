/*
 * Carries ten boolean flags for one box's permissions, covering users, logs, applications, data
 * access, properties, resources, screenshots, settings and cloud communication.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.ExternalAPI
{
    public record BoxPermissionsResponse(bool ManageUsers,
        bool ManageLogs,
        bool ManageApplications,
        bool ReadData,
        bool WriteData,
        bool SetProperties,
        bool SetResources,
        bool TakeScreenshot,
        bool SystemSettings,
        bool AllowCloudCommunication);

}
