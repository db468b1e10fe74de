/*
 * Serves the version 1.0 web server endpoints for users and roles, logs, device health, the
 * service certificate, the unsecure channel switch, cloud connection and message broker control,
 * joining and leaving the hub, and device user tokens. Most actions hand their work to services
 * reached through BaseApiController, such as UserManagementService, WebServerConfiguration,
 * EnvironmentService and MessageBrokerService. They return Ok(), a raw value, or JSON text built
 * with Newtonsoft inside a data wrapper. Settings are written with AddOrUpdateAsync and then
 * persisted with SaveXmlAsync. The health endpoint combines service pings with the two static
 * network helpers defined in this class.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Obdenix.Common.Logging;
using Obdenix.WebServer.Authentication;
using Obdenix.WebServer.Core;
using Obdenix.WebServer.Core.Attributes;
using Obdenix.WebServer.Core.Filters;
using Obdenix.WebServer.Core.ModelBinders;
using Obdenix.WebServer.Helpers;
using LogLevel = Obdenix.Common.Logging.LogLevel;
using Obdenix.WebServer.Services.MessageBrokerService;
using Obdenix.WebServer.Services.ObdenixHubAuthentication;
using Obdenix.WebServer.Services.UserManagement;
using Swashbuckle.AspNetCore.Annotations;
using Swashbuckle.AspNetCore.Filters;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Asp.Versioning;

namespace Obdenix.WebServer.ApiControllers
{
    /// <summary>
    /// The three schemes are joined by commas into one AuthenticationSchemes string, so token,
    /// basic or device user token authentication can reach these actions; per-action Authorize
    /// attributes add role checks on top.
    /// </summary>
    [ApiController]
    [ApiVersion("1.0")]
    [UseJsonResultForErrors]
    [ProcessActionResult]
    [Authorize(AuthenticationSchemes = 
        TokenAuthenticationDefaults.AuthenticationScheme + "," + 
        BasicAuthenticationDefaults.AuthenticationScheme + "," +
        DeviceUserTokenAuthenticationDefaults.AuthenticationScheme)]
    public class WebServerApiController : BaseApiController
    {
        public WebServerApiController(IServiceProvider serviceProvider) : base(serviceProvider) { }

        [HttpPut("/api/users/defaultAdmin")]
        [MapToApiVersion("1.0")]
        [Authorize(Roles = CanSetSystemSettingsRole)]
        [ProducesResponseType(200)]
        [SwaggerRequestExample(typeof(object), typeof(PutApiAddDefaultAdminUser))]
        public async Task<object> ApiAddDefaultAdminUser([ReadBodyContent] [SwaggerRequestBody("Sets one of the users as the default administrator.")] string passwordHash)
        {
            // The body is read as raw text by ReadBodyContent and passed through unchanged as the
            // password hash.
            await UserManagementService.AddDefaultUserAndRoleAsync(passwordHash).ConfigureAwait(false);
            return Ok();
        }

        [HttpGet("/api/users")]
        [Authorize(Roles = CanManageUsersRole)]
        public async Task<object> ApiGetUsersAsync()
            => JsonConvert.SerializeObject(new { data = await UserManagementService.UsersGetAllAsync().ConfigureAwait(false) });

        [HttpPost("/api/users")]
        [Authorize(Roles = CanManageUsersRole)]
        [ProducesResponseType(200)]
        [SwaggerRequestExample(typeof(List<Services.UserManagement.User>), typeof(PostWebServerApiUsers))]
        public async Task<object> ApiUsersAsync([ReadBodyContent] [SwaggerRequestBody("Updates the list of users in the system. Allows to add, update, or delete users. The body must be a JSON array of user objects (see remarks).")] string content)
        {
            // The body must be a JSON array of users; the whole list goes to the service in one
            // call.
            var users = JsonConvert.DeserializeObject<List<Services.UserManagement.User>>(content);
            await UserManagementService.UsersUpdateAsync(users).ConfigureAwait(false);
            // Changes are pushed only after the update has completed, so the push works on the
            // updated list.
            await UserManagementService.UserPushChangesAsync().ConfigureAwait(false);
            return Ok();
        }

        [HttpPost("/api/users/changepassword")]
        [AllowEmptyPassword]
        public async Task<object> ApiChangePasswordAsync([FromForm] string passwordHash)
        {
            // The user is always the logged-in caller, never a name from the request; the null
            // third argument is where the 2.0 variant passes a new plain password.
            await UserManagementService.UserChangePasswordAsync(LoggedInUserName, passwordHash, null).ConfigureAwait(false);
            return Ok();
        }

        [HttpGet("/api/userrole")]
        [AllowEmptyPassword]
        public async Task<object> ApiGetUserRoleAsync()
        {
            // Roles supplied by the hub win; the local lookup by user name, which also receives
            // IsWindowsAdminUser, runs only when RolesFromObdenixHub is null.
            var role = RolesFromObdenixHub ?? await UserManagementService.RoleGetByUsernameAsync(IsWindowsAdminUser, LoggedInUserName).ConfigureAwait(false);
            return JsonConvert.SerializeObject(new { data = role });
        }

        [HttpGet("/api/roles")]
        [Authorize(Roles = CanManageUsersRole)]
        public async Task<object> ApiGetRolesAsync()
            => JsonConvert.SerializeObject(new { data = await UserManagementService.RoleGetAllAsync().ConfigureAwait(false) });

        [HttpPost("/api/roles")]
        [Authorize(Roles = CanManageUsersRole)]
        [ProducesResponseType(200)]
        [SwaggerRequestExample(typeof(List<Role>), typeof(PostWebServerApiRole))]
        public async Task<object> ApiRolesAsync([ReadBodyContent] [SwaggerRequestBody("Updates the list of roles in the system. Allows to add, update, or delete roles. The body must be a JSON array of Role objects (see remarks).")] string content)
        {
            var roles = JsonConvert.DeserializeObject<List<Role>>(content);
            await UserManagementService.RolesUpdateAsync(roles).ConfigureAwait(false);
            // As with users, the roles are replaced first and pushed afterwards.
            await UserManagementService.RolePushChangesAsync().ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// No role attribute is set here, so only the class-level schemes apply; the result depends
        /// on the caller's name and the Windows admin flag.
        /// </summary>
        [HttpPost("/api/userswithrole")]
        public async Task<object> ApiGetUsersWithRoleAsync()
        {
            var usersWithRole = await UserManagementService.GetUsersWithRoleAsync(IsWindowsAdminUser, LoggedInUserName).ConfigureAwait(false);
            return JsonConvert.SerializeObject(new { data = usersWithRole });
        }

        [HttpGet("/api/webserver/logs")]
        [Authorize(Roles = CanManageLogsRole)]
        public async Task<object> ApiGetLogListAsync([FromQuery]LogPeriod logPeriod)
            => await Log.GetLogEntriesAsync(logPeriod, null).ConfigureAwait(false);

        [HttpGet("/api/webserver/logsall")]
        [Authorize(Roles = CanManageLogsRole)]
        public async Task<object> ApiGetAllLogListAsync([FromQuery] LogPeriod logPeriod, [FromQuery] List<LogLevel> logLevels, LogSource source, int pageSize, int pageNumber, CancellationToken cancellationToken)
            => await LogHelper.GetAllLogListAsync(logPeriod, logLevels, source, pageSize, pageNumber, ManagementService, RuntimeManagementService, cancellationToken).ConfigureAwait(false);

        [HttpDelete("/api/webserver/logs")]
        [Authorize(Roles = CanManageLogsRole)]
        public async Task<object> ApiDeleteLogsAsync()
        {
            await Log.DeleteLogFilesAsync().ConfigureAwait(false);
            return Ok();
        }

        [HttpGet("/api/webserver/healthinfo")]
        [AllowAnonymous]
        [AllowUnsecureAddress]
        public async Task<object> ApiGetDeviceHealthInfoAsync(CancellationToken cancellationToken)
        {
            // The three service requests and the later internet probe run one after another, so
            // the response time is roughly their sum.
            var runtimePingResponse = await RuntimeManagementService.RequestAsync("PingData", null, cancellationToken).ConfigureAwait(false);
            var managementPingResponse = await ManagementService.RequestAsync("PingData", null, cancellationToken).ConfigureAwait(false);
            var checkTimeserverResponse = await ManagementService.RequestAsync("CheckTimeserver", null, cancellationToken).ConfigureAwait(false);
            string timeServerName = null;
            string timeServerLocalTime = null;
            if (checkTimeserverResponse.IsSuccessful)
            {
                // The time server reply is parsed as a JSON string; the name and local time are
                // filled only when State converts to true and otherwise stay null in the result.
                var jObject = Newtonsoft.Json.Linq.JObject.Parse(checkTimeserverResponse.Content as string);
                var stateOfTimeServer = Convert.ToBoolean(jObject["State"]);
                if (stateOfTimeServer)
                {
                    timeServerName = jObject["Timeserver"].ToString();
                    timeServerLocalTime = jObject["LocalTime"].ToString();
                }
            }
            // lanConnected holds an IPv4 address string or null, not a boolean.
            var lanConnected = GetLanInfo();
            var internetConnected = await CheckForInternetConnectionAsync().ConfigureAwait(false);
            // Clients must read these exact keys, including the capitalized WifiConnectionName and
            // CertificateValid.
            return new Newtonsoft.Json.Linq.JObject
            {
                ["runtimeRunning"] = runtimePingResponse.IsSuccessful,
                ["managementRunning"] = managementPingResponse.IsSuccessful,
                ["timeServerName"] = timeServerName,
                ["lanConnected"] = lanConnected,
                ["internetConnected"] = internetConnected,
                ["WifiConnectionName"] = Common.Helpers.WifiHelper.GetCurrentWifiNetwork(),
                ["CertificateValid"] = Obdenix.WebServer.LogicControllers.ControllerModel.Controllers.Environment.CertificateValid,
                ["timeServerLocalTime"] = timeServerLocalTime,
            };
        }

        [HttpGet("/api/webserver/certificate")]
        [AllowAnonymous]
        [AllowUnsecureAddress]
        public object ApiDownloadCertificate()
        {
            // Loads the PFX named after the host from the service certificate directory; Export
            // with X509ContentType.Cert yields only the public certificate in DER form, so no
            // private key leaves the device.
            using var certificate = new X509Certificate(Constants.ServiceCertificateDir + $"{Dns.GetHostName()}.pfx");
            var cert = certificate.Export(X509ContentType.Cert);
            return File(cert, "application/octet-stream", Dns.GetHostName() + ".crt");
        }

        [HttpGet("/api/webserver/certificatenames")]
        public async Task<object> ApiDownloadCertificateNamesAsync()
        {
            // The TryGetValue result is ignored, so whatever it leaves in certificateNames is
            // returned, even when the key is absent.
            WebServerConfiguration.TryGetValue<string>("CertificateSubjectAlternativeNames", out var certificateNames);          
            return certificateNames;
        }

        [HttpPost("/api/webserver/setcertificatenames")]
        [Authorize(Roles = CanSetSystemSettingsRole)]
        public async Task SetCertificateNamesAsync([FromQuery] string certificateNames)
        {
            // The value is saved to XML before the restart is requested, so the stored names are
            // already persisted when the service comes back up.
            await WebServerConfiguration.AddOrUpdateAsync("CertificateSubjectAlternativeNames", certificateNames).ConfigureAwait(false);
            await WebServerConfiguration.SaveXmlAsync().ConfigureAwait(false);

            // The restart call is not awaited, so the request can complete before the restart
            // runs.
            Obdenix.WebServer.LogicControllers.ControllerModel.Controllers.Environment.RestartServiceAsync(3);
        }

        public static string GetLanInfo()
        {
            foreach (var interf in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (interf.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    var properties = interf.GetIPProperties();
                    //a nonempty gateway address collection means that this interface leads to the internet
                    if (properties.GatewayAddresses.Count > 0)
                    {
                        //now get ipv4 address
                        foreach (var address in properties.UnicastAddresses)
                        {
                            // IPv6 addresses are skipped, so an interface with only IPv6 never
                            // matches.
                            if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                return address.Address.ToString();
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reports true only when an HTTP response is obtained from the probe URL; the body is
        /// never read and the response is only disposed. KeepAlive is off and Timeout is set to
        /// 5000 ms.
        /// </summary>
        public static async Task<bool> CheckForInternetConnectionAsync()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create("http://www.msftconnecttest.com/connecttest.txt");
                request.KeepAlive = false;
                request.Timeout = 5000;
                using var response = (HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                // Any failure, such as DNS errors, timeouts or an error status that
                // GetResponseAsync raises as a WebException, becomes false instead of an error
                // response.
                return false;
            }
        }
        [HttpPost("/api/webserver/denyunsecurechannel")]
        [UseJsonResultForErrors]
        [Authorize(Roles = CanSetSystemSettingsRole)]
        [AllowUnsecureAddress]
        public async Task<object> ApiDenyUnsecureChannel()
        {
            // The flag is stored as the text "true", which ApiChannelEncryptionInfoAsync later
            // reads back as a bool.
            await WebServerConfiguration.AddOrUpdateAsync("UnsecureChannelDisabled", "true").ConfigureAwait(false);
            await WebServerConfiguration.SaveXmlAsync().ConfigureAwait(false);

            return Ok();

        }
        [HttpPost("/api/webserver/allowunsecurechannel")]
        [UseJsonResultForErrors]
        [Authorize(Roles = CanSetSystemSettingsRole)]
        [AllowUnsecureAddress]
        public async Task<object> ApiAllowUnsecureChannel()
        {
            // Mirrors the deny action with "false"; the value is saved immediately and the action
            // does not restart the service.
            await WebServerConfiguration.AddOrUpdateAsync("UnsecureChannelDisabled", "false").ConfigureAwait(false);
            await WebServerConfiguration.SaveXmlAsync().ConfigureAwait(false);

            return Ok();
        }

        [HttpGet("/api/webserver/ChannelEncryptionInfo")]
        [AllowAnonymous]
        [AllowUnsecureAddress]
        public object ApiChannelEncryptionInfoAsync()
        {
            // The TryGetValue result is ignored, so the bool left in current is returned whether
            // or not the key exists.
            WebServerConfiguration.TryGetValue<bool>("UnsecureChannelDisabled", out var current);
            return current;
        }

        [HttpGet("/api/webserver/BoxCloudID")]
        [Authorize(Roles = CanSetSystemSettingsRole + "," + CanUseCloudCommunicationRole)]
        public object GetObdenixBoxCloudID()
        {
            // Passing false reads the current cloud id; RecreateCloudId passes true to get a new
            // one.
            return EnvironmentService.GetObdenixBoxCloudId(false);
        }

        [HttpGet("/api/webserver/CloudConnection")]
        [Authorize(Roles = CanSetSystemSettingsRole + "," + CanUseCloudCommunicationRole)]
        public object GetCloudConnection()
        {
            return EnvironmentService.GetCloudConnectionState();
        }

        [HttpPost("/api/webserver/CloudConnection")]
        [Authorize(Roles = CanSetSystemSettingsRole)]
        public async Task<object> SetCloudConnection([FromQuery] bool state)
        {
            // The state is stored before the broker is started or stopped.
            EnvironmentService.SetCloudConnectionState(state);

            if (state)
            {
#pragma warning disable
                // The start runs on the thread pool without being awaited, so Ok is returned
                // before the broker is up and start failures do not reach this caller; stopping,
                // by contrast, is awaited.
                Task.Run(MessageBrokerService.StartServerAsync);
#pragma warning restore
            }
            else
            {
                await MessageBrokerService.StopServerAsync();
            }


            return Ok();
        }

        [HttpPost("/api/webserver/RecreateCloudId")]
        [Authorize(Roles = CanSetSystemSettingsRole)]
        public async Task<object> RecreateCloudId()
        {
            // When the cloud connection is off, the request is refused with 409 Conflict and
            // nothing is changed.
            if (!EnvironmentService.GetCloudConnectionState())
            {
                return Conflict("You can't recreate the Cloud Id because the cloud connection is disabled.");
            }

            // The broker is stopped before the new id is generated and is restarted in the
            // background, so the new id is returned without waiting for the restart.
            await MessageBrokerService.StopServerAsync();
            var newCloudId = EnvironmentService.GetObdenixBoxCloudId(true);
#pragma warning disable CS4014
            Task.Run(MessageBrokerService.StartServerAsync);
#pragma warning restore CS4014

            return newCloudId;
        }

        [HttpPost("/api/webserver/enableLogs")]
        [Authorize(Roles = CanSetSystemSettingsRole)]
        public object SetMessageBrokerListenerLogState([FromQuery] bool enabled)
        {
            // Only the stored log setting changes; the broker is not restarted.
            EnvironmentService.SetMessageBrokerListenerLogState(enabled);

            return Ok();
        }


        [HttpGet("/api/webserver/CloudHubUrlInfo")]
        [Authorize(Roles = CanSetSystemSettingsRole + "," + CanUseCloudCommunicationRole)]
        public object GetCloudHubUrlInfo()
        {
            var cloudHubUrlInfo = EnvironmentService.GetCloudHubUrlInfo();
            return cloudHubUrlInfo;
        }

        [HttpPost("/api/webserver/CloudHubUrlInfo")]
        [Authorize(Roles = CanSetSystemSettingsRole)]
        public object SetCloudHubUrl([FromQuery] string hubUrlInfo)
        {
            // The URL is stored in every case, but the broker is restarted only when the cloud
            // connection is on; stop and start run in order inside a background task the response
            // does not wait for.
            EnvironmentService.SetCloudHubUrlInfo(hubUrlInfo);
            if (EnvironmentService.GetCloudConnectionState())
            {
#pragma warning disable CS4014
                Task.Run(async () =>
                {
                    await MessageBrokerService.StopServerAsync();
                    await MessageBrokerService.StartServerAsync();
                });
#pragma warning restore CS4014
            }
            return Ok();
        }

        [HttpPost("/api/webserver/JoinObdenixHub")]
        [Authorize(Roles = CanManageUsersRole)]
        public async Task<OkResult> JoinObdenixHubAsync([FromQuery] string hubUrl, string boxId, string authToken, string cloudId = null, int? organizationId = null)
        {
            // Credentials come from a custom UsernamePassword header holding base64 of
            // "user:password". Split with a limit of 2 keeps any further colons in the password,
            // so "admin:pa:ss" gives "admin" and "pa:ss". A header without a colon leaves one
            // element, and reading userInfo[1] then throws.
            var authHeaderBytes = Convert.FromBase64String(Request.Headers["UsernamePassword"]);
            var userInfo        = Encoding.UTF8.GetString(authHeaderBytes).Split(':', 2);
            var username        = userInfo[0];
            var password        = userInfo[1];
            // Request.Host.Host is the host name the client addressed, without the port, and is
            // forwarded as the sender host.
            var senderHostName  = Request.Host.Host;

            await ObdenixHubAuthenticationService.JoinObdenixHubAsync(hubUrl, username, password, boxId, authToken, cloudId, organizationId, senderHostName).ConfigureAwait(false);

            return Ok();
        }

        [HttpPost("/api/webserver/LeaveObdenixHub")]
        [Authorize(Roles = CanManageUsersRole)]
        public async Task<OkResult> LeaveObdenixHubAsync([FromQuery] string hubUrl, string boxId, string authToken, string cloudId = null, int? organizationId = null)
        {
            // For a Bearer Authorization header, its parameter is forwarded as hubAccessToken and
            // username and password stay null; for any other scheme, the UsernamePassword header
            // is decoded as in JoinObdenixHubAsync.
            var authHeader       = AuthenticationHeaderValue.Parse(Request.Headers["Authorization"]);
            string username      = null;
            string password      = null;
            string hubAccessToken = null;
            if (authHeader.Scheme != "Bearer")
            {
                var authHeaderBytes = Convert.FromBase64String(Request.Headers["UsernamePassword"]);
                var userInfo        = Encoding.UTF8.GetString(authHeaderBytes).Split(':', 2);
                username            = userInfo[0];
                password            = userInfo[1];
            }

            if (authHeader.Scheme == "Bearer")
            {
                hubAccessToken = authHeader.Parameter;
            }

            var senderHostName  = Request.Host.Host;

            await ObdenixHubAuthenticationService.LeaveObdenixHubAsync(hubUrl, username, password, boxId, authToken, hubAccessToken, cloudId, organizationId, senderHostName).ConfigureAwait(false);

            return Ok();
        }

        [HttpPost("/api/usertoken")]
        public async Task<object> ApiGetUserTokenAsync()
        {
            // The token is issued for the logged-in caller's id, name and Windows admin flag; no
            // role attribute applies beyond the class-level schemes.
            return TokenAuthenticationService.GetDeviceUserToken(LoggedInUserId, LoggedInUserName, IsWindowsAdminUser);
        }
    }
}
