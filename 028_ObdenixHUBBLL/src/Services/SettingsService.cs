/*
 * Reads and writes hub settings kept in the database and pushes saved changes out to running
 * components. GetSettingsAsync builds one response that joins all stored settings with live state:
 * MQTT server status, box update availability, the evaluated license, host name and external hub
 * endpoints. SaveAsync either deletes a setting by name or validates and stores a new or edited
 * value, then applies follow-up actions chosen by setting name, such as restarting the MQTT
 * server, moving file storage or pruning file versions. ValidatePath and PathsReferToSameFolder
 * guard folder settings so that only a missing folder, an empty folder or the current folder is
 * accepted. The public methods catch exceptions, log them and return an error ResponseResult.
 */
using Microsoft.Data.SqlClient;
using Obdenix.HUB.BLL.Abstractions;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BLL.DTO.Response.Licensing;
using Obdenix.HUB.BLL.Helpers;
using Obdenix.HUB.BLL.DTO.Request.Settings;
using Obdenix.HUB.BLL.Licensing;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.Common.Helpers;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using System.Net;
using Microsoft.EntityFrameworkCore;

namespace Obdenix.HUB.BLL.Services
{
    /// <summary>
    /// Besides the injected services, it writes to the static ExternalHubAddressHelper and
    /// ObdenixBoxesPool, so a saved change is seen process-wide and not only by this instance.
    /// </summary>
    public class SettingsService : ISettingsService
    {
        private readonly IObdenixHUBDatabase _obdenixDatabase;
        private readonly ILicenseKeyService _licenseKeyService;
        private readonly IFlowManagementService _flowManagementService;
        private readonly IFileManagementStorageService _fileManagementStorageService;
        private readonly IFileManagementService _fileManagementService;
        private readonly BoxUpdateProcessor _boxUpdateProcessor;
        /// <summary>
        /// Null when the injected IBoxService is not a BoxService; ForceHttps and
        /// UseDeviceHostnames are then saved without updating the box connection or the pool.
        /// </summary>
        private readonly BoxService? _boxService;
        /// <summary>
        /// Null when no exchange service is supplied; MqttDataExchange settings are then stored
        /// without connecting or disconnecting anything.
        /// </summary>
        private readonly IMqttDataExchangeService? _mqttDataExchangeService;

        public SettingsService(IObdenixHUBDatabase obdenixDatabase,
            ILicenseKeyService licenseKeyService,
            IFlowManagementService flowManagementService,
            BoxUpdateProcessor boxUpdateProcessor,
            IBoxService boxService,
            IFileManagementStorageService fileManagementStorageService,
            IFileManagementService fileManagementService,
            IMqttDataExchangeService? mqttDataExchangeService = null)
        {
            _obdenixDatabase = obdenixDatabase;
            _licenseKeyService = licenseKeyService;
            _flowManagementService = flowManagementService;
            _boxUpdateProcessor = boxUpdateProcessor;
            // The `as` cast yields null instead of throwing when the implementation is a different
            // type.
            _boxService = boxService as BoxService;
            _fileManagementStorageService = fileManagementStorageService;
            _fileManagementService = fileManagementService;
            _mqttDataExchangeService = mqttDataExchangeService;
        }

        public async Task<ResponseResult> GetSettingsAsync(IMqttHubServer mqttHubServer)
        {
            try
            {
                var response = new SettingResponse()
                {
                    Settings = (await _obdenixDatabase.Settings.GetAllAsync())
                        .Select(p => { return new SettingItemResponse(p); }).ToList()
                };
                response.MQTTState = new MQTTStateResponse(mqttHubServer.IsRunning, mqttHubServer.ErrorMessage);
                response.BoxUpdateAvailableVersion = _boxUpdateProcessor.AvailableBoxVersionDisplayString;
                response.IsDownloadingBoxUpdateFile = _boxUpdateProcessor.IsDownloadingUpdateFile;
                response.MaxUpdateFileUploadSizeBytes = UploadSizeLimitProvider.MaxAllowedContentLength;

                // When no "LicenseKey" row exists, licenseKey is null and GetEffectiveLicenseAsync
                // decides which license applies.
                var licenseKeySetting = await _obdenixDatabase.Settings
                    .GetSingleOrDefaultAsync(x => x.SettingName == "LicenseKey");
                var licenseKey = licenseKeySetting?.SettingValue;
                var license = await _licenseKeyService.GetEffectiveLicenseAsync(licenseKey);
                // DaysUntilExpiration uses TimeSpan.Days, which truncates: an expiration later
                // today gives 0, one at midnight ten days ahead gives 10, and yesterday gives -1.
                response.License = new LicenseResponse
                {
                    LicenseKey = licenseKey,
                    ExpirationDate = license.ExpirationDate,
                    DaysUntilExpiration = (license.ExpirationDate - DateTime.Today).Days,
                    LicenseType = license.LicenseType,
                    IsValid = license.IsValid,
                    HubFlows = license.HubFlows,
                    ObdenixLinks = license.ObdenixLinks,
                    ObdenixLinkUsers = license.ObdenixLinkUsers,
                    Overrun = await HubLicenseAllowance.EvaluateAsync(_obdenixDatabase, license)
                };

                response.HostName = Dns.GetHostName();
                response.HubEndpoints = ExternalHubAddressHelper.Endpoints
                    .Select(endpoint =>
                    {
                        return new HubEndpointResponse
                        {
                            Name = endpoint.Name,
                            Url = endpoint.Url,
                            Scheme = endpoint.Scheme,
                            Port = endpoint.Port
                        };
                    })
                    .ToList();
                response.DefaultEndpoint = ExternalHubAddressHelper.DefaultEndpoint;
                // Resolve reflects ConfiguredValue, which SaveAsync updates whenever
                // ExternalHubUrl is saved or deleted.
                response.IsDefaultEndpointConfigured = ExternalHubAddressHelper.Resolve().IsConfigured;

                return new ResponseResult<SettingResponse>(null, null, response);
            }
            catch (Exception ex)
            {
                // A failure in any step, including the license lookup, discards the partly built
                // response.
                Log.Error(ex, ex.Message);
                return new ResponseResult(ResourcesHelper.GetValue("SettingsControllerHandler_GettingSettingsListIsFailed"));
            }
        }

        /// <summary>
        /// Returns the currently available box update version (format <c>major.minor.revision</c>) if update
        /// package is available.
        /// </summary>
        public ResponseResult GetBoxUpdateAvailableVersion()
        {
            try
            {
                return new ResponseResult<string>(null, null, _boxUpdateProcessor.AvailableBoxVersionDisplayString);
            }
            catch (Exception ex)
            {
                Log.Error(ex,  ex.Message);
                return new ResponseResult("Could not read the available update version for boxes.");
            }
        }

        public async Task<ResponseResult> SaveAsync(SettingSaveRequest settingSaveParams,
            IMqttHubServer mqttHubServer)
        {
            try
            {
                // Deletion looks up the row by Name, not OriginalName.
                if (settingSaveParams.IsDeleting)
                {
                    var setting = await _obdenixDatabase.Settings.FirstOrDefaultAsync(p =>
                        p.SettingName == settingSaveParams.Name);
                    if (setting != null)
                    {
                        _obdenixDatabase.Settings.Remove(setting);
                        // The in-memory resets run only after the delete is saved, so a failed
                        // save leaves them untouched.
                        await _obdenixDatabase.SaveChangesAsync();
                        if (setting.SettingName == "ExternalHubUrl")
                        {
                            // Keeps the helper's in-memory value in step with the deleted row.
                            ExternalHubAddressHelper.ConfiguredValue = null;
                        }
                        if (setting.SettingName == "BoxUpdatePackageFolder")
                        {
                            _boxUpdateProcessor.Reset();
                        }
                        return new ResponseResult<bool>(null, null, true);
                    }
                    return new ResponseResult(ResourcesHelper.GetValue("SettingsControllerHandler_TheSettingCouldNotBeFound"));
                }

                var updatedSetting = new Setting();
                var existingSettings = (await _obdenixDatabase.Settings.GetAllAsync()).ToList();
                // Rejects a Name already used by another row. Example: renaming "A" to "B" while
                // "B" exists fails; saving "A" with OriginalName "A" passes because the match is
                // its own row.
                if (existingSettings.Where(p => p.SettingName == settingSaveParams.Name && p.SettingName != settingSaveParams.OriginalName).ToList().Count > 0)
                {
                    return new ResponseResult(ResourcesHelper.GetValue("SettingsControllerHandler_ThereIsAlreadyExistsSettingWithThisName"));
                }
                // previousSettingValue is set only for FileStorageRoot and drives the storage move
                // after saving; previousStorageLimit stays 0 unless FileStorageVersionLimit is
                // edited.
                string? previousSettingValue = null;
                int previousStorageLimit = 0;

                // Edits change only SettingValue; the row keeps the name given by OriginalName.
                if (!settingSaveParams.IsNew)
                {
                    updatedSetting = await _obdenixDatabase.Settings.FirstOrDefaultAsync(p =>
                        p.SettingName == settingSaveParams.OriginalName);
                    // Only digits are accepted, so "-5" and "+5" are rejected. An empty value
                    // is rejected as well.
                    if (updatedSetting.SettingType == "Integer" &&
                        (string.IsNullOrEmpty(settingSaveParams.Value) || !settingSaveParams.Value.All(char.IsDigit)))
                    {
                        return new ResponseResult(
                            ResourcesHelper.GetValue("SettingsControllerHandler_TheSettingValueShouldBeIntegerNumber"));
                    }
                    // The value must parse as a double using the current culture and be strictly
                    // positive: "0" and "-1.5" are rejected, "2.5" is accepted.
                    if (updatedSetting.SettingType == "Float" &&
                        (!double.TryParse(settingSaveParams.Value, out double value) || value <= 0))
                    {
                        return new ResponseResult(
                            ResourcesHelper.GetValue("SettingsControllerHandler_TheSettingValueShouldBeFloatNumber"));
                    }
                    if (updatedSetting.SettingName == "FileStorageRoot")
                    {
                        previousSettingValue = updatedSetting.SettingValue;


                        // Only a backslash is checked. "Data" becomes "Data\", and since it is
                        // relative it is then joined onto the application base directory; that
                        // absolute form is what gets stored.
                        if (!settingSaveParams.Value.EndsWith("\\"))
                        {
                            settingSaveParams.Value = settingSaveParams.Value + "\\";
                        }
                        var storageRoot = settingSaveParams.Value;

                        if (!Path.IsPathFullyQualified(settingSaveParams.Value))
                        {
                            storageRoot = Path.Join(AppDomain.CurrentDomain.BaseDirectory, storageRoot);
                            settingSaveParams.Value = storageRoot;
                        }

                        // Passing the stored value lets a resubmitted current folder pass even
                        // when it holds files.
                        if (!ValidatePath(storageRoot, previousSettingValue))
                        {
                            return new ResponseResult(ResourcesHelper.GetValue("SettingsControllerHandler_InvalidPath"));
                        }
                    }
                    if (updatedSetting.SettingName == "HubFlowFolder")
                    {
                        if (!Path.IsPathFullyQualified(settingSaveParams.Value))
                        {
                            // Unlike FileStorageRoot, this goes through GetFullPath, so ".."
                            // segments are collapsed and no trailing separator is added.
                            settingSaveParams.Value = Path.GetFullPath(Path.Join(AppDomain.CurrentDomain.BaseDirectory, settingSaveParams.Value));
                        }

                        if (!ValidatePath(settingSaveParams.Value, updatedSetting.SettingValue))
                        {
                            return new ResponseResult(ResourcesHelper.GetValue("SettingsControllerHandler_InvalidPath"));
                        }
                    }
                    if (updatedSetting.SettingName == "BoxUpdatePackageFolder")
                    {
                        // Only a blank value is rejected; the folder itself is not checked.
                        if (string.IsNullOrWhiteSpace(settingSaveParams.Value))
                        {
                            return new ResponseResult(ResourcesHelper.GetValue("SettingsControllerHandler_InvalidPath"));
                        }
                    }
                    if (updatedSetting.SettingName == "ExternalHubUrl")
                    {
                        // Trimmed first; an empty value is allowed and stored, any other value
                        // must parse as a hub address.
                        settingSaveParams.Value = settingSaveParams.Value?.Trim() ?? string.Empty;
                        if (!string.IsNullOrEmpty(settingSaveParams.Value) &&
                            !ExternalHubAddressHelper.TryParse(settingSaveParams.Value, out _))
                        {
                            return new ResponseResult(
                                ResourcesHelper.GetValue("SettingsControllerHandler_InvalidExternalHubUrl"));
                        }
                    }

                    if (updatedSetting.SettingName == "FileStorageVersionLimit")
                    {
                        // The old limit is read before it is overwritten, for the pruning
                        // comparison after the save; a stored value that is not an integer throws
                        // here and ends in the generic save error.
                        previousStorageLimit = int.Parse(updatedSetting.SettingValue);
                    }

                    updatedSetting.SettingValue = settingSaveParams.Value;
                }
                else
                {
                    // New settings are always PlainText, so none of the type or name-specific
                    // checks above apply to them.
                    updatedSetting.SettingName = settingSaveParams.Name;
                    updatedSetting.SettingValue = settingSaveParams.Value;
                    updatedSetting.SettingType = "PlainText";

                    _obdenixDatabase.Settings.Add(updatedSetting);
                }

                // Everything below runs after the value is committed; if a later step throws, the
                // caller gets an error although the new value is already stored.
                await _obdenixDatabase.SaveChangesAsync();

                if (updatedSetting.SettingName == "ExternalHubUrl")
                {
                    ExternalHubAddressHelper.ConfiguredValue = updatedSetting.SettingValue;
                }

                if (updatedSetting.SettingName == "BoxUpdatePackageFolder")
                {
                    _boxUpdateProcessor.Reset();
                }

                if (updatedSetting.SettingName == "BoxScreenshotUpdateTimeInMinutes")
                {
                    ObdenixBoxesPool.ResetBoxesScreenshotUpdateTimer();
                }

                if (updatedSetting.SettingName == "MQTTServerEnabled")
                {
                    // Only the exact value "Yes" enables the server; any other value disables it.
                    mqttHubServer.IsServerEnabled = updatedSetting.SettingValue == "Yes";
                    // StartServerAsync is called whether enabling or disabling, and flow
                    // management is then told the resulting state.
                    await mqttHubServer.StartServerAsync();

                    _flowManagementService.FlowManagementHostedService.SetMqttState(mqttHubServer.IsServerEnabled);
                }

                if (updatedSetting.SettingName.StartsWith("MqttDataExchange") && _mqttDataExchangeService != null)
                {
                    // Settings are reread because the saved row may be another MqttDataExchange
                    // setting; whatever row changed, the connection follows
                    // MqttDataExchangeEnabled, so editing a related setting while enabled calls
                    // ConnectAsync again.
                    var allSettings = (await _obdenixDatabase.Settings.GetAllAsync()).ToList();
                    var enabledSetting = allSettings.FirstOrDefault(s => s.SettingName == "MqttDataExchangeEnabled");
                    if (enabledSetting?.SettingValue == "Yes")
                        await _mqttDataExchangeService.ConnectAsync();
                    else
                        await _mqttDataExchangeService.DisconnectAsync();
                }

                if (updatedSetting.SettingName == "MQTTServerPort")
                {
                    // int.Parse throws on a non-numeric or out-of-range value such as
                    // "99999999999"; by then the row is saved and the catch reports a save error.
                    var newPort = int.Parse(updatedSetting.SettingValue);
                    await mqttHubServer.StartServerAsync(newPort);

                    _flowManagementService.FlowManagementHostedService.SetMqttBrokerPort(newPort);
                }

                if (updatedSetting.SettingName == "HubFlowFolder")
                {
                    await _flowManagementService.UpdateFlowFolderAsync(updatedSetting.SettingValue).ConfigureAwait(false);
                }

                // previousSettingValue is non-null only on the edit path, so a newly added
                // FileStorageRoot row moves nothing.
                if (updatedSetting.SettingName == "FileStorageRoot" && previousSettingValue != null)
                {
                    _fileManagementStorageService.MoveFileStorageAsync(previousSettingValue,
                        updatedSetting.SettingValue);
                }

                if (updatedSetting.SettingName == "FileStorageVersionLimit")
                {
                    var newLimit = int.Parse(updatedSetting.SettingValue);
                    // Prunes only when the limit becomes stricter. Examples: 5 to 3 prunes, 0 to 4
                    // prunes, 3 to 5 does not, and any change to 0 does not.
                    if ((newLimit > 0 && newLimit < previousStorageLimit) ||
                        (previousStorageLimit == 0 && newLimit > 0))
                    {
                        await DeleteLimitExceedingVersions();
                    }
                }

                if (updatedSetting.SettingName == "ForceHttps" && _boxService != null)
                {
                    // The box connection and the shared pool are both updated so they stay
                    // consistent.
                    _boxService.ObdenixBoxConnection.ForceHttps = updatedSetting.SettingValue == "Yes";
                    ObdenixBoxesPool.SetForceHttps(updatedSetting.SettingValue == "Yes");
                }

                if (updatedSetting.SettingName == "UseDeviceHostnames" && _boxService != null)
                {
                    _boxService.ObdenixBoxConnection.UseDeviceHostnames = updatedSetting.SettingValue == "Yes";
                    ObdenixBoxesPool.SetUseDeviceHostnames(updatedSetting.SettingValue == "Yes");
                }

                return new ResponseResult<bool>(null, null, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);

                return new ResponseResult(ResourcesHelper.GetValue("SettingsControllerHandler_ThereWasAnErrorOnSavingSetting"));
            }
        }

        private bool ValidatePath(string path, string? currentValue = null)
        {
            // Resubmitting the current folder, even in another spelling, is accepted without
            // inspecting its contents.
            if (!string.IsNullOrWhiteSpace(currentValue) && PathsReferToSameFolder(path, currentValue))
            {
                return true;
            }

            var folder = new DirectoryInfo(path);

            // A folder that does not exist yet is accepted.
            if (!folder.Exists)
            {
                return true;
            }

            // An existing folder is accepted only when it has no files and no subfolders.
            return folder.GetFileSystemInfos().Length == 0;
        }

        /// <summary>
        /// Whether the two paths refer to the same folder. The trailing separator and casing
        /// are ignored, as the submitted value may look different, in which case an existing
        /// folder must also count as an acceptable value.
        /// </summary>
        private static bool PathsReferToSameFolder(string a, string b)
        {
            // GetFullPath throws on malformed paths; that case counts as a different folder, so
            // ValidatePath goes on to inspect the submitted path itself.
            try
            {
                // Full paths are compared after trimming trailing separators and ignoring case, so
                // "C:\Data\" and "c:\data" match.
                return string.Equals(
                    Path.GetFullPath(a).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                    Path.GetFullPath(b).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                    StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        private async Task DeleteLimitExceedingVersions()
        {
            try
            {
                var allFileManagementBlobHeads = await _obdenixDatabase.FileManagementBlobHeadRepository.GetAllAsync();
                // Directory heads are skipped; each file head is handed to the file management
                // service, which removes its versions beyond the limit.
                foreach (var fileManagementBlobHead in allFileManagementBlobHeads
                             .Where(h => h.IsDirectory == false))
                {
                    await _fileManagementService.DeleteLimitExceedingVersions(fileManagementBlobHead);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so SaveAsync still reports success when
                // pruning fails.
                Log.Error(ex, ex.Message);
            }
        }
    }
}
