/*
 * Exposes device-management actions to the message broker. Each method is picked by its
 * ControllerMethod name, and most of them pass their parameters over a pipe to ManagementService
 * or RuntimeManagementService and wrap the PipeServerResponse with Result. The runtime update is
 * the long path: it downloads an archive, unpacks it into a fixed folder, reads the update XML,
 * loads the extracted files and sends the collected values in a single pipe request. Network and
 * password changes succeed first and then start a restart in the background, without awaiting it.
 * Log handling splits between the pipe services and the web server's own Log class.
 */
using Microsoft.AspNetCore.Authorization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.AzureServiceBus.Models;
using Obdenix.Common.Helpers;
using Obdenix.Common.Logging;
using Obdenix.WebServer.ApiControllers;
using Obdenix.WebServer.Core.Proxy;
using Obdenix.WebServer.Helpers;
using Obdenix.WebServer.Services.MessageBrokerService.Attributes;
using Obdenix.WebServer.Services.UserManagement;
using Obdenix.HUB.Common.PipeCommunication;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using static Obdenix.Common.AzureServiceBus.Models.MessageBrokerResponse;

namespace Obdenix.WebServer.Services.MessageBrokerService.Controllers
{
    /// <summary>
    /// The class-level Authorize covers every method. Methods without their own Authorize(Roles)
    /// need no role beyond it.
    /// </summary>
    [Authorize]
    [ActionController]
    internal class MessageBrokerManagementController : BaseController
    {
        /// <summary>
        /// Inside this class the simple name Environment resolves to this property, not to
        /// System.Environment, so RestartServiceAsync and CertificateValid below come from the
        /// shared logic controller.
        /// </summary>
        private static LogicControllers.EnvironmentController Environment => LogicControllers.ControllerModel.Controllers.Environment;

        public MessageBrokerManagementController(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        [ControllerMethod("StartRuntimeUpdate")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<MessageBrokerResponse> StartRuntimeUpdateAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            // A missing key gives null and an empty value gives "", and both are rejected before
            // any file work. A value that is not a string makes the cast throw
            // InvalidCastException.
            var url        = (string)parameters.GetValueOrDefault("updateFileUrl");
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentException("Invalid update file url.");
            }

            // The folder is deleted and recreated on every call, so the extraction below finds
            // only the freshly downloaded archive. Without this, ZipFile.ExtractToDirectory, which
            // does not overwrite, would throw on files left from an earlier run.
            var workingDirectory = "C:\\temp\\RuntimeUpdateFilesFolder\\";
            if (Directory.Exists(workingDirectory))
            {
                Directory.Delete(workingDirectory, recursive: true);
            }
            Directory.CreateDirectory(workingDirectory);

            // ResponseHeadersRead lets the body stream to disk instead of being buffered in
            // memory. The send and the copy use CancellationToken.None, so only the later file
            // reads and the pipe request observe the caller's token.
            HttpClient client        = await ProxyHttpClientManager.Instance.GetClientAsync();
            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, new Uri(url));
            using HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, CancellationToken.None).ConfigureAwait(false);

            // The outer finally disposes the download stream whether the update succeeds or throws
            // at any later step.
            Stream downStream  = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            try
            {
                // The file stream is closed in this inner finally before extraction, so the
                // archive is fully written and no longer locked when ZipFile opens it.
                Stream fileStream = null;
                try
                {
                    fileStream  = File.Open(Path.Combine(workingDirectory, "Obdenix.Runtime_Update.pbux"), FileMode.Create);
                    // The file is copied in 81920-byte chunks.
                    await downStream.CopyToAsync(fileStream, 81920, CancellationToken.None).ConfigureAwait(false);
                }
                finally
                {
                    if (fileStream != null)
                    {
                        await fileStream.DisposeAsync();
                    }
                }

                // The archive is extracted next to itself. The following steps expect it to
                // contain updateSignature.xml, ObdenixRuntimeSetup.exe, certificateUpdate.xml and
                // RestartRuntime.exe, and a missing file surfaces as an exception from the
                // matching read.
                ZipFile.ExtractToDirectory(Path.Combine(workingDirectory, "Obdenix.Runtime_Update.pbux"), workingDirectory);

                // ReadDataFromUpdateXml swallows its own errors and only returns false, so this is
                // where a malformed or absent updateSignature.xml becomes an exception for the
                // caller.
                if (!ReadDataFromUpdateXml(Path.Combine(workingDirectory, "updateSignature.xml"), out string version,
                    out string date,
                    out string hash,
                    out string signatureString,
                    out string signingCertificate))
                {
                    throw new Exception("Update file could not be parsed.");
                }

                byte[] updateFileBytes = await File.ReadAllBytesAsync(Path.Combine(workingDirectory, "ObdenixRuntimeSetup.exe"), cancelationToken);
                byte[] certificateUpdateBytes = await File.ReadAllBytesAsync(Path.Combine(workingDirectory, "certificateUpdate.xml"), cancelationToken);

                // Both values from the XML pass through ConversionHelper. The signature goes on to
                // the hex re-encoding below, while the certificate is sent as raw bytes.
                byte[] signatureBytes            = ConversionHelper.StringToByteArray(signatureString);
                byte[] signingCertificateBytes   = ConversionHelper.StringToByteArray(signingCertificate);
                // BitConverter.ToString writes uppercase hex pairs joined by dashes, and removing
                // the dashes leaves plain hex. For example, bytes 0x0A and 0xFF give "0A-FF" and
                // then "0AFF".
                string signature                 = BitConverter.ToString(signatureBytes).Replace("-", "");
                var restartRuntimeFileBytes      = await File.ReadAllBytesAsync(Path.Combine(workingDirectory, "RestartRuntime.exe"), cancelationToken);
                string certificateUpdateString   = UpdateBoxHelper.GetCertificateUpdateString(certificateUpdateBytes);
                // Both UpdateBoxHelper calls are awaited before the pipe request, so the request
                // is sent only after both complete. An exception from either one stops the update
                // before the management service is contacted.
                await UpdateBoxHelper.UpdateRestartRuntimeFile(restartRuntimeFileBytes);
                await UpdateBoxHelper.UpdateRuntimeSetupFile(updateFileBytes);
                // The management side receives these values by position: version, date, hash, hex
                // signature, certificate bytes, certificate-update string. Every '+' in the date
                // is replaced by a space before it is sent.
                object[] startRuntimeUpdateParams = { version, date.Replace("+", " "), hash, signature, signingCertificateBytes, certificateUpdateString };
                PipeServerResponse updateResponse = await ManagementService.RequestAsync("StartRuntimeUpdate", startRuntimeUpdateParams, cancelationToken).ConfigureAwait(false);
                return Result(updateResponse);
            }
            finally
            {
                if (downStream != null)
                {
                    await downStream.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// Reads the values the update needs from the extracted XML. Version, Date and Hash come
        /// from the first child element of the root, while Signature and SigningCertificate are
        /// direct children of the root.
        /// </summary>
        private static bool ReadDataFromUpdateXml(string xmlPath, out string version, out string date, out string hash, out string signature, out string signingCertificate)
        {
            // Any failure yields false with every out value set to "". This covers a missing file,
            // bad XML, no root, a root with no children, a first child lacking Version, Date or
            // Hash (null .Value throws), and a missing Signature.
            try
            {
                XDocument updatesXml = XDocument.Load(xmlPath);

                if (updatesXml.Root == null)
                {
                    // The thrown XmlException is caught by the catch below, so a missing root also
                    // ends as a false return.
                    throw new XmlException("The XML file containing the update information is not valid. The root element is missing.");
                }

                // First() takes the first child of the root only. If that child has no Version
                // element, Select yields null and .Value throws, which is caught below, even when
                // a later child holds one.
                version = updatesXml.Root.Elements().Select(x => x.Element(XName.Get("Version"))).First().Value;
                date = updatesXml.Root.Elements().Select(x => x.Element(XName.Get("Date"))).First().Value;
                hash = updatesXml.Root.Elements().Select(x => x.Element(XName.Get("Hash"))).First().Value;
                signature = updatesXml.Root.Element(XName.Get("Signature")).Value;
                // SigningCertificate is optional: if it is absent the value is "" rather than a
                // failure.
                signingCertificate = updatesXml.Root.Element(XName.Get("SigningCertificate"))?.Value ?? string.Empty;

                return true;
            }
            catch
            {
                version = date = hash = signature = signingCertificate = string.Empty;
                return false;
            }
        }

        [ControllerMethod("RuntimeReset")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<MessageBrokerResponse> ProcessRuntimeResetAsync(CancellationToken cancelationToken)
        {
            // Runtime logs are deleted first. If that request fails, its response is returned at
            // once, and neither the web server's log files nor the reset are touched.
            PipeServerResponse response1 = await RuntimeManagementService.RequestAsync("DeleteRuntimeLogs", null, cancelationToken).ConfigureAwait(false);
            if (!response1.IsSuccessful)
            {
                return Result(response1);
            }

            // The web server's own log files are deleted locally before the management service is
            // asked to reset.
            await Log.DeleteLogFilesAsync().ConfigureAwait(false);

            PipeServerResponse response = await ManagementService.RequestAsync("RuntimeReset", null, cancelationToken).ConfigureAwait(false);
            return Result(response);
        }

        [ControllerMethod("UserReset")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<MessageBrokerResponse> ProcessUserResetAsync(CancellationToken cancelationToken)
        {
            PipeServerResponse response = await ManagementService.RequestAsync("UserReset", null, cancelationToken).ConfigureAwait(false);
            return Result(response);
        }

        [ControllerMethod("PasswordChange")]
        public async Task<MessageBrokerResponse> PasswordChangeAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            // The whole parameter dictionary is forwarded unchanged, and only the class-level
            // Authorize applies here.
            PipeServerResponse response = await ManagementService.RequestAsync("PasswordChange", parameters, cancelationToken).ConfigureAwait(false);

            if (response.IsSuccessful)
            {
                // restart system deayed, so that the response will be delivered before it goes down
                _ = Task.Run(() => ProcessHelper.Restart(0), cancelationToken);
            }

            return Result(response);
        }

        [ControllerMethod("PromptForPasswordChange")]
        public async Task<MessageBrokerResponse> ReadPromptPasswordChangeFlag(User loggedInUser, CancellationToken cancellationToken)
        {
            // Only a boolean is sent: a null user or a non-admin user sends false.
            PipeServerResponse response = await ManagementService.RequestAsync("PromptForPasswordChange", loggedInUser?.IsWindowsAdmin ?? false, cancellationToken).ConfigureAwait(false);
            return Result(response);
        }

        [ControllerMethod("GetWifiNetworks")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<MessageBrokerResponse> GetWifiNetworksAsync(CancellationToken cancelationToken)
        {
            PipeServerResponse response = await ManagementService.RequestAsync("GetWifiNetworks", null, cancelationToken).ConfigureAwait(false);
            return Result(response);
        }

        [ControllerMethod("ConnectWifi")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<MessageBrokerResponse> ConnectWifiAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            // Only the "content" value is forwarded. If the key is missing, null is sent.
            var content = parameters.GetValueOrDefault("content");
            PipeServerResponse response = await ManagementService.RequestAsync("ConnectWifi", content, cancelationToken).ConfigureAwait(false);

            if (response.IsSuccessful)
            {
                // The restart runs in the background with the argument 3 and is not awaited, so
                // the result is returned while the restart is still pending.
                _ = Task.Run(async () => await Environment.RestartServiceAsync(3).ConfigureAwait(false), cancelationToken);
            }

            return Result(response);
        }

        [ControllerMethod("DisconnectWifi")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<MessageBrokerResponse> DisconnectWifiAsync(CancellationToken cancelationToken)
        {
            PipeServerResponse response = await ManagementService.RequestAsync("DisconnectWifi", null, cancelationToken).ConfigureAwait(false);
            return Result(response);
        }

        [ControllerMethod("GetConnections")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<MessageBrokerResponse> GetNetworkConfigurationsAsync(CancellationToken cancelationToken)
        {
            var response = await ManagementService.RequestAsync("GetConnections", null, cancelationToken).ConfigureAwait(false);
            return Result(response);
        }

        [ControllerMethod("SetConnections")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<MessageBrokerResponse> SetConnectionAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            // This follows the same pattern as ConnectWifi: it forwards "content" and, on success
            // only, starts a background service restart that is not awaited.
            PipeServerResponse response = await ManagementService.RequestAsync("SetConnections", parameters.GetValueOrDefault("content"), cancelationToken).ConfigureAwait(false);

            if (response.IsSuccessful)
            {
                _ = Task.Run(async () => await Environment.RestartServiceAsync(3).ConfigureAwait(false), cancelationToken);
            }

            return Result(response);
        }

        [ControllerMethod("DeviceControl")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<MessageBrokerResponse> ProcessDeviceControlAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            // The indexer is used instead of GetValueOrDefault, so a missing "option" or "delay"
            // throws KeyNotFoundException and a non-string value throws InvalidCastException
            // before any pipe request.
            var state = (string)parameters["option"];
            var delay = (string)parameters["delay"];
            // The order is state, then delay, as the management side reads them by position.
            string[] deviceControlParams = { state, delay };
            PipeServerResponse response = await ManagementService.RequestAsync("DeviceControl", deviceControlParams, cancelationToken).ConfigureAwait(false);
            return Result(response);
        }

        [ControllerMethod("DeviceRename")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<MessageBrokerResponse> ProcessDeviceRenameAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            // A missing name forwards null to the management service.
            var name = parameters.GetValueOrDefault("name");
            PipeServerResponse response = await ManagementService.RequestAsync("DeviceRename", name, cancelationToken).ConfigureAwait(false);
            return Result(response);
        }

        [ControllerMethod("CheckTimeserver")]
        public async Task<MessageBrokerResponse> CheckTimeserverAsync(CancellationToken cancelationToken)
        {
            PipeServerResponse response = await ManagementService.RequestAsync("CheckTimeserver", null, cancelationToken).ConfigureAwait(false);
            return Result(response);
        }

        [ControllerMethod("CheckTime")]
        public async Task<MessageBrokerResponse> CheckTimeAsync(CancellationToken cancellationToken)
        {
            PipeServerResponse pipeServerResponse = await ManagementService.RequestAsync("CheckTime", null, cancellationToken).ConfigureAwait(false);
            return Result(pipeServerResponse);
        }

        [ControllerMethod("SetTimeserver")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<MessageBrokerResponse> SetTimeserverAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            // The JSON is built as text from the raw values. For example, timeserver "ts1" and
            // timezone "UTC" give {"TimeServer": "ts1", "TimeZone": "UTC"}, and a missing key
            // interpolates as an empty string between the quotes.
            var content = $"{{\"TimeServer\": \"{parameters.GetValueOrDefault("timeserver")}\", \"TimeZone\": \"{parameters.GetValueOrDefault("timezone")}\"}}";
            var response = await ManagementService.RequestAsync("SetTimeserver", content, cancelationToken).ConfigureAwait(false);
            return Result(response);
        }

        [ControllerMethod("GetSystemTimezones")]
        public async Task<MessageBrokerResponse> GetSystemTimezones()
        {
            // This is answered inside the web server from TimeZoneInfo, with no pipe request.
            return ResultSuccess(Task.FromResult<object>(TimeZoneInfo.GetSystemTimeZones()));
        }

        [ControllerMethod("SetKeyboardLayout")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<MessageBrokerResponse> SetKeyboardLayout(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            // The value under "lanKey" is forwarded as given. A missing key sends null.
            PipeServerResponse response = await ManagementService.RequestAsync("SetKeyboardLayout", parameters.GetValueOrDefault("lanKey"), cancelationToken).ConfigureAwait(false);
            return Result(response);
        }

        [ControllerMethod("GetKeyboardLayout")]
        public async Task<MessageBrokerResponse> GetKeyboardLayout(CancellationToken cancelationToken)
        {
            PipeServerResponse response = await ManagementService.RequestAsync("GetKeyboardLayout", null, cancelationToken).ConfigureAwait(false);
            return Result(response);
        }

        [ControllerMethod("GetLogFiles")]
        [Authorize(Roles = "CanManageLogs")]
        public async Task<MessageBrokerResponse> ApiGetLogListAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            // The raw "logPeriod" value is passed on without conversion. In GetWebServerLogs the
            // same parameter is converted locally.
            PipeServerResponse pipeServerResponse = await ManagementService.RequestAsync("GetLogFiles", parameters.GetValueOrDefault("logPeriod"), cancelationToken).ConfigureAwait(false);
            return Result(pipeServerResponse);
        }

        [ControllerMethod("DeleteLogs")]
        [Authorize(Roles = "CanManageLogs")]
        public async Task<MessageBrokerResponse> DeleteLogsAsync(CancellationToken cancelationToken)
        {
            PipeServerResponse pipeServerResponse = await ManagementService.RequestAsync("DeleteLogs", null, cancelationToken).ConfigureAwait(false);
            return Result(pipeServerResponse);
        }

        [ControllerMethod("DeleteRuntimeLogs")]
        [Authorize(Roles = "CanManageLogs")]
        public async Task<MessageBrokerResponse> DeleteRuntimeLogsAsync(CancellationToken cancelationToken)
        {
            // This is the same request that ProcessRuntimeResetAsync sends first, here available
            // on its own under the log-management role.
            PipeServerResponse pipeServerResponse = await RuntimeManagementService.RequestAsync("DeleteRuntimeLogs", null, cancelationToken).ConfigureAwait(false);
            return Result(pipeServerResponse);
        }

        [ControllerMethod("GetWebServerLogs")]
        [Authorize(Roles = "CanManageLogs")]
        public async Task<MessageBrokerResponse> GetWebServerLogListAsync(Dictionary<string, object> parameters)
        {
            // Convert.ToInt32 turns a missing (null) value into 0, and the number is then cast to
            // LogPeriod without a range check.
            var logPeriod = Convert.ToInt32(parameters.GetValueOrDefault("logPeriod"));
            List<LogEntry> logEntries = await Log.GetLogEntriesAsync((LogPeriod)logPeriod, null).ConfigureAwait(false);
            return ResultSuccess(logEntries);
        }

        [ControllerMethod("DeleteWebServerLogs")]
        [Authorize(Roles = "CanManageLogs")]
        public async Task<MessageBrokerResponse> DeleteWebServerLogListAsync()
        {
            // This deletes only the web server's own log files. Runtime and management logs have
            // their own actions above.
            await Log.DeleteLogFilesAsync().ConfigureAwait(false);
            return ResultSuccess();
        }

        [ControllerMethod("AddCertificate")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<MessageBrokerResponse> AddCertificateAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            // The certificate arrives as Base64 text. A missing or malformed value makes
            // FromBase64String throw before anything is sent.
            var certificateFileBytes = Convert.FromBase64String((string)parameters.GetValueOrDefault("certificateFileBytes"));

            // The decoded bytes go into the "certificates" array. The "origin" value matches the
            // string that GetCertificates sends.
            var json = new JObject
            {
                { "storeName", JToken.FromObject(parameters.GetValueOrDefault("storeName"))},
                { "certificates", new JArray(certificateFileBytes)},
                { "origin", "ObdenixHub"}
            };

            PipeServerResponse response = await ManagementService.RequestAsync("AddCertificate", json, cancelationToken).ConfigureAwait(false);
            return Result(response);
        }

        [ControllerMethod("RemoveCertificat")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<MessageBrokerResponse> RemoveCertificateAsync(Dictionary<string, object> parameters, CancellationToken cancelationToken)
        {
            // The store name and thumbprint are forwarded as given, with the same "origin" value
            // as AddCertificate.
            var json = new JObject
            {
                { "storeName", JToken.FromObject(parameters.GetValueOrDefault("storeName"))},
                { "thumbprint", JToken.FromObject(parameters.GetValueOrDefault("thumbprint"))},
                { "origin", "ObdenixHub"},
            };

            PipeServerResponse response = await ManagementService.RequestAsync("RemoveCertificat", json, cancelationToken).ConfigureAwait(false);
            return Result(response);
        }

        [ControllerMethod("GetCertificates")]
        [Authorize(Roles = "CanSetSystemSettings")]
        public async Task<MessageBrokerResponse> GetCertificatesAsync(CancellationToken cancelationToken)
        {
            // Only the origin string is sent, the same value that AddCertificate and
            // RemoveCertificateAsync put in their JSON.
            PipeServerResponse response = await ManagementService.RequestAsync("GetCertificates", "ObdenixHub", cancelationToken).ConfigureAwait(false);
            return Result(response);
        }

        [ControllerMethod("GetHealthInfo")]
        public async Task<MessageBrokerResponse> GetDeviceHealthInfoAsync(CancellationToken cancelationToken)
        {
            // The three pipe requests run one after another. A ping counts as running only if its
            // response is successful, and its content is not read.
            var runtimePingResponse = await RuntimeManagementService.RequestAsync("PingData", null, cancelationToken).ConfigureAwait(false);
            var managementPingResponse = await ManagementService.RequestAsync("PingData", null, cancelationToken).ConfigureAwait(false);
            var timeserverResponse = await ManagementService.RequestAsync("CheckTimeserver", null, cancelationToken).ConfigureAwait(false);
            string timeServerName = null;

            if (timeserverResponse.IsSuccessful)
            {
                // The successful content is expected to be a JSON string. A non-string content
                // gives null here, and JObject.Parse then throws.
                JObject data = JObject.Parse(timeserverResponse.Content as string);

                // A missing "State" converts to false, so no time-server name is reported.
                var state = Convert.ToBoolean(data["State"]);

                if (state)
                {
                    // The name is read from "Timeserver", and "State" must be true for it to be
                    // reported. Otherwise timeServerName stays null and appears as null in the
                    // result.
                    timeServerName = data["Timeserver"].ToString();
                }
            }

            var lanConnected = WebServerApiController.GetLanInfo();

            bool internetConnected = await WebServerApiController.CheckForInternetConnectionAsync().ConfigureAwait(false);

            // The property names mix casing, with "WifiConnectionName" and "CertificateValid"
            // capitalised. Callers must read them exactly as written.
            var jObject = new JObject
            {
                ["runtimeRunning"] = runtimePingResponse.IsSuccessful,
                ["managementRunning"] = managementPingResponse.IsSuccessful,
                ["timeServerName"] = timeServerName,
                ["lanConnected"] = lanConnected,
                ["internetConnected"] = internetConnected,
                ["WifiConnectionName"] = WifiHelper.GetCurrentWifiNetwork(),
                ["CertificateValid"] = Environment.CertificateValid
            };

            // The object is serialized to a JSON string first, so the success result carries text
            // rather than a JObject.
            return ResultSuccess(JsonConvert.SerializeObject(jObject));
        }
    }
}
