/*
 * Static helpers that check, update and configure Obdenix devices over one of two transports:
 * direct HTTP to the device's base URI, or requests relayed through MessageBrokerService for
 * devices whose main connection type is AzureServiceBus. Runtime updates follow a fixed order:
 * read the latest version, validate the device set with IsUpdatePossible, then run
 * UpdateDevicesAsync, which uploads files staged under Constants.UpdatePath to every device at the
 * same time and deletes that directory only after all uploads succeed. Display, debug-mode and
 * hostname calls build the same parameters for either transport and pick the route from
 * MainConnectionType. Errors meant for the user are raised as MessageException with localized
 * resource text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Common.Network.Http;
using Obdenix.Designer.AzureServiceBus;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using ObdenixDevice = Obdenix.Designer.Core.ObdenixDevice;

namespace Obdenix.Designer.Helpers {
    /// <summary>
    /// Provides methods for loading, saving and configuring Obdenix devices.
    /// </summary>
    public static partial class DeviceHelper
    {
        /// <summary>
        /// Gets the latest runtime version.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the operation, if necessary.</param>
        internal static async Task<ProductVersion> GetLatestRuntimeVersionAsync(CancellationToken cancellationToken)
        {
            // Passing a null branch asks Constants.GetVersionFileUri for its default version file
            // location.
            return await GetLatestRuntimeVersionAsync(null, cancellationToken).ConfigureAwait(false);
        }

        internal static async Task<ProductVersion> GetLatestRuntimeVersionAsync(
            string branch,
            CancellationToken cancellationToken)
        {
            // Downloads the version file for the given branch and parses its text. Network or
            // parse failures from RestHelper or VersionHelper reach the caller unchanged, unlike
            // the manual variant below.
            return VersionHelper.ReadRuntimeVersion(await RestHelper
                                                          .ReadFileAsync(Constants.GetVersionFileUri(branch),
                                                                         cancellationToken: cancellationToken)
                                                          .ConfigureAwait(false));
        }

        /// <summary>
        /// Reads the runtime version from a local version file that the user chose, for use in
        /// place of the online lookup.
        /// </summary>
        internal static ProductVersion GetLatestRuntimeVersionManually(string filePath)
        {
            try {
                // Any failure, whether a missing file, an I/O error or unparsable content, is
                // replaced by one localized MessageException, and the original exception is
                // discarded.
                return VersionHelper.ReadRuntimeVersion(File.ReadAllText(filePath));
            } catch (Exception) {
                throw new MessageException(ResourcesHelper.GetValue("_General_VersionFileCouldNotBeRead_"));
            }
        }

        /// <summary>
        /// Checks a set of devices before an update and sorts problems into hard errors, which
        /// block the update, and soft errors, which only warn. If any hard error exists, it returns
        /// false and puts the hard errors, joined by newlines, in error, and warning stays empty.
        /// Otherwise it returns true, with a warning only if some device already has an equal or
        /// newer runtime. An empty device list produces no errors and returns true.
        /// </summary>
        internal static bool IsUpdatePossible(ProductVersion updateVersion,
                                              List<ObdenixDevice> devices,
                                              out string error,
                                              out string warning)
        {
            // Hard errors make the method return false; soft errors only build the warning text.
            List<string> hardErrors = new List<string>();
            List<string> softErrors = new List<string>();

            // Check if some devices are not ready
            ObdenixDevice[] invalidDevices = devices.Where(d =>
                                                                 d.State !=
                                                                 ObdenixDeviceStates.Running &&
                                                                 d.State !=
                                                                 ObdenixDeviceStates.ResponseAwaited)
                                                      .ToArray();
            // Only the Running and ResponseAwaited states count as ready. Each device that is not
            // ready adds one message, and every one of these messages is formatted with the full
            // comma-joined list of names.
            if (invalidDevices.Length > 0) {
                string deviceNames = string.Join(",",
                                                 invalidDevices.Select(i => i.Name));
                hardErrors.AddRange(invalidDevices.Select(invalidDevice =>
                                                              ResourcesHelper
                                                                  .GetValue("_General__0_IsNotReady_",
                                                                            deviceNames)));
            }

            // Check available version
            invalidDevices = devices.Where(d => new ProductVersion(d.RuntimeVersion)
                                                    .RuntimeEquals(updateVersion) ||
                                                new ProductVersion(d.RuntimeVersion)
                                                    .RuntimeGreaterThan(updateVersion))
                                    .ToArray();
            // Soft error: the device's runtime already equals or exceeds the target. For example,
            // a device on 3.12 with an update to 3.12 gets a message showing "3.12.x", built from
            // the device's own Major.Minor.Revision.
            if (invalidDevices.Length > 0) {
                foreach (ObdenixDevice i in devices.Where(d => new ProductVersion(d.RuntimeVersion)
                                                                     .RuntimeEquals(updateVersion) ||
                                                                 new ProductVersion(d.RuntimeVersion)
                                                                     .RuntimeGreaterThan(updateVersion))
                                                      .ToArray())
                {
                    // The version is parsed again per device only to format Major.Minor.Revision
                    // for the message.
                    ProductVersion ver = new ProductVersion(i.RuntimeVersion);
                    softErrors.Add(ResourcesHelper
                                       .GetValue("_General__0_IsAlreadyOnTheLatestVersion_",
                                                 i.Name,
                                                 $"{ver.Major}.{ver.Minor}.{ver.Revision}"));
                }
            }

            // An update needs the system-settings permission on every device. Each device without
            // it adds one message, and each message lists all the affected names.
            invalidDevices = devices.Where(d => !d.DeviceUserRole.CanSetSystemSettings)
                                    .ToArray();
            if (invalidDevices.Length > 0) {
                string deviceNames = string.Join(", ",
                                                 invalidDevices.Select(i => i.Name));
                hardErrors.AddRange(invalidDevices.Select(invalidDevice =>
                                                              ResourcesHelper
                                                                  .GetValue("_General__0_UserNeedsSystemSettingsPermission",
                                                                            deviceNames)));
            }

            // Fixed threshold version for the box-number check that follows.
            ProductVersion maximumVersionFetchableByAObdenixBox7000With310 =
                new ProductVersion("3.10.0.1.0");
            foreach (ObdenixDevice i in devices) {
                // Applies only when the BoxId has more than two characters and the part after the
                // first two parses as an integer below 7000. For example, "AB6500" gives 6500 and
                // is checked, while "AB7100" and "ABX1" are skipped.
                if (!string.IsNullOrEmpty(i.BoxId) && i.BoxId.Length > 2 &&
                    int.TryParse(i.BoxId.Substring(2),
                                 out int number) && number < 7000)
                {
                    ProductVersion versionOfDevice = new ProductVersion(i.RuntimeVersion);
                    // These boxes are blocked only when the target version is above the threshold.
                    // Devices below the threshold get the "up to 3.10" message, and the rest get
                    // the general one. Either way, this is a hard error.
                    if (updateVersion.RuntimeGreaterThan(maximumVersionFetchableByAObdenixBox7000With310)) {
                        if (versionOfDevice.RuntimeSmallerThan(maximumVersionFetchableByAObdenixBox7000With310)) {
                            hardErrors.Add(ResourcesHelper
                                               .GetValue("_General__0_PB7000_VersionCheckOnUpdateErrorUpTo310",
                                                         i.BoxId));
                        } else {
                            hardErrors.Add(ResourcesHelper
                                               .GetValue("_General__0_PB7000_VersionCheckOnUpdateError",
                                                         i.BoxId));
                        }
                    }
                }
            }

            // Both out values are set before any return, so callers always get non-null strings.
            warning = string.Empty;
            error = string.Empty;
            if (hardErrors.Count > 0) {
                StringBuilder stringBuilder = new StringBuilder();
                foreach (string hardError in hardErrors) {
                    // The separator goes between entries, so there is no trailing newline after
                    // the last hard error.
                    if (stringBuilder.Length > 0) {
                        stringBuilder.Append("\n");
                    }

                    stringBuilder.Append(hardError);
                }

                error = stringBuilder.ToString();
                return false;
            }

            // Each soft error is followed by a newline, so the closing "still install" sentence
            // starts on its own line.
            if (softErrors.Count > 0) {
                StringBuilder stringBuilder = new StringBuilder();
                foreach (string softError in softErrors) {
                    stringBuilder.Append(softError);
                    stringBuilder.Append("\n");
                }

                stringBuilder.Append(ResourcesHelper
                                         .GetValue("_General__0_StillInstallVersion",
                                                   $"{updateVersion.Major}.{updateVersion.Minor}.{updateVersion.Revision}"));
                // A second sentence is added only when some device is strictly newer than the
                // target, which would mean a downgrade. Equal versions alone do not trigger it.
                if (devices.Any(d => new ProductVersion(d.RuntimeVersion)
                                         .RuntimeGreaterThan(updateVersion)))
                {
                    stringBuilder.Append("\n");
                    stringBuilder.Append(ResourcesHelper
                                             .GetValue("_General__0_StillInstallVersion2",
                                                       $"{updateVersion.Major}.{updateVersion.Minor}.{updateVersion.Revision}"));
                }

                warning = stringBuilder.ToString();
                return true;
            }

            // Reached when there are no hard or soft errors: the update may go ahead, and both
            // messages are empty.
            return true;
        }

        /// <summary>
        /// Updates a list of Obdenix devices.
        /// </summary>
        internal static async Task UpdateDevicesAsync(List<ObdenixDevice> devices,
                                                      IProgress<string> progress,
                                                      CancellationToken cancellationToken,
                                                      string branch = null)
        {
            // Starts every device update at once, then reports progress only before and after the
            // whole batch, not per device.
            progress.Report(ResourcesHelper.GetValue("DeviceHelper_UpdatingObdenixBox_"));
            // ToList makes the lambdas run immediately, so all uploads run concurrently. It also
            // means that enumerating tasks again later reads the same Task objects and does not
            // start new updates.
            IEnumerable<Task> tasks = devices.Select(async device =>
                                                     {
                                                         await UpdateWpfDeviceAsync(device,
                                                                                    cancellationToken,
                                                                                    branch)
                                                             .ConfigureAwait(false);
                                                     })
                                             .ToList();

            try {
                // WhenAll waits for every device, even if one fails early, so the IsFaulted check
                // below sees the final state of each task.
                await Task.WhenAll(tasks)
                          .ConfigureAwait(false);
            } catch (Exception) {
                // Canceled tasks are not faulted and so are not listed here. If nothing faulted,
                // for example after a cancellation, the original exception is rethrown.
                List<Task> failedTasks = tasks.Where(t => t.IsFaulted)
                                              .ToList();
                // With several devices, every failure is merged into one message: the header text,
                // then each inner exception message after a blank line. With a single device, its
                // exception is rethrown unchanged.
                if (tasks.Count() > 1 && failedTasks.Any()) {
                    throw new MessageException(failedTasks
                                               .Aggregate(ResourcesHelper.GetValue("DeviceHelper_UpdateFailedForTheFollowingBoxes"),
                                                          (message, task) => message + "\r\n\r\n" +
                                                                             task.Exception.InnerException
                                                                                 .Message));
                } else {
                    throw;
                }
            }

            // Cleanup runs only after every device succeeded. Any exception above leaves the
            // staged update files in place, so the update can be retried.
            progress.Report(ResourcesHelper.GetValue("_General_CleaningUpTemporaryFiles_"));
            // This deletes the whole update directory. It must stay after WhenAll, because each
            // running upload reads its files from there.
            ClearManualUpdateFiles();

            progress.Report(ResourcesHelper.GetValue("_General_UpdateFinished_"));
        }

        /// <summary>
        /// Updates a Obdenix device.
        /// </summary>
        private static async Task UpdateWpfDeviceAsync(ObdenixDevice device,
                                                       CancellationToken cancellationToken,
                                                       string branch = null)
        {
            // HTTP devices receive the update files directly in a PUT request. AzureServiceBus
            // devices get only a package URL. Any other connection type is rejected.
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.Http) {
                // The device's current runtime decides the upload format. At or above this
                // version, the signature file and a multipart bundle are used. Below it, the older
                // signature file and a raw setup upload are used.
                bool useNewSignature = new ProductVersion(device.RuntimeVersion) >=
                                       new ProductVersion("2.16.0.0.53");
                string updateSignaturePath = Constants.UpdatePath +
                                             (useNewSignature
                                                  ? "updateSignature.xml"
                                                  : "runtimeUpdate.xml");
                // Each branch has its own message, so the user can tell which signature file is
                // missing for that device's version.
                if (useNewSignature) {
                    if (!File.Exists(updateSignaturePath)) {
                        throw new MessageException(ResourcesHelper
                                                       .GetValue("DeviceHelper_ObdenixBox_0_TheUpdateSignatureChangedMessage",
                                                                 device.Name));
                    }
                } else {
                    if (!File.Exists(updateSignaturePath)) {
                        throw new MessageException(ResourcesHelper
                                                       .GetValue("DeviceHelper_ObdenixBox_0_BoxVersionsBelow21700NeedTheOldUpdateSignaturePleaseContactObdenixSupport",
                                                                 device.Name));
                    }
                }

                // Parse the run-time update content for the required values.
                if (!ReadDataFromUpdateXml(updateSignaturePath,
                                           out string updateVersion,
                                           out string updateDate,
                                           out string updateHash,
                                           out string updateSignature,
                                           out string updateSigningCertificate))
                {
                    // ReadDataFromUpdateXml returns false for any parse problem. This turns that
                    // result into a localized error naming the device.
                    throw new MessageException(ResourcesHelper.GetValue("DeviceHelper_ObdenixBox_0_UpdateFileCouldNotBeRead",
                                                                        device
                                                                            .Name));
                }

                // Version, date and hash are always sent in the query string. Only the older
                // format also puts the signature there.
                string parameters =
                    $"?version={updateVersion}&date={updateDate}&hash={updateHash}";
                HttpContent content = null;
                if (useNewSignature) {
                    // The newer format sends five parts. Three of them use the form name "file"
                    // and differ only by file name. The signature and certificate are decoded from
                    // their string form into bytes with StringToByteArray.
                    content = new MultipartFormDataContent {
                        {
                            new StreamContent(File.OpenRead(Constants.UpdatePath + "ObdenixRuntimeSetup.exe")),
                            "file",
                            "ObdenixRuntimeSetup.exe"
                        }, {
                            new StreamContent(new MemoryStream(updateSignature
                                                                   .StringToByteArray())),
                            "signature",
                            "runtimeSignature"
                        }, {
                            new StreamContent(new MemoryStream(updateSigningCertificate.StringToByteArray())),
                            "certificate",
                            "runtimeSigningCertificate.cert"
                        }, {
                            new StreamContent(File.OpenRead(Constants.UpdatePath + "certificateUpdate.xml")),
                            "file",
                            "certificateUpdate.xml"
                        }, {
                            new StreamContent(File.OpenRead(Constants.UpdatePath + "RestartRuntime.exe")),
                            "file",
                            "RestartRuntime.exe"
                        }
                    };
                } else {
                    // In the older format, the signature travels in the query string, and the body
                    // is just the setup executable.
                    parameters += $"&signature={updateSignature}";
                    content = new StreamContent(File.OpenRead(Constants
                                                                  .UpdatePath +
                                                              "ObdenixRuntimeSetup.exe"));
                }

                // Disposing the request also disposes its content, which closes the file streams
                // that File.OpenRead opened above.
                using (HttpRequestMessage req =
                       new HttpRequestMessage {
                           RequestUri =
                               new Uri(device.GetBaseUri(false, true)
                                             ?.ToString() +
                                       "Runtime/" + parameters),
                           Content = content, Method = HttpMethod.Put
                       }) {
                    // The authorization header is fetched per request from the device, unlike
                    // GetHostnameAsync, which builds Basic credentials from its arguments.
                    req.Headers.Authorization =
                        await device.GetAuthorizationHeaderValueAsync(cancellationToken)
                                    .ConfigureAwait(false);
                    using (HttpResponseMessage
                           response = await HttpClientSingleton.Instance
                                                               .SendAsync(req,
                                                                           cancellationToken)
                                                               .ConfigureAwait(false)) {
                        // On a failed status, the body is read to add detail to the message. The
                        // body is buffered into a byte array, then read as text from a fresh
                        // stream.
                        if (!response.IsSuccessStatusCode) {
                            string errorMessage = null;
                            try {
                                using (MemoryStream contentStream = new MemoryStream()) {
                                    await response.Content.CopyToAsync(contentStream);
                                    using (MemoryStream contentCopyStream =
                                           new
                                               MemoryStream(contentStream.ToArray())) {
                                        using (StreamReader reader =
                                               new StreamReader(contentCopyStream)) {
                                            string message = reader.ReadToEnd();
                                            // A JSON body contributes its "error" property. Any
                                            // other body, or JSON without that property, is
                                            // appended as raw text.
                                            try {
                                                JObject json =
                                                    JsonConvert
                                                        .DeserializeObject<JObject>(message);
                                                errorMessage =
                                                    " - " + json["error"].ToString();
                                            } catch {
                                                errorMessage = " - " + message;
                                            }
                                        }
                                    }
                                }
                            } catch { }

                            throw new
                                MessageException(ResourcesHelper
                                                     .GetValue("DeviceHelper_Device_0_WasNotUpdatedDueToAnError_",
                                                               device.Name) +
                                                 errorMessage);
                        }
                    }
                }
            } else if (device.MainConnectionType ==
                       ObdenixDeviceConnectionTypes.AzureServiceBus)
            {
                // The broker request carries only the package URL for the branch, not the staged
                // files. This path does not check for files under Constants.UpdatePath.
                await MessageBrokerService
                      .SendRequestAsync(device, "StartRuntimeUpdate",
                                        cancellationToken,
                                        new Dictionary<string, object> {
                                            {
                                                "updateFileUrl",
                                                Constants.GetUpdatePackageUri(branch)
                                            }
                                        })
                      .ConfigureAwait(false);
            } else {
                // Connection types other than Http and AzureServiceBus cannot be updated, so the
                // device is reported as not connected.
                throw new MessageException(ResourcesHelper
                                               .GetValue("DeviceHelper_DeviceNotConnected_0_",
                                                         device.Name));
            }
        }

        /// <summary>
        /// Reads update metadata from the signature XML. Version, Date and Hash are taken from the
        /// first child element of the root, while Signature and SigningCertificate are direct
        /// children of the root. Signature is required, and SigningCertificate falls back to an
        /// empty string. Any exception makes every out value empty and returns false.
        /// </summary>
        private static bool ReadDataFromUpdateXml(string xmlPath,
                                                  out string version,
                                                  out string date,
                                                  out string hash,
                                                  out string signature,
                                                  out string signingCertificate)
        {
            try {
                XDocument document = XDocument.Load(xmlPath);
                if (document.Root == null) {
                    throw new
                        XmlException(ResourcesHelper
                                         .GetValue("DeviceHelper_TheXMLFileContainingTheUpdateInformationIsNotValid_TheRootEl"));
                }

                // First() takes only the first child of the root. If that child has no Version
                // element, Value is read on null, and the catch below turns the failure into a
                // false result.
                version =
                    document.Root.Elements()
                            .Select(x => x.Element("Version"))
                            .First()
                            .Value;
                date = document.Root.Elements()
                               .Select(x => x.Element("Date"))
                               .First()
                               .Value;
                hash = document.Root.Elements()
                               .Select(x => x.Element("Hash"))
                               .First()
                               .Value;
                // If Signature is missing, this throws, which makes the whole read fail. A missing
                // SigningCertificate, by contrast, becomes an empty string.
                signature = document.Root.Element("Signature")
                                    .Value;
                signingCertificate = document.Root.Element("SigningCertificate")?.Value ??
                                     string.Empty;

                return true;
            } catch (Exception) {
                // The out parameters must be assigned on every path, so the failure path clears
                // them all together.
                version = date = hash = signature = signingCertificate = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Clears the manual update files from the temporary directory.
        /// </summary>
        internal static void
            ClearManualUpdateFiles()
        {
            // The delete is recursive. A missing directory is skipped, so calling this twice is
            // harmless.
            if (Directory.Exists(Constants.UpdatePath)) {
                Directory.Delete(Constants.UpdatePath, true);
            }
        }

        /// <summary>
        /// Gets the availability of a device.
        /// </summary>
        public static async Task<bool> GetDeviceAvailabilityAsync(ObdenixDevice device, ObdenixHubInfo hubInfo)
        {
            // HTTP devices are checked with ICMP ping. Every other connection type falls through
            // to a message-broker connection check with the device's stored credentials.
            if (device.MainConnectionType == ObdenixDeviceConnectionTypes.Http) {
                try {
                    // A user setting decides whether the device's name or its address is pinged.
                    string address = SettingsHelper.ReadUseHostnames()
                                         ? device.Name
                                         : device.Address;
                    using Ping ping = new Ping();
                    // Ping.Send blocks, so the loop runs on the thread pool. The Ping is disposed
                    // when the try block ends, after the awaited result returns.
                    return await Task.Run(async () =>
                                          {
                                              PingReply response = ping.Send(address);
                                              // One initial ping plus up to five retries, so at
                                              // most six attempts. Retrying continues only while
                                              // the reply is TimedOut.
                                              for (int i = 0;
                                                   response.Status == IPStatus.TimedOut && i <
                                                   5;
                                                   i++)
                                              {
                                                  response = ping.Send(address);
                                              }

                                              // Any status other than TimedOut counts as
                                              // available, not only Success.
                                              if (response.Status != IPStatus.TimedOut) {
                                                  return true;
                                              }

                                              return false;
                                          })
                                     .ConfigureAwait(false);
                } catch {
                    // Exceptions from Ping, such as a name that cannot be resolved, are reported
                    // as unavailable rather than thrown.
                    return false;
                }
            }

            try {
                // Availability here means CheckConnectionAsync completed without throwing. Its
                // result value is not used.
                await MessageBrokerService
                      .CheckConnectionAsync(device, device.Username, device.Password, hubInfo)
                      .ConfigureAwait(false);
            } catch {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the device's hostname with the username and password supplied by the caller, not
        /// the device's stored authorization.
        /// </summary>
        public static async Task<string> GetHostnameAsync(ObdenixDevice device,
                                                          string username,
                                                          string password,
                                                          CancellationToken cancellationToken)
        {
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus) {
                using (HttpRequestMessage request =
                       new HttpRequestMessage(HttpMethod.Get,
                                              device.GetBaseUri()
                                                    ?.ToString() +
                                              "api/hostname")) {
                    // Builds a Basic header from "username:password", encoded as ASCII and then
                    // Base64.
                    request.Headers.Authorization =
                        new AuthenticationHeaderValue("Basic",
                                                      Convert
                                                          .ToBase64String(Encoding.ASCII
                                                                                   .GetBytes(username +
                                                                                         ":" +
                                                                                         password)));
                    using (HttpResponseMessage
                           response =
                               await
                                   HttpClientSingleton.Instance.SendProxyAwareAsync(request,
                                       cancellationToken)
                                                      .ConfigureAwait(false)) {
                        // Only 404 maps to null. Any other status, including other errors, returns
                        // the response body as the hostname text.
                        if (response.StatusCode != HttpStatusCode.NotFound) {
                            return await response.Content.ReadAsStringAsync()
                                                 .ConfigureAwait(false);
                        }

                        return null;
                    }
                }
            } else {
                // Non-HTTP devices get the hostname as a typed string from the broker.
                return await MessageBrokerService
                             .SendRequestAsync<string>(device, "ApiGetHostname",
                                                       cancellationToken)
                             .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Every value of -1 means the argument is left out of the request. For example,
        /// orientation 90 with the other defaults sends restart=True and orientation=90 only.
        /// </summary>
        internal static async Task SetDisplayInformationAsync(ObdenixDevice device,
                                                              CancellationToken cancellationToken,
                                                              int orientation = -1,
                                                              int width = -1,
                                                              int height = -1,
                                                              bool restart = true)
        {
            // The restart flag is always sent, as "True" or "False".
            Dictionary<string, string> parameters =
                new Dictionary<string, string> {
                    { "restart", restart.ToString(CultureInfo.InvariantCulture) }
                };
            if (orientation != -1) {
                parameters.Add("orientation",
                               orientation.ToString(CultureInfo.InvariantCulture));
            }

            if (width != -1) {
                parameters.Add("width", width.ToString(CultureInfo.InvariantCulture));
            }

            if (height != -1) {
                parameters.Add("height", height.ToString(CultureInfo.InvariantCulture));
            }

            // The same parameter set is used for both transports. For the broker it is copied into
            // an object-valued dictionary, and the command name takes the place of the URL path.
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus) {
                await RestHelper.PutAsync(device
                                              .GetBaseUri()
                                              ?.ToString() + "api/display",
                                          parameters,
                                          null, null, cancellationToken: cancellationToken,
                                          authenticationHeaderValue:
                                          await device
                                              .GetAuthorizationHeaderValueAsync(cancellationToken)
                                              .ConfigureAwait(false))
                                .ConfigureAwait(false);
            } else {
                await MessageBrokerService.SendRequestAsync(device,
                                                            "ApiDisplay",
                                                            cancellationToken,
                                                            parameters.ToDictionary(kvp => kvp.Key,
                                                                kvp => (object)kvp.Value))
                                          .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Over HTTP, RestHelper deserializes the response directly. Over the broker, a JSON string
        /// comes back and is parsed below.
        /// </summary>
        public static async Task<object> GetDisplayResolutionAsync(this ObdenixDevice device,
                                                                          CancellationToken cancellationToken)
        {
            // Assigned only on the broker path, because the HTTP path returns before reaching the
            // final line.
            string json;
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus) {
                return await RestHelper.GetAsync<object>(device.GetBaseUri() +
                                                                "api/displayResolution",
                                                                null, null, cancellationToken: cancellationToken,
                                                                authenticationHeaderValue:
                                                                await
                                                                    device
                                                                        .GetAuthorizationHeaderValueAsync(cancellationToken)
                                                                        .ConfigureAwait(false))
                                       .ConfigureAwait(false);
            } else {
                json = await MessageBrokerService.SendRequestAsync<string>(device,
                                                                "ApiGetDisplayResolution",
                                                                cancellationToken)
                                                 .ConfigureAwait(false);
            }

            // With object as the target type, Json.NET returns a JToken, such as a JObject, rather
            // than a specific model type.
            return JsonConvert.DeserializeObject<object>(json);
        }

        /// <summary>
        /// All three values are always sent, formatted with the invariant culture so the numbers
        /// are plain digits in any locale.
        /// </summary>
        internal static async Task SetDisplayResolutionAsync(this ObdenixDevice device,
                                                             CancellationToken cancellationToken,
                                                             uint width,
                                                             uint height,
                                                             uint refreshRate)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string> {
                { "width", width.ToString(CultureInfo.InvariantCulture) },
                { "height", height.ToString(CultureInfo.InvariantCulture) },
                { "refreshRate", refreshRate.ToString(CultureInfo.InvariantCulture) }
            };

            // Uses the same transport split as SetDisplayInformationAsync, with the
            // displayResolution endpoint or the ApiDisplayResolution command.
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus) {
                await RestHelper.PutAsync(device
                                              .GetBaseUri()
                                              ?.ToString() + "api/displayResolution",
                                          parameters,
                                          null, null, cancellationToken: cancellationToken,
                                          authenticationHeaderValue:
                                          await device
                                              .GetAuthorizationHeaderValueAsync(cancellationToken)
                                              .ConfigureAwait(false))
                                .ConfigureAwait(false);
            } else {
                await MessageBrokerService.SendRequestAsync(device,
                                                            "ApiDisplayResolution",
                                                            cancellationToken,
                                                            parameters.ToDictionary(kvp => kvp.Key,
                                                                kvp => (object)kvp.Value))
                                          .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Mirrors GetDisplayResolutionAsync. HTTP results come back already deserialized, and
        /// broker results are parsed from a JSON string.
        /// </summary>
        public static async Task<object> GetDebugModeAsync(ObdenixDevice device, CancellationToken cancellationToken)
        {
            string json;
            if (device.MainConnectionType != ObdenixDeviceConnectionTypes.AzureServiceBus) {
                return await RestHelper.GetAsync<object>(device.GetBaseUri() + "api/debugmode",
                                                                null, null, cancellationToken: cancellationToken,
                                                                authenticationHeaderValue:
                                                                await
                                                                    device
                                                                        .GetAuthorizationHeaderValueAsync(cancellationToken)
                                                                        .ConfigureAwait(false))
                                       .ConfigureAwait(false);
            } else {
                json = await MessageBrokerService.SendRequestAsync<string>(device,
                                                                "ApiGetDebugMode",
                                                                cancellationToken)
                                                 .ConfigureAwait(false);
            }

            // Reached only on the broker path, so json is always assigned here.
            return JsonConvert.DeserializeObject<object>(json);
        }
    }
}
