/*
 * Exposes device-management HTTP endpoints. Most of them pass a command string and a payload to
 * ManagementService.RequestAsync and return that response unchanged. Some actions do local work
 * around the forward. The runtime update reads a multipart form into byte arrays and writes setup
 * files through UpdateBoxHelper. Log deletion and runtime reset first ask RuntimeManagementService
 * to delete runtime logs, stop on a non-2xx status, then delete local log files and forward. The
 * VLC install extracts an uploaded zip to disk before forwarding. Successful password, Wi-Fi and
 * network changes start a restart in the background without awaiting it.
 */
using System.Buffers;
using System.ComponentModel;
using System.Net;
using System.IO.Compression;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Obdenix.WebServer.Services.UserManagement;
using Microsoft.AspNetCore.Mvc;
using Obdenix.WebServer.Core.Attributes;
using Obdenix.WebServer.Core.Filters;
using Obdenix.WebServer.Core.ModelBinders;
using Obdenix.WebServer.Helpers;
using Obdenix.WebServer.Services;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;

using Obdenix.Common.Exceptions;
using Obdenix.Common.Logging;
using Obdenix.Common.Helpers;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Http.Timeouts;

namespace Obdenix.WebServer.ApiControllers
{
    /// <summary>
    /// The class-level Authorize accepts three authentication schemes; per-action Roles attributes
    /// narrow access further, and AllowAnonymous on the time and keyboard-layout getters lifts it.
    /// </summary>
    [ProcessActionResult]
    [Authorize(AuthenticationSchemes = "TokenAuthentication,BasicAuthentication,DeviceUserTokenAuthentication")]
    public class ManagementServiceController(IServiceProvider serviceProvider) : BaseApiController(serviceProvider)
    {
        /// <summary>
        /// Inside this class the name Environment refers to this property, not System.Environment;
        /// it is looked up on ControllerModel on every access and is used to restart the service
        /// after Wi-Fi or network changes.
        /// </summary>
        private static LogicControllers.EnvironmentController Environment => LogicControllers.ControllerModel.Controllers.Environment;

        #region Update runtime

        [HttpPut("runtime/")]
        [Authorize(Roles = "CanSetSystemSettings")]
        [UseJsonResultForErrors]
        public async Task<object> StartRuntimeUpdateAsync([FromQuery] string version, [FromQuery] string date, [FromQuery] string hash, CancellationToken cancellationToken)
        {
            // A body that is not form content gets 410 rather than 400, with a message telling the
            // client its package or designer is too old for this multipart format.
            if (!HttpContext.Request.HasFormContentType)
            {
                return StatusCode(410, "Update request content format invalid. Please make sure, that your update package is up to date, and your Obdenix Designer is at least on the current box version.");
            }

            var requestForm = HttpContext.Request.Form;

            // These start empty so a slot with no matching file still holds a valid value; with
            // four or more files, only restartRuntime can stay empty.
            byte[] updateFileBytes = [];

            var signature = string.Empty;
            byte[] signingCertificateBytes = [];
            byte[] certificateUpdateBytes = [];
            byte[] restartRuntime = [];
            // Fewer than four files is rejected before any file is read, so the first four switch
            // cases are always filled.
            if (requestForm.Files.Count < 4)
            {
                return StatusCode(400, "Bad update file,");
            }
            //update package, update signature, signing certificate, new certificates to install, optional restart runtime file
            for (var i = 0; i < requestForm.Files.Count; i++)
            {
                // A fresh stream per file, disposed at the end of each loop pass, so no bytes leak
                // from one file into the next.
                using var memoryStream = new MemoryStream();

                await requestForm.Files[i].CopyToAsync(memoryStream, cancellationToken);

                // Files are identified only by their position in the form, not by field name; a
                // sixth or later file is still copied but matches no case and is dropped.
                switch (i)
                {
                    case 0:
                        updateFileBytes = memoryStream.ToArray();
                        break;

                    case 1:
                        var signatureBytes = memoryStream.ToArray();
                        // The signature bytes become an uppercase hex string with no separators,
                        // e.g. bytes 0x0A,0xFF give "0A-FF" and then "0AFF".
                        signature = BitConverter.ToString(signatureBytes).Replace("-", "");
                        break;
                    case 2:
                        signingCertificateBytes = memoryStream.ToArray();
                        break;
                    case 3:
                        certificateUpdateBytes = memoryStream.ToArray();
                        break;
                    case 4:
                        restartRuntime = memoryStream.ToArray();
                        break;
                }
            }

            // The restart file is written only when a fifth part was sent; a four-file upload
            // never calls UpdateRestartRuntimeFile.
            if(requestForm.Files.Count > 4)
            {
                await UpdateBoxHelper.UpdateRestartRuntimeFile(restartRuntime);
            }

            // Both local steps finish before the request is sent, so the setup file is already on
            // disk when StartRuntimeUpdate is issued.
            var certificateUpdateString = UpdateBoxHelper.GetCertificateUpdateString(certificateUpdateBytes);
            await UpdateBoxHelper.UpdateRuntimeSetupFile(updateFileBytes);

            // Values are sent by position in this order, so reordering the array changes what each
            // slot carries.
            var data = new object[]
            {
                version,
                date,
                hash,
                signature,
                signingCertificateBytes,
                certificateUpdateString
            };
            var result = await ManagementService.RequestAsync("StartRuntimeUpdate", data, cancellationToken).ConfigureAwait(false);
            return result;
        }
        #endregion Update runtime

        /// <summary>
        /// Runs in two phases: runtime log deletion through RuntimeManagementService, then the
        /// reset itself through ManagementService.
        /// </summary>
        [HttpPost("runtime/")]
        [Authorize(Roles = "CanSetSystemSettings")]
        //reset runtime phase 1: delete all logs of runtime
        public async Task<object> ProcessRuntimeResetAsync(CancellationToken cancellationToken)
        {

            var request = await RuntimeManagementService.RequestAsync("DeleteRuntimeLogs", null, cancellationToken).ConfigureAwait(false);

            // Any status outside 200–299 (e.g. 500 or 302) returns the runtime's response as-is,
            // so local logs are kept and RuntimeReset is never sent.
            if (request.StatusCode < 200 || request.StatusCode >= 300)
            {
                return request;
            }

            //manuell lokale webserver logs löschen
            await Log.DeleteLogFilesAsync().ConfigureAwait(false);

            //reset runtime phase 2: run runtime update cleanup and restart
            request = await ManagementService.RequestAsync("RuntimeReset", null, cancellationToken).ConfigureAwait(false);

            // On the success path the caller sees only the phase-2 response; the log-deletion
            // response is discarded.
            return request;
        }

        [HttpPost("UserReset/")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<object> ProcessUserResetAsync(CancellationToken cancellationToken)
        {
            // No payload is sent; the reset is chosen by the command name alone.
            return await ManagementService.RequestAsync("UserReset", null, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The 256-byte body limit bounds the new password; decoded as UTF-16 below, that is at
        /// most 128 UTF-16 code units.
        /// </summary>
        [MaxContentLength(256)]
        [HttpPut("user/")]
        public async Task<object> PasswordChangeAsync([FromQuery] string changeDefaultPasswordFlag, CancellationToken cancellationToken)
        {
            // The body is decoded as UTF-16 little-endian (Encoding.Unicode), so clients must send
            // two bytes per character, e.g. "ab" as 61 00 62 00.
            var result = await HttpContext.Request.BodyReader.ReadAsync(CancellationToken.None).ConfigureAwait(false);
            var newPassword = System.Text.Encoding.Unicode.GetString(result.Buffer.ToArray());
            // The user whose password changes comes from the authenticated identity, not from the
            // request body.
            var userName = LoggedInUserName;
            // The current password must come from a Basic Authorization header; a
            // token-authenticated call, or a Basic header with an empty parameter, gets 400.
            if (!AuthenticationHeaderValue.TryParse(HttpContext.Request.Headers["Authorization"].ToString(), out var authorization)
                || !string.Equals(authorization.Scheme, "Basic", StringComparison.OrdinalIgnoreCase)
                || string.IsNullOrEmpty(authorization.Parameter))
            {
                return StatusCode(400, "The current password is required to change the password.");
            }
            var userInformation = Convert.FromBase64String(authorization.Parameter);
            // The decoded header has the form user:password; splitting into at most two parts
            // keeps colons inside the password, e.g. "admin:a:b" gives "a:b".
            var oldPassword = System.Text.Encoding.UTF8.GetString(userInformation).Split(':', 2)[1];

            // These key names are what the PasswordChange command receives;
            // changeDefaultPasswordFlag is passed through exactly as it arrived in the query.
            var credentials = new Dictionary<string, string>
            {
                { "newPassword",newPassword },
                { "oldPassword",oldPassword },
                { "userName",userName},
                { "changeDefaultPasswordFlag",changeDefaultPasswordFlag }
            };

            // The new password is checked after the credentials are gathered and before anything
            // is forwarded.
            UserManagementService.ValidateUserPassword(newPassword);

            var response = await ManagementService.RequestAsync("PasswordChange", credentials, cancellationToken).ConfigureAwait(false);

            if (response.IsSuccessful)
            {
                // The restart is queued on the thread pool and not awaited, so the response is
                // returned before ProcessHelper.Restart runs; the token only keeps the task from
                // starting if already cancelled.
                _ = Task.Run(delegate { ProcessHelper.Restart(0); }, cancellationToken);
            }

            return response;
        }

        [MaxContentLength(256)]
        [HttpGet("config/promptpasswordchange")]
        public async Task<object> GetPromptPasswordChangeAsync(CancellationToken cancellationToken)
        {
            // The payload is only the IsWindowsAdminUser flag of the current caller.
            var response = await ManagementService.RequestAsync("PromptForPasswordChange", IsWindowsAdminUser, cancellationToken).ConfigureAwait(false);

            return response;
        }

        [HttpGet("Connectivity/Wifi/")]
        [Authorize(Roles = "CanSetSystemSettings")]
        //Handling of GetWifiNetworks requests
        public async Task<object> GetWifiNetworksAsync(CancellationToken cancellationToken)
        {
            var response = await ManagementService.RequestAsync("GetWifiNetworks", null, cancellationToken).ConfigureAwait(false);
            return response;
        }

        [HttpPost("Connectivity/Wifi/")]
        [Authorize(Roles = "CanSetSystemSettings")]
        //Handling of ConnectWifi requests based on SSID and Password
        public async Task<object> ConnectWifiAsync([ReadBodyContent(false)] string content, CancellationToken cancellationToken)
        {
            // The raw body string is forwarded unparsed.
            var response = await ManagementService.RequestAsync("ConnectWifi", content, cancellationToken).ConfigureAwait(false);

            if (response.IsSuccessful)
            {
                // As in SetConnectionAsync, the restart runs in the background only on success, so
                // the client receives the response before the service restarts.
                _ = Task.Run(async () =>
                {
                    await Environment.RestartServiceAsync(3).ConfigureAwait(false);
                }, cancellationToken);
            }

            return response;
        }

        [HttpDelete("Connectivity/Wifi/")]
        [Authorize(Roles = "CanSetSystemSettings")]
        //Handling of DisconnectWifi requests
        public async Task<object> DisconnectWifiAsync(CancellationToken cancellationToken)
        {
            var response = await ManagementService.RequestAsync("DisconnectWifi", null, cancellationToken).ConfigureAwait(false);
            return response;
        }

        //Get network configuration
        [HttpGet("Connectivity/Network/Configuration/")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<object> GetNetworkConfigurationsAsync(CancellationToken cancellationToken)
        {
            var response = await ManagementService.RequestAsync("GetConnections", null, cancellationToken).ConfigureAwait(false);
            return response;
        }

        //Set network configuration
        [HttpPost("Connectivity/Network/Configuration/")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<object> SetConnectionAsync([ReadBodyContent(false)] string content, CancellationToken cancellationToken)
        {
            // The raw body string is forwarded unparsed.
            var response = await ManagementService.RequestAsync("SetConnections", content, cancellationToken).ConfigureAwait(false);

            if (response.IsSuccessful)
            {
                // Same background restart as after a Wi-Fi connect, not awaited and only after
                // success.
                _ = Task.Run(async () =>
                {
                    await Environment.RestartServiceAsync(3).ConfigureAwait(false);
                }, cancellationToken);
            }
            return response;
        }

        [HttpPost("Device/Status/")]
        [Authorize(Roles = "CanSetSystemSettings")]
        //Handling of Device control requests with device option(reboot/shutdown)
        /* option = reboot or shutoff delay could be +5(min) or now */
        public async Task<object> ProcessDeviceControlAsync([FromQuery] string option, [FromQuery] string delay, CancellationToken cancellationToken)
        {
            // Option and delay travel as a two-element string array in that order, so the receiver
            // tells them apart by position.
            var response = await ManagementService.RequestAsync("DeviceControl", new[] { option, delay }, cancellationToken).ConfigureAwait(false);
            return response;
        }

        [HttpPut("Device/Name/")]
        [Authorize(Roles = "CanSetSystemSettings")]
        //Handling of rename device requests with new device name
        public async Task<object> ProcessDeviceRenameAsync([FromQuery] string name, CancellationToken cancellationToken)
        {
            var response = await ManagementService.RequestAsync("DeviceRename", name, cancellationToken).ConfigureAwait(false);
            return response;
        }

        [HttpGet("Device/CheckTime/")]
        [AllowAnonymous, AllowUnsecureAddress]
        //Retrive device datetime as plain text
        public async Task<object> CheckTimeAsync(CancellationToken cancellationToken)
        {
            // The content type is set after the call so the device time goes out as plain text
            // rather than the default result format.
            var response = await ManagementService.RequestAsync("CheckTime", null, cancellationToken).ConfigureAwait(false);
            response.ContentType = "text/plain";
            return response;
        }

        [HttpGet("Device/CheckTimeserver/")]
        [AllowAnonymous, AllowUnsecureAddress]
        //Retrive set timeserver for device
        public async Task<object> CheckTimeserverAsync(CancellationToken cancellationToken)
        {
            var response = await ManagementService.RequestAsync("CheckTimeserver", null, cancellationToken).ConfigureAwait(false);
            return response;
        }

        [HttpPut("Device/SetTimeserver/")]
        [Authorize(Roles = "CanSetSystemSettings")]
        //Handling of setting timeserver requests
        public async Task<object> SetTimeserverAsync([FromQuery] string timeserver, [FromQuery] string timezone, CancellationToken cancellationToken)
        {
            // Only non-blank values become keys: timeserver "pool" with an empty timezone sends
            // {"TimeServer":"pool"}, and both blank send an empty object.
            JObject body = [];
            if (!string.IsNullOrWhiteSpace(timeserver))
            {
                body.Add("TimeServer", timeserver);
            }

            if (!string.IsNullOrWhiteSpace(timezone))
            {
                body.Add("TimeZone", timezone);
            }

            var response = await ManagementService.RequestAsync("SetTimeserver", body, cancellationToken).ConfigureAwait(false);

            // Clears this process's cached zone data so later TimeZoneInfo reads see a changed
            // zone; it runs whether or not the request succeeded.
            TimeZoneInfo.ClearCachedData();

            return response;
        }

        [HttpGet("Device/GetSystemTimezones/")]
        //retrieve all timezones available on the device
        public Task<object> GetSystemTimezones()
        {
            // Answered from this process directly with no management service call, and guarded
            // only by the class-level authentication.
            return Task.FromResult<object>(TimeZoneInfo.GetSystemTimeZones());
        }

        [HttpPut("Device/SetKeyboardLayout/")]
        [Authorize(Roles = "CanSetSystemSettings")]
        //Handling of setting keyboard layout
        public async Task<object> SetKeyboardLayout([FromQuery] string lanKey, CancellationToken cancellationToken)
        {

            // The layout key is forwarded exactly as given in the query.
            var response = await ManagementService.RequestAsync("SetKeyboardLayout", lanKey, cancellationToken).ConfigureAwait(false);

            return response;
        }

        [HttpGet("Device/GetKeyboardLayout/")]
        [AllowAnonymous, AllowUnsecureAddress]
        //Get the current keyboard layout
        public async Task<object> GetKeyboardLayout(CancellationToken cancellationToken)
        {

            // Anonymous like the time endpoints, with no payload sent.
            var response = await ManagementService.RequestAsync("GetKeyboardLayout", null, cancellationToken).ConfigureAwait(false);
            return response;
        }
        #region Log management

        [HttpGet("log/")]
        [Authorize(Roles = "CanManageLogs")]
        public async Task<object> GetLogsAsync([FromQuery] LogPeriod logPeriod, CancellationToken cancellationToken)
        {
            // The period bound from the query string is passed as the payload.
            var response = await ManagementService.RequestAsync("GetLogFiles", logPeriod, cancellationToken).ConfigureAwait(false);

            return response;
        }

        [HttpDelete("log/")]
        [Authorize(Roles = "CanManageLogs")]
        public async Task<object> DeleteLogsAsync(CancellationToken cancellationToken)
        {
            // Same three steps as the runtime reset: runtime logs first, then local logs, then the
            // final command, here DeleteLogs.
            var request = await RuntimeManagementService.RequestAsync("DeleteRuntimeLogs", null, cancellationToken).ConfigureAwait(false);

            if (request.StatusCode < 200 || request.StatusCode >= 300)
            {
                return request;
            }

            //manuell lokale webserver logs löschen
            await Log.DeleteLogFilesAsync().ConfigureAwait(false);

            request = await ManagementService.RequestAsync("DeleteLogs", null, cancellationToken).ConfigureAwait(false);
            return request;
        }

        #endregion Log management

        #region Device Certificates

        [HttpPost("Device/AddCertificate/")]
        [Authorize(Roles = "CanSetSystemSettings")]
        //Add certificate to a certificate store
        public async Task<object> AddCertificateAsync([FromQuery] string storeName, CancellationToken cancellationToken)
        {

            using var memoryStream = new MemoryStream();

            // The whole request body is taken as the certificate bytes, with no form or JSON
            // wrapper.
            await HttpContext.Request.BodyReader.CopyToAsync(memoryStream, CancellationToken.None).ConfigureAwait(false);

            var bodyBytes = memoryStream.ToArray();

            // The bytes go in a one-element array, which Json.NET writes as a Base64 string; the
            // origin value matches the one GetCertificatesAsync passes when listing certificates.
            var body = new JObject
            {
                { "storeName", JToken.FromObject(storeName)},
                { "certificates", new JArray { bodyBytes } },
                { "origin", "ObdenixHub" }
            };

            var response = await ManagementService.RequestAsync("AddCertificate", body, cancellationToken).ConfigureAwait(false);

            return response;
        }

        [HttpPost("Device/RemoveCertificate/")]
        [Authorize(Roles = "CanSetSystemSettings")]
        //Remove a certificate from certificate store
        public async Task<object> RemoveCertificateAsync([FromQuery] string storeName, [FromQuery] string thumbprint, CancellationToken cancellationToken)
        {
            // Store name, thumbprint and the same origin value identify the certificate to remove.
            var body = new JObject
            {
                { "storeName", JToken.FromObject(storeName)},
                { "thumbprint", JToken.FromObject(thumbprint) },
                { "origin", "ObdenixHub" }
            };

            var response = await ManagementService.RequestAsync("RemoveCertificat", body, cancellationToken).ConfigureAwait(false);

            return response;
        }

        [HttpGet("Device/Certificates/")]
        [Authorize(Roles = "CanSetSystemSettings")]
        //Get certificate from a certificate store
        public async Task<object> GetCertificatesAsync(CancellationToken cancellationToken)
        {
            // The payload is the origin tag alone, the same value added and removed above.
            var response = await ManagementService.RequestAsync("GetCertificates", "ObdenixHub", cancellationToken).ConfigureAwait(false);

            return response;
        }

        #endregion Device Certificates


        #region Vlc Installation

        [HttpGet("install/checkvlcplayerversion")]
        [Authorize(Roles = "CanSetSystemSettings")]
        //check the installed vlc player version
        public async Task<object> CheckVlcPlayerVersionAsync(CancellationToken cancellationToken)
        {
            // No payload; the result is returned unchanged.
            var request = await ManagementService.RequestAsync("CheckVLCPlayerVersion", null, cancellationToken).ConfigureAwait(false);
            return request;
        }

        [HttpPut("install/Installvlcplayer")]
        [Authorize(Roles = "CanSetSystemSettings")]
        //Install or update VLC player package
        public async Task<object> InstallVlcPlayerAsync(CancellationToken cancellationToken)
        {
            // As for runtime updates, a non-form body gets 410 instead of 400.
            if (!HttpContext.Request.HasFormContentType)
            {
                return StatusCode(410, "VLC library check failed. Please ensure that your VLC libraries (libvlc) are correctly installed.");
            }

            var requestForm = HttpContext.Request.Form;
            // At least one file is required; only the first file is used, and any others are
            // ignored.
            if (requestForm.Files.Count == 0)
            {
                return StatusCode(400, "Bad VLC lib files");
            }

            using var memoryStream = new MemoryStream();

            await requestForm.Files[0].CopyToAsync(memoryStream, cancellationToken);

            var signedBytes = memoryStream.ToArray();
            // An empty upload throws instead of returning a status code.
            if (signedBytes == null || signedBytes.Length == 0)
            {
                throw new Exception("The VLC libs installation file is missing.");
            }

            // The folder name is the upload's file name without extension, e.g. "libvlc-3.zip"
            // gives c:\ProgramData\Obdenix\libvlc-3.
            var vlcFolderName = Path.GetFileNameWithoutExtension(requestForm.Files[0].FileName) ?? "";
            var targetDirectory = Path.Combine("c:\\ProgramData\\Obdenix", vlcFolderName);
            // If that folder already exists the call returns 200 and skips both extraction and the
            // InstallVLCPlayer request.
            if (Directory.Exists(targetDirectory))
            {
                return Ok("The directory already exists. VLC library installation skipped.");
            }

            // Extraction goes to a sibling folder with "unverified" appended, e.g.
            // "libvlc-3unverified"; leftovers from an earlier attempt are removed first so
            // ExtractToDirectory does not fail on existing files.
            var untrustedDirectoryName = vlcFolderName + "unverified";
            var untrustedDirectory = Path.Combine("c:\\ProgramData\\Obdenix", untrustedDirectoryName);
            if (Directory.Exists(untrustedDirectory))
            {
                Directory.Delete(untrustedDirectory, true);
            }
            Directory.CreateDirectory(untrustedDirectory);

            // The archive is read straight from memory, so no temporary zip file is written.
            using (var memoryStreamSigned = new MemoryStream(signedBytes))
            using (var archive = new ZipArchive(memoryStreamSigned))
            {
                archive.ExtractToDirectory(untrustedDirectory);
            }

            // No payload is sent, so the folder name is not passed along with the install request.
            var result = await ManagementService.RequestAsync("InstallVLCPlayer", null, cancellationToken).ConfigureAwait(false);
            return result;
        }

        #endregion
    }
}
