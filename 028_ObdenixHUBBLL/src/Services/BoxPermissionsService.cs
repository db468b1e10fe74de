/*
 * Maps the permission flags that a user group holds for one box into a BoxPermissionResponse. It
 * fetches the user-group-to-box link matching both IDs, together with its BoxPermission
 * navigation. If there is no link, or no permission record on it, the method returns a 400 result
 * with an explanatory message. Exceptions are logged and turned into a generic error result.
 */
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BLL.DTO.Response.BoxPermission;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.Services
{
    /// <inheritdoc cref="IBoxPermissionsService"/>
    public class BoxPermissionsService : IBoxPermissionsService
    {
        private readonly IAuthSessionService _authSessionService;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IObdenixHUBDatabase _obdenixDatabase;

        public BoxPermissionsService(
            IObdenixHUBDatabase obdenixDatabase,
            IAuthSessionService authSessionService,
            IHttpContextAccessor httpContextAccessor)
        {
            _authSessionService = authSessionService;
            _httpContextAccessor = httpContextAccessor;
            _obdenixDatabase = obdenixDatabase;
        }

        /// <inheritdoc />
        public async Task<ResponseResult<BoxPermissionResponse>> GetPermissionsAsync(int userGroupId, int boxId)
        {
            try
            {
                // The box is matched through the Box navigation's BoxId. The second lambda points
                // at BoxPermission, which the null check and the mapping below read.
                var userGroupBox = await _obdenixDatabase.UserGroupBoxRepository
                    .FirstOrDefaultAsync(b => b.UserGroupId == userGroupId && b.Box.BoxId == boxId, p => p.BoxPermission);

                if (userGroupBox == null)
                {
                    // The two nulls fill the positional parameters between the message and the 400
                    // status code.
                    return new ResponseResult<BoxPermissionResponse>(
                        "The box does not exist in the user group for which the box access token was generated!",
                        null,
                        null,
                        400);
                }

                // A link can exist without a permission record; that case is reported separately
                // with the same 400 status.
                if (userGroupBox.BoxPermission == null)
                {
                    return new ResponseResult<BoxPermissionResponse>(
                        "This box does not have permissions in the user group for which the box access token was generated!",
                        null,
                        null,
                        400);
                }

                // The ten flags are passed by position, so their order must match the
                // BoxPermissionResponse constructor's parameter order.
                return new ResponseResult<BoxPermissionResponse>(data: new BoxPermissionResponse(

                    userGroupBox.BoxPermission.ManageUsers,
                    userGroupBox.BoxPermission.ManageLogs,
                    userGroupBox.BoxPermission.ManageApplications,

                    userGroupBox.BoxPermission.ReadData,
                    userGroupBox.BoxPermission.WriteData,
                    userGroupBox.BoxPermission.SetProperties,
                    userGroupBox.BoxPermission.SetResources,
                    userGroupBox.BoxPermission.TakeScreenshot,

                    userGroupBox.BoxPermission.SystemSettings,
                    userGroupBox.BoxPermission.AllowCloudCommunication
                    ));
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                // No status code is passed here, unlike the two 400 results above.
                return new ResponseResult<BoxPermissionResponse>("Error while retrieving access right names by user id.");
            }
        }
    }
}
