/*
 * Supplies a typed Swashbuckle example of a role list built from the Role type itself. One role
 * has every permission set, and the other has only CanManageVisualizations.
 */
using System.Collections.Generic;
using Obdenix.WebServer.Services.UserManagement;
using Swashbuckle.AspNetCore.Filters;

namespace Obdenix.WebServer.ApiControllers
{
    public class PostWebServerApiRole : IExamplesProvider<List<Role>>
    {
        public List<Role> GetExamples()
        {
            // Building real Role instances rather than anonymous objects means a renamed or
            // removed Role property breaks the build here, so the example cannot silently drift
            // from the model.
            return new List<Role>
            {
                new Role
                {
                    // ID and Name are strings. The eleven boolean flags in each role are the same
                    // ones RolesFromObdenixHub fills from role claims, so the two stay aligned.
                    ID = "00000000-0000-0000-0000-000000000000",
                    Name = "Administrator",
                    CanManageLogs = true,
                    CanManageUsers = true,
                    CanManageVisualizations = true,
                    CanReadData = true,
                    CanWriteData = true,
                    CanSetProperties = true,
                    CanSetResources = true,
                    CanSetResolution = true,
                    CanTakeScreenshot = true,
                    CanSetSystemSettings = true,
                    CanUseCloudCommunication = true
                },
                new Role
                {
                    ID = "c9b24dbd-de6c-4f24-a025-01649a935d93",
                    Name = "User",
                    CanManageLogs = false,
                    CanManageUsers = false,
                    CanManageVisualizations = true,
                    CanReadData = false,
                    CanWriteData = false,
                    CanSetProperties = false,
                    CanSetResources = false,
                    CanSetResolution = false,
                    CanTakeScreenshot = false,
                    CanSetSystemSettings = false,
                    CanUseCloudCommunication = false
                }
            };
        }
    }
}
