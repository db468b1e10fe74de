/*
 * Base class for API controllers. It reads the current request's identity through an
 * IHttpContextAccessor and gets the pipe client services from the injected service provider,
 * resolving them again on every property access. Derived properties give the caller's name,
 * identifier claim, a Windows-admin flag and, for token-authenticated callers only, a Role built
 * from role claims. Nothing is cached, so each read reflects the current HttpContext.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Obdenix.WebServer.Services;
using Obdenix.WebServer.Services.UserManagement;
using System.Data;

namespace Obdenix.WebServer.ApiControllers
{
    [ApiController]
    public abstract class BaseApiController : ControllerBase
    {
        /// <summary>
        /// Being const, these can appear in attribute arguments of derived controllers.
        /// </summary>
        protected const string CanManageLogsRole = Role.CanManageLogsRoleName;
        protected const string CanManageUsersRole = Role.CanManageUsersRoleName;
        protected const string CanSetSystemSettingsRole = Role.CanSetSystemSettingsRoleName;
        protected const string CanUseCloudCommunicationRole = Role.CanUseCloudCommunicationRoleName;

        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Yields null when the context has no user.
        /// </summary>
        protected string LoggedInUserName => HttpContextAccessor.HttpContext.User?.Identity.Name;

        protected bool IsWindowsAdminUser
        {
            get
            {
                var value = HttpContextAccessor.HttpContext.User?.Claims
                    .FirstOrDefault(claim => claim.Type == "IsWindowsAdmin")?.Value;
                // TryParse leaves false when the claim is absent or is not "true"/"false" in any
                // casing, so a value such as "yes" gives false.
                bool.TryParse(value, out bool isWindowsAdmin);
                return isWindowsAdmin;
            }
        }
        /// <summary>
        /// Value of the NameIdentifier claim, or null when the user has no such claim.
        /// </summary>
        protected string LoggedInUserId => HttpContextAccessor.HttpContext.User?.Claims.FirstOrDefault(claim => claim.Type == System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;

        protected Role RolesFromObdenixHub
        {
            get
            {
                var identity = HttpContextAccessor.HttpContext?.User?.Identity as System.Security.Claims.ClaimsIdentity;

                // Anonymous callers and identities from any other scheme get null, so callers must
                // treat null as "no token roles" rather than "no permissions granted".
                if (identity == null || !identity.IsAuthenticated || identity.AuthenticationType != "TokenAuthentication")
                    return null;

                // Each flag below is true only if some Role claim has exactly that value. For
                // example, claims CanReadData and CanWriteData set those two flags and leave the
                // other nine false. ID and Name are not set.
                var userClaims = HttpContextAccessor.HttpContext.User?.Claims.Where(claim => claim.Type == System.Security.Claims.ClaimTypes.Role).ToList();

                return new Role
                {
                    CanManageLogs = userClaims.Any(role => role.Value == "CanManageLogs"),
                    CanManageUsers = userClaims.Any(role => role.Value == "CanManageUsers"),
                    CanManageVisualizations = userClaims.Any(role => role.Value == "CanManageVisualizations"),
                    CanReadData = userClaims.Any(role => role.Value == "CanReadData"),
                    CanWriteData = userClaims.Any(role => role.Value == "CanWriteData"),
                    CanSetProperties = userClaims.Any(role => role.Value == "CanSetProperties"),
                    CanSetResources = userClaims.Any(role => role.Value == "CanSetResources"),
                    CanSetResolution = userClaims.Any(role => role.Value == "CanSetResolution"),
                    CanTakeScreenshot = userClaims.Any(role => role.Value == "CanTakeScreenshot"),
                    CanSetSystemSettings = userClaims.Any(role => role.Value == "CanSetSystemSettings"),
                    CanUseCloudCommunication = userClaims.Any(role => role.Value == "CanUseCloudCommunication")
                };
            }
        }

        /// <summary>
        /// Resolved per access; GetService gives null when the type is not registered.
        /// </summary>
        protected PipeClientService RuntimeManagementService => _serviceProvider.GetService<Services.RuntimeManagementService>();

        protected PipeClientService ManagementService => _serviceProvider.GetService<Services.ManagementService>();

        private IHttpContextAccessor HttpContextAccessor => _serviceProvider.GetService<IHttpContextAccessor>();

        /// <summary>
        /// Only the provider is stored; all other dependencies are resolved lazily through it.
        /// </summary>
        protected BaseApiController(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }
    }
}
