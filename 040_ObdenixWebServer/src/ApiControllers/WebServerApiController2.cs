/*
 * Serves the version 2.0 user endpoints under the api/v{version} route, next to the 1.0 routes in
 * WebServerApiController. Listing users hides password hashes and reports HasPassword instead.
 * Updates go through the service's password-validation path before changes are pushed. Password
 * change takes both the current hash and a new plain password.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Obdenix.WebServer.Authentication;
using Obdenix.WebServer.Core;
using Obdenix.WebServer.Core.Attributes;
using Obdenix.WebServer.Core.Filters;
using Obdenix.WebServer.Core.ModelBinders;
using Obdenix.WebServer.Services.UserManagement;
using Swashbuckle.AspNetCore.Annotations;
using Swashbuckle.AspNetCore.Filters;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Asp.Versioning;

namespace Obdenix.WebServer.ApiControllers
{
    [ApiController]
    [ApiVersion("2.0")]
    [Microsoft.AspNetCore.Mvc.Route("api/v{version:apiVersion}")]
    [UseJsonResultForErrors]
    [ProcessActionResult]
    [Authorize(AuthenticationSchemes =
        TokenAuthenticationDefaults.AuthenticationScheme + "," +
        BasicAuthenticationDefaults.AuthenticationScheme + "," +
        DeviceUserTokenAuthenticationDefaults.AuthenticationScheme)]
    public class WebServerApiController2 : BaseApiController
    {
        public WebServerApiController2(IServiceProvider serviceProvider) : base(serviceProvider) { }

        #region Users
        [HttpGet("users")]
        [MapToApiVersion("2.0")]
        [Authorize(Roles = CanManageUsersRole)]
        public async Task<object> ApiGetUsersV2Async()
        {
            // The service result is serialized and deserialized into new User objects, so clearing
            // PasswordHash below changes only these copies and never the objects the service
            // returned.
            var allUsers = await UserManagementService.UsersGetAllAsync().ConfigureAwait(false);

            var usersJson = JsonConvert.SerializeObject(allUsers);
            var users = JsonConvert.DeserializeObject<List<User>>(usersJson);
            foreach (var user in users)
            {
                // HasPassword is only ever set to true here; for users without a hash it keeps its
                // deserialized value. The hash is then cleared for every user.
                if (user.PasswordHash.IsNotNullOrWhiteSpace()) user.HasPassword = true;
                user.PasswordHash = null;
            }

            return JsonConvert.SerializeObject(new { data = users});
        }

        [HttpPost("users")]
        [Authorize(Roles = CanManageUsersRole)]
        [MapToApiVersion("2.0")]
        [ProducesResponseType(200)]
        [SwaggerRequestExample(typeof(List<User>), typeof(PostWebServerApiUsers))]
        public async Task<object> ApiUsersV2Async([ReadBodyContent] [SwaggerRequestBody("Updates the list of users in the system. Allows to add, update, or delete users. The body must be a JSON array of user objects (see remarks).")] string content)
        {
            var users = JsonConvert.DeserializeObject<List<User>>(content);
            // Unlike version 1.0, updates pass through password validation, and the push runs only
            // after the update has completed.
            await UserManagementService.UsersUpdateWithPasswordValidationAsync(users).ConfigureAwait(false);
            await UserManagementService.UserPushChangesAsync().ConfigureAwait(false);
            return Ok();
        }

        [HttpPost("users/changepassword")]
        [AllowEmptyPassword]
        [MapToApiVersion("2.0")]
        public async Task<object> ApiChangePasswordV2Async([FromForm] string passwordHash, [FromForm] string newPassword)
        {
            // Both the submitted hash and the new password reach the service, where version 1.0
            // passes null for the latter.
            await UserManagementService.UserChangePasswordAsync(LoggedInUserName, passwordHash, newPassword).ConfigureAwait(false);
            return Ok();
        }
        #endregion Users
    }
}
