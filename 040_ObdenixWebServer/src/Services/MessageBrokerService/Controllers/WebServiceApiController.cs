using Microsoft.AspNetCore.Authorization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.AzureServiceBus.Models;
using Obdenix.Common.Logging;
using Obdenix.WebServer.Authentication;
using Obdenix.WebServer.Core;
using Obdenix.WebServer.Helpers;
using LogLevel = Obdenix.Common.Logging.LogLevel;
using Obdenix.WebServer.Services.UserManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.WebServer.Services.MessageBrokerService.Attributes;
using Obdenix.WebServer.Services.ObdenixHubAuthentication;

namespace Obdenix.WebServer.Services.MessageBrokerService.Controllers
{
    /// <summary>
    /// Controller used by Obdenix CloudHub WebInterface.
    /// </summary>
    [Authorize]
    [ActionController]
    internal class WebServiceApiController : BaseController
    {

        /// <summary>
        /// Creates a new instance of <see cref="WebServiceApiController"/>.
        /// </summary>
        /// <param name="serviceProvider">The service provider used in the base controller.</param>
        public WebServiceApiController(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        #region Web server methods

        /// <param name="parameters">Parameter required by method.</param>
        /// <returns>A <see cref="MessageBrokerResponse"/> containing all data required by the method</returns>
        [ControllerMethod("ApiAddDefaultUsers")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<MessageBrokerResponse> ApiAddDefaultAdminUser(Dictionary<string, object> parameters)
        {
            // A missing "passwordHash" passes null. A non-string value makes the cast throw
            // InvalidCastException.
            await UserManagementService
                .AddDefaultUserAndRoleAsync((string)parameters.GetValueOrDefault("passwordHash")).ConfigureAwait(false);

            return ResultSuccess();
        }

        /// <returns>A <see cref="MessageBrokerResponse"/> containing all data required by the method</returns>
        [ControllerMethod("ApiGetUsers")]
        [Authorize(Roles = "CanManageUsers")]
        public async Task<MessageBrokerResponse> ApiGetUsersAsync()
        {
            // This returns users as the service gives them; the V2.0 action clears PasswordHash
            // before sending.
            IList<User> users = await UserManagementService.UsersGetAllAsync().ConfigureAwait(false);

            var result = JsonConvert.SerializeObject(new
            {
                Users = users
            });

            return ResultSuccess(result);
        }

        /// <param name="parameters">Parameter required by method.</param>
        /// <returns>A <see cref="MessageBrokerResponse"/> containing all data required by the method</returns>
        [ControllerMethod("ApiUpdateUsers")]
        [Authorize(Roles = "CanManageUsers")]
        public async Task<MessageBrokerResponse> ApiUsersAsync(Dictionary<string, object> parameters)
        {
            // get json parameters
            var json = (string) parameters.GetValueOrDefault("content");
            // A missing "content" key yields null, and Json.NET throws ArgumentNullException for a
            // null string.
            List<User> users = JsonConvert.DeserializeObject<List<User>>(json);
            await UserManagementService.UsersUpdateAsync(users).ConfigureAwait(false);
            // Changes are pushed only after the update completed; an exception from the update
            // skips the push.
            await UserManagementService.UserPushChangesAsync().ConfigureAwait(false);
            return ResultSuccess();
        }

        /// <returns>A <see cref="MessageBrokerResponse"/> containing all data required by the method</returns>
        [ControllerMethod("ApiGetUsers", "V2.0")]
        [Authorize(Roles = "CanManageUsers")]
        public async Task<MessageBrokerResponse> ApiGetUsersV2Async()
        {
            var users = await UserManagementService.UsersGetAllAsync().ConfigureAwait(false);
            // The JSON round trip produces copies, so clearing PasswordHash below leaves the
            // objects returned by the service untouched.
            var json = JsonConvert.SerializeObject(users);
            var deserializedUsers = JsonConvert.DeserializeObject<List<User>>(json);
            foreach (var user in deserializedUsers)
            {
                // HasPassword is only ever set to true here. Users without a hash keep whatever
                // value was deserialized.
                if (user.PasswordHash.IsNotNullOrWhiteSpace())
                    user.HasPassword = true;
                user.PasswordHash = null;
            }
            var result = JsonConvert.SerializeObject(new
            {
                Users = deserializedUsers
            });
            return ResultSuccess(result);
        }

        /// <param name="parameters">Parameter required by method.</param>
        /// <returns>A <see cref="MessageBrokerResponse"/> containing all data required by the method</returns>
        [ControllerMethod("ApiUpdateUsers", "V2.0")]
        [Authorize(Roles = "CanManageUsers")]
        public async Task<MessageBrokerResponse> ApiUsersV2Async(Dictionary<string, object> parameters)
        {
            var json = (string) parameters.GetValueOrDefault("content");
            List<User> users = JsonConvert.DeserializeObject<List<User>>(json);
            // Unlike the unversioned action, this one goes through the password-validating update.
            await UserManagementService.UsersUpdateWithPasswordValidationAsync(users).ConfigureAwait(false);
            await UserManagementService.UserPushChangesAsync().ConfigureAwait(false);
            return ResultSuccess();
        }

        /// <param name="parameters">Parameter required by method.</param>
        /// <param name="loggedInUser">The currently logged in <see cref="User"/>.</param>
        /// <returns>A <see cref="MessageBrokerResponse"/> containing all data required by the method</returns>
        [ControllerMethod("ApiChangePassword")]
        public async Task<MessageBrokerResponse> ApiChangePasswordAsync(Dictionary<string, object> parameters, User loggedInUser)
        {
            // The account is always the caller's own username, never one taken from the
            // parameters.
            await UserManagementService.UserChangePasswordAsync(
                loggedInUser.Username,
                (string) parameters.GetValueOrDefault("passwordHash"),
                (string) parameters.GetValueOrDefault("newPassword")).ConfigureAwait(false);
            return ResultSuccess();
        }

        /// <summary>
        /// Returns the role of the currently logged in user.
        /// </summary>
        /// <param name="loggedInUser">The currently logged in <see cref="User"/>.</param>
        /// <param name="loggedInUserRole">The role of the currently logged in <see cref="User"/>. passed in by request promiss evaluation.</param>
        /// <returns>A <see cref="MessageBrokerResponse"/> containing all data required by the method</returns>
        [ControllerMethod("ApiGetUserRole")]
        public async Task<MessageBrokerResponse> ApiGetUserRoleAsync(User loggedInUser, Role loggedInUserRole)
        {
            // The role supplied by the request's permission evaluation is preferred; the lookup
            // runs only when none was passed.
            var role = loggedInUserRole ?? await UserManagementService.RoleGetByUsernameAsync(loggedInUser.IsWindowsAdmin, loggedInUser.Username).ConfigureAwait(false);
            var result = JsonConvert.SerializeObject(new
            {
                Role = role
            });

            return ResultSuccess(result);
        }

        /// <returns>A <see cref="MessageBrokerResponse"/> containing all data required by the method</returns>
        [ControllerMethod("ApiGetRoles")]
        [Authorize(Roles = "CanManageUsers")]
        public async Task<MessageBrokerResponse> ApiGetRolesAsync()
        {
            IList<Role> roles = await UserManagementService.RoleGetAllAsync().ConfigureAwait(false);

            var result = JsonConvert.SerializeObject(new
            {
                Roles = roles
            });

            return ResultSuccess(result);
        }

        /// <param name="parameters">Parameter required by method.</param>
        /// <returns>A <see cref="MessageBrokerResponse"/> containing all data required by the method</returns>
        [ControllerMethod("ApiUpdateRoles")]
        [Authorize(Roles = "CanManageUsers")]
        public async Task<MessageBrokerResponse> ApiRolesAsync(Dictionary<string, object> parameters)
        {
            // get json parameters
            var json = (string)parameters.GetValueOrDefault("content");
            List<Role> roles = JsonConvert.DeserializeObject<List<Role>>(json);
            await UserManagementService.RolesUpdateAsync(roles).ConfigureAwait(false);
            await UserManagementService.RolePushChangesAsync().ConfigureAwait(false);
            return ResultSuccess();
        }

        /// <summary>
        /// Get all users and their roles.
        /// </summary>
        /// <param name="loggedInUser">Current logged in <see cref="User"/>.</param>
        [ControllerMethod("ApiGetUsersWithRole")]
        public async Task<MessageBrokerResponse> ApiGetUsersWithRoleAsync(User loggedInUser)
        {

            // A null user is tolerated and is queried as a non-admin with a null username.
            var users = await UserManagementService
                .GetUsersWithRoleAsync(loggedInUser?.IsWindowsAdmin ?? false, loggedInUser?.Username).ConfigureAwait(false);

            return ResultSuccess(JsonConvert.SerializeObject(new
            {
                Users = users
            }));
        }

        /// <param name="parameters">Parameter required by method.</param>
        /// <returns>Returns a <see cref="ValueTuple{T1,T2}"/> of <see cref="MessageBrokerResponse"/> and a <see cref="Func{TResult}"/>.<see cref="Task"/>.
        /// This allows the close request to be awaited before executing it. 
        /// Awaiting without the return is useful if the program is closed by the request.
        /// </returns>
        [ControllerMethod("WebApiSetCloudHubUrl")]
        public async Task<(MessageBrokerResponse brokerResponse, Func<Task> executeAsync)> SetCloudHubUrl(Dictionary<string, object> parameters, CancellationToken cancellationToken)
        {
            // The "as string" cast turns a non-string value into null, which is rejected below
            // with 400 like an empty one.
            var cloudHubUrl = parameters.GetValueOrDefault("cloudHubUrl", string.Empty) as string;

            if (String.IsNullOrEmpty(cloudHubUrl))
            {
                return (new MessageBrokerResponse
                {
                    StatusCode = 400, ErrorMessage = "cloud hub url must not be empty", IsSuccessful = false
                }, null);
            }

            // The URL is stored right away, but the broker restart is only returned. This lets the
            // caller send the response before running it.
            EnvironmentService.SetCloudHubUrlInfo(cloudHubUrl);

            // Stop must complete before start; nothing here invokes the delegate.
            Func<Task> execute = async () =>
            {
                await MessageBrokerService.StopServerAsync();
                await MessageBrokerService.StartServerAsync();
            };

            return (ResultSuccess(), execute);
        }

        /// <param name="parameters">Parameter required by method.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A <see cref="MessageBrokerResponse"/> containing all data required by the method</returns>
        [ControllerMethod("WebApiGetLogs")]
        public async Task<MessageBrokerResponse> GetLogs(Dictionary<string, object> parameters, CancellationToken cancellationToken)
        {
            
            // Convert.ToInt32 also accepts the long values Json.NET produces for numbers. A
            // missing logSource becomes -1 and yields 400.
            int logSource = Convert.ToInt32(parameters.GetValueOrDefault("logSource", -1));
            int logPeriod = Convert.ToInt32(parameters.GetValueOrDefault("logPeriod", (int)LogPeriod.Day));

            if (logSource < 0)
            {
                return new MessageBrokerResponse
                {
                    StatusCode = 400,ErrorMessage = "Parameter logSource is missing.", IsSuccessful = false
                };  
            }

            MessageBrokerResponse msgResponse;
            switch (logSource)
            {
                case (int) LogSource.Runtime:
                    var runtimeResponse = await RuntimeManagementService.RequestAsync("ApiGetLogList", logPeriod, cancellationToken).ConfigureAwait(false);
                    msgResponse = Result(runtimeResponse);
                    break;
                case (int) LogSource.Web:
                    var webLogs = await Log.GetLogEntriesAsync((LogPeriod)logPeriod).ConfigureAwait(false);
                    msgResponse = ResultSuccess(webLogs);
                    break;
                case (int) LogSource.MessageBroker:
                    var logResponse = await ManagementService.RequestAsync("GetLogFiles", logPeriod, cancellationToken).ConfigureAwait(false);
                    msgResponse = Result(logResponse);
                    break;
                default:
                    // A non-negative source that matches no case throws instead of returning 400.
                    throw new System.Runtime.CompilerServices.SwitchExpressionException(logSource);
            }

            return msgResponse;
        }

        /// <param name="parameters">Parameter required by method.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A <see cref="MessageBrokerResponse"/> containing all data required by the method</returns>
        [ControllerMethod("WebApiGetAllLogs")]
        public async Task<MessageBrokerResponse> GetAllLogsAsync(Dictionary<string, object> parameters, CancellationToken cancellationToken)
        {
            // Defaults are LogPeriod.Day, 50 entries per page and page 1.
            var logPeriodParam = Convert.ToInt32(parameters.GetValueOrDefault("logPeriod", LogPeriod.Day));
            var pageSizeParam = Convert.ToInt32(parameters.GetValueOrDefault("pageSize", 50));
            var pageParam = Convert.ToInt32(parameters.GetValueOrDefault("pageNumber", 1));
            var logLevelsParam = parameters.GetValueOrDefault("logLevels");
            // Log levels are used only when sent as a JSON array; any other shape yields an empty
            // list. Each element is read as an int and cast to LogLevel.
            var logLevel = logLevelsParam is JArray logLevelsArray
                ? logLevelsArray.Select(x => (LogLevel)(int)x).ToList()
                : new List<LogLevel>();

            var source = parameters.GetValueOrDefault("source", 0); 
            // The source defaults to 0 and is cast without a range check.
            LogSource logSource = (LogSource)Convert.ToInt32(source);
            var logList = await LogHelper.GetAllLogListAsync((LogPeriod) logPeriodParam,
                logLevel, 
                logSource,  
                pageSizeParam, 
                pageParam,
                ManagementService, 
                RuntimeManagementService,
                cancellationToken).ConfigureAwait(false);

            return ResultSuccess(logList);
        }

        /// <param name="parameters">Parameter required by method.</param>
        /// <returns>A <see cref="MessageBrokerResponse"/> containing all data required by the method</returns>
        [ControllerMethod("WebApiDeleteLogs")]
        public async Task<MessageBrokerResponse> DeleteLogs(Dictionary<string, object> parameters, CancellationToken cancellationToken)
        {
            var errorMessage = "Parameter logSource is missing.";
            // A missing logSource yields 400, but an unknown non-negative value falls through to a
            // plain success.
            int logSource = Convert.ToInt32(parameters.GetValueOrDefault("logSource", -1));

            if (logSource < 0)
            {
                return new MessageBrokerResponse
                {
                    StatusCode = 400,
                    ErrorMessage = errorMessage,
                    IsSuccessful = false
                };
            }

            PipeCommunication.PipeServerResponse response = null;
            switch (logSource)
            {
                case (int)LogSource.Runtime:
                    response = await RuntimeManagementService.RequestAsync("DeleteRuntimeLogs", null, cancellationToken).ConfigureAwait(false);
                    break;
                case (int)LogSource.Web:
                    // Web log deletion returns no pipe response, so the request ends as
                    // ResultSuccess.
                    await Log.DeleteLogFilesAsync().ConfigureAwait(false);
                    break;
                case (int)LogSource.MessageBroker:
                    response = await ManagementService.RequestAsync("DeleteLogs", null, cancellationToken).ConfigureAwait(false);
                    break;
                default:
                    break;
            }

            // A pipe response is relayed through Result, including its failures.
            return response != null ? Result(response) : ResultSuccess();
        }

        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A <see cref="MessageBrokerResponse"/> containing all data required by the method</returns>
        [ControllerMethod("WebApiGetCertificate")]
        public async Task<MessageBrokerResponse> GetCertificate(CancellationToken cancellationToken)
        {
            // The directory and host name are joined by plain concatenation, so
            // ServiceCertificateDir must end with a separator. Example: host "BOX01" reads
            // "…BOX01.pfx" and is sent as "BOX01.crt".
            using var certificate = new System.Security.Cryptography.X509Certificates.X509Certificate(
                Constants.ServiceCertificateDir + Dns.GetHostName() + ".pfx");
            // X509ContentType.Cert exports only the public certificate in DER form, without the
            // private key.
            byte[] CertData = certificate.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Cert);

            return new MessageBrokerResponse
            {
                StatusCode = 200,
                IsSuccessful = true,
                IsFile = true,
                FileBytes = CertData,
                FileName = Dns.GetHostName() + ".crt",
                ContentType = "application/octet-stream"
            };
        }

        //Obdenix Hub Methods
        /// <param name="parameters">Parameter required by method.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A <see cref="MessageBrokerResponse"/> containing all data required by the method</returns>
        [ControllerMethod("WebApiJoinObdenixHub")]
        [Authorize(Roles = "CanManageUsers")]
        public async Task<MessageBrokerResponse> JoinObdenixHubAsync(Dictionary<string, object> parameters, CancellationToken cancellationToken)
        {
            // A missing key gives an empty string, while a present non-string value gives null.
            string hubUrl = parameters.TryGetValue("hubUrl", out var hubUrlRawValue) ? hubUrlRawValue as string : string.Empty;
            string username = parameters.TryGetValue("username", out var usernameRawValue) ? usernameRawValue as string : string.Empty;
            string password = parameters.TryGetValue("password", out var passwordRawValue) ? passwordRawValue as string : string.Empty;
            string boxId = parameters.TryGetValue("BoxId", out var boxIdRawValue) ? boxIdRawValue as string : string.Empty;
            string authToken = parameters.TryGetValue("authToken", out var authTokenRawValue) ? authTokenRawValue as string : string.Empty;
            string cloudId = parameters.TryGetValue("cloudId", out var cloudIdRawValue) ? cloudIdRawValue as string : string.Empty;
            // Only a long is accepted, which is how Json.NET boxes integers. An int, a string or a
            // missing value gives 0.
            int organizationId = parameters.TryGetValue("organizationId", out var organizationIdRawValue) && organizationIdRawValue is long value ? Convert.ToInt32(value) : 0;

            await ObdenixHubAuthenticationService.JoinObdenixHubAsync(hubUrl, username, password, boxId, authToken, cloudId, organizationId, null).ConfigureAwait(false);

            return ResultSuccess();
        }

        /// <param name="parameters">Parameter required by method.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A <see cref="MessageBrokerResponse"/> containing all data required by the method</returns>
        [ControllerMethod("WebApiLeaveObdenixHub")]
        [Authorize(Roles = "CanManageUsers")]
        public async Task<MessageBrokerResponse> LeaveObdenixHubAsync(Dictionary<string, object> parameters, CancellationToken cancellationToken)
        {
            string hubUrl = parameters.TryGetValue("hubUrl", out var hubUrlRawValue) ? hubUrlRawValue as string : string.Empty;
            string username = parameters.TryGetValue("username", out var usernameRawValue) ? usernameRawValue as string : string.Empty;
            string password = parameters.TryGetValue("password", out var passwordRawValue) ? passwordRawValue as string : string.Empty;
            string boxId = parameters.TryGetValue("BoxId", out var boxIdRawValue) ? boxIdRawValue as string : string.Empty;
            string authToken = parameters.TryGetValue("authToken", out var authTokenRawValue) ? authTokenRawValue as string : string.Empty;
            // Leaving also needs boxAccessToken, which joining does not take.
            string boxAccessToken = parameters.TryGetValue("boxAccessToken", out var boxAccessTokenRawValue) ? boxAccessTokenRawValue as string : string.Empty;
            string cloudId = parameters.TryGetValue("cloudId", out var cloudIdRawValue) ? cloudIdRawValue as string : string.Empty;
            int organizationId = parameters.TryGetValue("organizationId", out var organizationIdRawValue) && organizationIdRawValue is long value ? Convert.ToInt32(value) : 0;

            await ObdenixHubAuthenticationService
                .LeaveObdenixHubAsync(hubUrl, username, password, boxId, authToken, boxAccessToken, cloudId, organizationId, null).ConfigureAwait(false);

            return ResultSuccess();
        }

        #endregion

        #region New APIs for Box Selection

        /// <param name="loggedInUser">The currently logged in <see cref="User"/>.</param>
        /// <returns>A <see cref="MessageBrokerResponse"/> containing all data required by the method</returns>
        [ControllerMethod("ApiGetUserToken")]
        public async Task<MessageBrokerResponse> ApiGetUserTokenAsync(User loggedInUser )
        {
            // The token is built from the caller's ID, Name and admin flag; no request parameters
            // are used.
            var token = TokenAuthenticationService.GetDeviceUserToken(loggedInUser.ID, loggedInUser.Name, loggedInUser.IsWindowsAdmin);
            return ResultSuccess(token);
        }

        #endregion
    }
}
