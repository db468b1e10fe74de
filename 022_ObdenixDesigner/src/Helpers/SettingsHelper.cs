/*
 * Wraps the application's per-user settings store in typed read and save helpers, and prepares
 * that store at startup. InitializeConfigurationSettings is meant to run before the other helpers.
 * It first moves a user.config left in an older per-user folder to the current path. It then
 * checks that the file and the settings load, and finally merges values from an installer.flags
 * file next to the executable. Most setters assign a property on the shared Settings.Default
 * instance and save it at once; most readers return the stored value, some clamping it or falling
 * back to a default. Device lists, saved blocks and script tabs are each packed into one string
 * setting as delimited text, Base64 JSON or plain JSON.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Network.Http;
using Obdenix.BuildingBlocks;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Versioning;
using Obdenix.Designer.Properties;

namespace Obdenix.Designer.Helpers;

/// <summary>
/// Every member works on the single Settings.Default instance, so a Save from any helper also
/// writes values that other helpers set without saving, such as the debug flags further down.
/// </summary>
internal static class SettingsHelper
{
    /// <summary>
    /// The steps run in a fixed order: migration, file probe, settings load check, then installer
    /// flags. This order lets the flags land in the migrated file instead of being overwritten when
    /// the old file is copied over it.
    /// </summary>
    public static void InitializeConfigurationSettings()
    {
        // Only a ConfigurationErrorsException, raised when the settings file can't be parsed,
        // leads to the recovery below. Any other exception is swallowed by the last catch, and the
        // rest of this block is skipped; for example, ReadAllText throws when no user.config
        // exists yet.
        try
        {
            // The roaming-and-local user level resolves to the local per-user user.config, which
            // both the migration and the probe work on.
            var currentConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);

            // Transfer the user.config from the old path to the new one if necessary (new path of Visual Studio "Publish")
            TryMoveConfigFromOldPathToNew(currentConfig);

            // Try to open the current config file to check for suspicious contents
            File.ReadAllText(currentConfig.FilePath);

            // Perform a quick check if the settings are working
            _ = Settings.Default.WindowWidth;

            // After TryMoveConfigFromOldPathToNew: merges installer-written flags into the user settings
            ApplyInstallerFlagsOnce();
        }
        catch (ConfigurationErrorsException ex)
        {
            // Declared outside the inner try so the fallback message can still name the file when
            // the deletion fails.
            string fileName = null;

            // An exception thrown inside these inner catch clauses isn't caught by the outer
            // clauses of the same try, so both MessageException paths leave this method and reach
            // the caller.
            try
            {
                var currentConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                // When there is no file to delete, nothing is thrown and the method returns
                // normally without reporting the load error.
                if (currentConfig?.HasFile == true)
                {
                    fileName = currentConfig.FilePath;

                    // Removing the unreadable file lets the next start fall back to default
                    // settings; the user is told through the MessageException that follows.
                    File.Delete(fileName);

                    throw new MessageException(ResourcesHelper.GetValue("SettingsHelper_Couldn_tLoadTheCurrentUserSettings_BecauseTheSettingsFileMig"));
                }
            }
            catch (MessageException)
            {
                // Rethrown unchanged so the generic handler below doesn't replace the deletion
                // message.
                throw;
            }
            catch (Exception)
            {
                // Reached when reopening the configuration or deleting the file fails. The message
                // gets fileName, which is still null if the failure came before the path was read.
                throw new MessageException(ResourcesHelper.GetValue("SettingsHelper_Couldn_tLoadTheCurrentUserSettings_YouMayNeedToCheckOrDelete", fileName));
            }
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// After an update, migrate the user.config from the previous strong-name folder to the current one.
    /// </summary>
    private static void TryMoveConfigFromOldPathToNew(Configuration currentConfig)
    {
        try
        {
            // Reads the flag straight from the configuration section. Its value is the inner XML
            // of the setting's value element, so a stored value element containing true compares
            // equal to "true".
            var currentSection = currentConfig.GetSection("userSettings/Obdenix.Designer.Properties.Settings") as ClientSettingsSection;
            var transferredSetting = currentSection?.Settings.Get("IsConfigFileTransferredFromOldToNewPath");

            if (transferredSetting != null && transferredSetting.Value.ValueXml.InnerXml == "true")
            {
                // Migration already ran on an earlier start, so the old location isn't checked
                // again.
                return;
            }

            string oldPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                             + @"\Wellano_Software_GmbH\Obdenix.Designer.exe_StrongName_tkkanz3rreymszgna0ztlekc2zkgddym\1.0.0.0\user.config";

            // With no old file there is nothing to move. The flag stays unset, so this check
            // repeats on every start until an old file appears or the flag is written.
            if (!File.Exists(oldPath))
            {
                return;
            }

            string newPath = currentConfig.FilePath;

            // An existing file at the current path is copied into a Backup subfolder before it is
            // overwritten. Names carry the local time to the second, so two backups in the same
            // second share one name, and the overwrite flag keeps only the later one.
            if (File.Exists(newPath))
            {
                string backupFolder = Path.Combine(Path.GetDirectoryName(newPath), "Backup");
                if (!Directory.Exists(backupFolder))
                {
                    Directory.CreateDirectory(backupFolder);
                }
                string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                string backupName = $"config_backup_{timestamp}.config";
                string backupPath = Path.Combine(backupFolder, backupName);
                File.Copy(newPath, backupPath, overwrite: true);
            }

            // The target folder may not exist yet on a fresh install, and File.Copy needs it.
            string targetDir = Path.GetDirectoryName(newPath);
            if (!Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }

            // The old file replaces the current one entirely; values saved at the current path
            // before this point survive only in the backup.
            File.Copy(oldPath, newPath, overwrite: true);

            // Re-open the configuration so Reload and Save work on the transferred file
            currentConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);

            // The reopened section reflects the copied file. If it has no settings section, the
            // flag can't be recorded and the old file stays in place, so the whole migration runs
            // again on the next start.
            currentSection = currentConfig.GetSection("userSettings/Obdenix.Designer.Properties.Settings") as ClientSettingsSection;
            if (currentSection == null)
            {
                return;
            }

            // A file copied from the old location may lack this flag. In that case the flag is
            // created as a string setting whose value element holds true.
            var flagElement = currentSection.Settings.Get("IsConfigFileTransferredFromOldToNewPath");
            if (flagElement == null)
            {
                var newFlag = new SettingElement("IsConfigFileTransferredFromOldToNewPath", SettingsSerializeAs.String);
                var doc = new System.Xml.XmlDocument();
                var valueNode = doc.CreateElement("value");
                valueNode.InnerText = "true";
                newFlag.Value.ValueXml = valueNode;
                currentSection.Settings.Add(newFlag);
            }
            else
            {
                flagElement.Value.ValueXml.InnerXml = "true";
            }

            // Modified mode writes only the changed parts, here the flag, back into the copied
            // file.
            currentConfig.Save(ConfigurationSaveMode.Modified);

            // Load transferred values
            Settings.Default.Reload();

            // Back up the old config fully and then delete it
            if (File.Exists(oldPath))
            {
                // The old file is backed up inside its own folder and then deleted, so later
                // starts stop at the File.Exists check even if the flag was somehow lost.
                string oldDir = Path.GetDirectoryName(oldPath);
                string backupFolder = Path.Combine(oldDir, "Backup");
                if (!Directory.Exists(backupFolder))
                {
                    Directory.CreateDirectory(backupFolder);
                }
                string timestampOld = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                string backupNameOld = $"config_backup_{timestampOld}.config";
                string backupPathOld = Path.Combine(backupFolder, backupNameOld);
                File.Copy(oldPath, backupPathOld, overwrite: true);
                File.Delete(oldPath);
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged; startup goes on with whatever file is at the current path.
            LogHelper.Error(ex);
        }
    }

    /// <summary>
    /// Runs after Settings are ready. Does nothing unless <c>installer.flags</c> exists next to the exe.
    /// </summary>
    /// <remarks>
    /// Idempotent: we store a <c>installerFlags.applied</c> marker in LocalAppData with the flags file’s last-write time; if it matches, we skip.
    /// </remarks>
    private static void ApplyInstallerFlagsOnce()
    {
        try
        {
            // The marker lives under the per-user LocalAppData folder, while installer.flags sits
            // beside the executable, so each Windows user applies the same flags once.
            var localAppDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var markerDir = Path.Combine(localAppDir, "Obdenix", "Designer");
            var markerPath = Path.Combine(markerDir, "installerFlags.applied");
            var flagsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "installer.flags");

            if (!File.Exists(flagsPath))
            {
                return;
            }

            // The stamp is the flags file's UTC last-write time in ticks. Any rewrite of the file
            // changes the stamp, and the flags are applied again on the next start.
            var flagsStamp = File.GetLastWriteTimeUtc(flagsPath).Ticks.ToString();

            if (File.Exists(markerPath))
            {
                // Trim lets a marker with a trailing newline still match.
                var alreadyApplied = File.ReadAllText(markerPath).Trim();
                if (string.Equals(alreadyApplied, flagsStamp, StringComparison.Ordinal))
                {
                    return;
                }
            }

            // Each non-blank line is read as a key=value pair; lines are handled in order, so a
            // later line for the same key wins.
            foreach (var line in File.ReadAllLines(flagsPath))
            {
                var trimmed = line.Trim();

                if (string.IsNullOrEmpty(trimmed))
                {
                    continue;
                }

                var idx = trimmed.IndexOf('=');

                // Skips lines with no '=', an empty key or value, or a space right before or after
                // '='. For example, "DisableInternet=true" gives idx 15, key "DisableInternet" and
                // value "true", while "DisableInternet = true" is skipped.
                if (idx <= 0 || idx + 1 >= trimmed.Length || trimmed[idx - 1] == ' ' || trimmed[idx + 1] == ' ')
                {
                    continue;
                }

                var key = trimmed.Substring(0, idx);
                var value = trimmed.Substring(idx + 1);

                // Only this key is recognized and its match ignores case. Any value other than
                // true, in any casing, sets the setting to false.
                if (key.Equals("DisableInternet", StringComparison.OrdinalIgnoreCase))
                {
                    Settings.Default.DisableInternet = value.Equals("true", StringComparison.OrdinalIgnoreCase);
                }
            }

            // Intentionally Save() here so installer-written flags are merged into user config before normal startup continues.
            ((System.Configuration.SettingsBase)Settings.Default).Save();
            // The marker is written only after Save succeeds, so a failed save leaves the flags to
            // be applied again on the next start.
            Directory.CreateDirectory(markerDir);
            File.WriteAllText(markerPath, flagsStamp);
        }
        catch (Exception ex)
        {
            // Failures are logged, and startup continues without the installer flags.
            LogHelper.Error(ex);
        }
    }

    /// <summary>
    /// Null, empty or whitespace paths are ignored, so the previously stored folder is kept.
    /// </summary>
    public static void SaveFileDialogDirectory(string path)
    {
        if (!string.IsNullOrWhiteSpace(path))
        {
            try
            {
                Settings.Default.FileDialogPath = path;
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
    }

    /// <summary>
    /// Uses two levels of joining: each device's values are joined with "#" (second argument
    /// "&amp;hs;"), and the device strings are joined with "|" (second argument "&amp;ts;").
    /// ReadLastDiscoveredDevices splits with the same pairs, so both sides must change together.
    /// </summary>
    public static void SaveLastDiscoveredDevices(IoTDevicePingCollection discoveredDevices)
    {
        if (discoveredDevices != null)
        {
            try
            {
                var values = new System.Collections.Generic.List<string>();
                foreach (var device in discoveredDevices)
                {
                    values.Add(ConvertHelper.Join("#", "&hs;", device.GetValues()));
                }
                Settings.Default.LastDiscoveredDevices = ConvertHelper.Join("|", "&ts;", values.ToArray());
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
    }

    /// <summary>
    /// A blank setting gives an empty collection. If parsing throws partway, the error is logged
    /// and the devices added so far are returned.
    /// </summary>
    public static IoTDevicePingCollection ReadLastDiscoveredDevices()
    {
        string settings = Settings.Default.LastDiscoveredDevices;
        var devices = new IoTDevicePingCollection();
        if (!string.IsNullOrWhiteSpace(settings))
        {
            try
            {
                foreach (string combined in ConvertHelper.Split("|", "&ts;", settings))
                {
                    var values = ConvertHelper.Split("#", "&hs;", combined);
                    var device = new IoTDevicePing();
                    device.SetValues(values);
                    devices.AddOrIgnore(device);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        return devices;
    }

    /// <summary>
    /// Stores only the device name; a null device leaves the previous name in place.
    /// </summary>
    public static void SaveLastSelectedDevice(ObdenixDevice device)
    {
        if (device != null)
        {
            try
            {
                Settings.Default.LastSelectedDevice = device.Name;
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
    }

    /// <summary>
    /// Returns the stored name as is, without checking it against the saved device lists.
    /// </summary>
    public static string? ReadLastSelectedDevice()
    {
        return Settings.Default.LastSelectedDevice;
    }

    /// <summary>
    /// Same two-level "#"/"|" encoding as the discovered-device list, written to its own setting.
    /// </summary>
    public static void SaveObdenixDevices(ObdenixDeviceCollection devices)
    {
        if (devices != null)
        {
            try
            {
                var values = new System.Collections.Generic.List<string>();
                foreach (var device in devices)
                {
                    values.Add(ConvertHelper.Join("#", "&hs;", device.GetValues()));
                }
                Settings.Default.ObdenixDevices = ConvertHelper.Join("|", "&ts;", values.ToArray());
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
    }

    /// <summary>
    /// Mirrors SaveObdenixDevices; a parse failure logs and returns what was read before it.
    /// </summary>
    public static ObdenixDeviceCollection ReadObdenixDevices()
    {
        string settings = Settings.Default.ObdenixDevices;
        var devices = new ObdenixDeviceCollection();
        if (!string.IsNullOrWhiteSpace(settings))
        {
            try
            {
                foreach (string combined in ConvertHelper.Split("|", "&ts;", settings))
                {
                    var values = ConvertHelper.Split("#", "&hs;", combined);
                    var device = new ObdenixDevice();
                    device.SetValues(values);
                    devices.AddOrIgnore(device);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        return devices;
    }

    /// <summary>
    /// Same encoding as the other device lists, in its own setting.
    /// </summary>
    public static void SaveObdenixEdgeDevices(ObdenixEdgeDeviceCollection devices)
    {
        if (devices != null)
        {
            try
            {
                var values = new System.Collections.Generic.List<string>();
                foreach (var device in devices)
                {
                    values.Add(ConvertHelper.Join("#", "&hs;", device.GetValues()));
                }

                Settings.Default.ObdenixEdgeDevices = ConvertHelper.Join("|", "&ts;", values.ToArray());
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
    }

    public static ObdenixEdgeDeviceCollection ReadObdenixEdgeDevices()
    {
        string settings = Settings.Default.ObdenixEdgeDevices;
        var devices = new ObdenixEdgeDeviceCollection();
        // This check allows a whitespace-only value through to the parser, unlike the other two
        // device readers, which test with IsNullOrWhiteSpace.
        if (!string.IsNullOrEmpty(settings))
        {
            try
            {
                foreach (string combined in ConvertHelper.Split("|", "&ts;", settings))
                {
                    var values = ConvertHelper.Split("#", "&hs;", combined);
                    var device = new ObdenixEdgeDevice();
                    device.SetValues(values);
                    devices.AddOrIgnore(device);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        return devices;
    }

    /// <summary>
    /// Writes an exception to the Designer's log, marked with the part it came from (e.g. "ObdenixEdge").
    /// </summary>
    public static void LogException(Exception exception, string source)
    {
        LogHelper.Error(source, exception);
    }

    public static void SaveLastLogTempPath(string tempPath)
    {
        try
        {
            // Null or whitespace is stored as an empty string. The folder isn't checked for
            // existence here, only on read.
            tempPath = tempPath.IsNullOrWhiteSpace() ? string.Empty : tempPath;
            Settings.Default.LastLogTempPath = tempPath;
            Settings.Default.Save();
        }
        catch (Exception ex)
        {
            LogHelper.Error(ex);
        }
    }

    public static string ReadLastLogTempPath()
    {
        try
        {
            var tempPath = Settings.Default.LastLogTempPath;
            // A stored folder that no longer exists, an empty value or any error all fall back to
            // the system temp path.
            if (!tempPath.IsNullOrWhiteSpace() && Directory.Exists(tempPath))
            {
                return tempPath;
            }
        }
        catch (Exception ex)
        {
            LogHelper.Error(ex);
        }

        return Path.GetTempPath();
    }

    /// <summary>
    /// Whitespace-only values are stored as null, and both column values are written and saved
    /// together.
    /// </summary>
    public static void SaveSplittedGridValues(string explorerGridColumnValue, string propertiesGridColumnValue)
    {
        if (explorerGridColumnValue.IsNullOrWhiteSpace())
        {
            explorerGridColumnValue = null;
        }

        if (propertiesGridColumnValue.IsNullOrWhiteSpace())
        {
            propertiesGridColumnValue = null;
        }

        try
        {
            Settings.Default.ExplorerGridColumnValue = explorerGridColumnValue;
            Settings.Default.PropertiesGridColumnValue = propertiesGridColumnValue;
            Settings.Default.Save();
        }
        catch (Exception ex)
        {
            LogHelper.Error(ex);
        }
    }

    /// <summary>
    /// Both outputs start as null, so callers get null both on error and when nothing was stored.
    /// </summary>
    public static void ReadSplittedGridValues(out string explorerGridColumnValue, out string propertiesGridColumnValue)
    {
        explorerGridColumnValue = null;
        propertiesGridColumnValue = null;

        try
        {
            var colExplorer = Settings.Default.ExplorerGridColumnValue;
            explorerGridColumnValue = colExplorer.IsNullOrWhiteSpace() ? null : colExplorer;

            var colProperties = Settings.Default.PropertiesGridColumnValue;
            propertiesGridColumnValue = colProperties.IsNullOrWhiteSpace() ? null : colProperties;
        }
        catch (Exception ex)
        {
            LogHelper.Error(ex);
        }
    }

    public static RectN ReadWindowSizeAndPosition()
    {
        try
        {
            double left = Settings.Default.WindowLeft;
            double top = Settings.Default.WindowTop;
            double width = Settings.Default.WindowWidth;
            double height = Settings.Default.WindowHeight;

            // -1 marks an unset value, and that is what SaveWindowSizeAndPosition writes. Values
            // below it are reset in pairs: with left -5 and top 100, both become -1, while width
            // and height pass through unchanged.
            if (left < -1 || top < -1)
            {
                left = top = -1;
            }

            if (width < -1 || height < -1)
            {
                width = height = -1;
            }

            return new RectN(left, top, width, height);
        }
        catch (Exception ex)
        {
            LogHelper.Error(ex);
            // Any read error yields RectN.Minimum instead of the stored bounds.
            return RectN.Minimum;
        }
    }

    /// <summary>
    /// Same rules as ReadWindowSizeAndPosition, applied to the script window's own settings.
    /// </summary>
    public static RectN ReadScriptWindowSizeAndPosition()
    {
        try
        {
            double left = Settings.Default.ScriptWindowLeft;
            double top = Settings.Default.ScriptWindowTop;
            double width = Settings.Default.ScriptWindowWidth;
            double height = Settings.Default.ScriptWindowHeight;

            if (left < -1 || top < -1)
            {
                left = top = -1;
            }

            if (width < -1 || height < -1)
            {
                width = height = -1;
            }

            return new RectN(left, top, width, height);
        }
        catch (Exception ex)
        {
            LogHelper.Error(ex);
            return RectN.Minimum;
        }
    }

    public static void SaveWindowSizeAndPosition(Window window)
    {
        if (window != null)
        {
            double top = -1;
            double left = -1;
            double width = -1;
            double height = -1;

            // Bounds are stored only for a normal window. When the window is minimized or
            // maximized all four values stay -1, and the readers return them unchanged.
            if (window.WindowState == WindowState.Normal)
            {
                top = window.Top;
                left = window.Left;
                width = window.Width;
                height = window.Height;
            }

            try
            {
                Settings.Default.WindowTop = top;
                Settings.Default.WindowLeft = left;
                Settings.Default.WindowWidth = width;
                Settings.Default.WindowHeight = height;
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
    }

    /// <summary>
    /// Same rules as SaveWindowSizeAndPosition, written to the script window's settings.
    /// </summary>
    public static void SaveScriptWindowSizeAndPosition(Window window)
    {
        if (window != null)
        {
            double top = -1;
            double left = -1;
            double width = -1;
            double height = -1;

            if (window.WindowState == WindowState.Normal)
            {
                top = window.Top;
                left = window.Left;
                width = window.Width;
                height = window.Height;
            }

            try
            {
                Settings.Default.ScriptWindowTop = top;
                Settings.Default.ScriptWindowLeft = left;
                Settings.Default.ScriptWindowWidth = width;
                Settings.Default.ScriptWindowHeight = height;
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
    }

    /// <summary>
    /// The foreach casts every child to Expander, so any other child type in the panel throws an
    /// InvalidCastException.
    /// </summary>
    public static void SaveOpendMenuItems(StackPanel controlMenu)
    {
        if (controlMenu != null)
        {
            StringBuilder result = new StringBuilder();

            foreach (Expander exp in controlMenu.Children)
            {
                if (exp.IsExpanded)
                {
                    result.Append(exp.Name + ";");
                }
            }
            Settings.Default.Save();
        }
    }

    /// <summary>
    /// The stored proxy credential is decrypted only when UseProxy is set.
    /// </summary>
    public static HttpClientSettings ReadHttpClientSettings()
    {
        var httpClientSettings = new HttpClientSettings
        {
            UseProxy = ReadUseProxyAuthorization()
        };
        if (httpClientSettings.UseProxy)
        {
            httpClientSettings.ProxyAuthorization = ReadProxyAuthorization();
        }
        // The user agent switches to its internal variant only when CurrentVersion.IsCurrentDebug
        // is true; null counts as false.
        httpClientSettings.UserAgent = CurrentVersion.IsCurrentDebug == true ? "Obdenix Designer Internal" : "Obdenix Designer";
        return httpClientSettings;
    }

    public static void SaveSelectTemplateDialogRunAtStartupOption(bool runAtStartup)
    {
        Settings.Default.SelectTemplateDialogRunAtStartup = runAtStartup;
        Settings.Default.Save();
    }

    public static bool ReadSelectTemplateDialogRunAtStartupOption()
    {
        return Settings.Default.SelectTemplateDialogRunAtStartup;
    }

    public static void SaveUseProxyAuthorization(bool useProxyAuthorization)
    {
        Settings.Default.UseProxyAuthorization = useProxyAuthorization;
        Settings.Default.Save();
    }

    public static bool ReadUseProxyAuthorization()
    {
        return Settings.Default.UseProxyAuthorization;
    }

    /// <summary>
    /// Converts the credential to header-format text, then calls the string overload, which
    /// encrypts it before storing.
    /// </summary>
    public static void SaveProxyAuthorization(DeviceCredential credential)
    {
        SaveProxyAuthorization(DeviceCredentialHelper.ConvertToHeaderFormatString(credential));
    }

    public static bool ReadFullyDeny40404()
    {
        return Settings.Default.FullyDeny40404;
    }

    public static void SaveFullyDeny40404(bool fullyDeny40404)
    {
        Settings.Default.FullyDeny40404 = fullyDeny40404;
        Settings.Default.Save();
    }

    public static bool ReadTouchpadOptmized()
    {
        return Settings.Default.TouchpadOptimzed;
    }

    public static void SaveTouchpadOptimized(bool touchpadOptimized)
    {
        Settings.Default.TouchpadOptimzed = touchpadOptimized;
        Settings.Default.Save();
    }

    public static bool ReadUseHostnames()
    {
        return Settings.Default.UseDeviceHostNames;
    }

    public static void SaveUseHostnames(bool useDeviceHostnames)
    {
        Settings.Default.UseDeviceHostNames = useDeviceHostnames;
        Settings.Default.Save();
    }

    public static bool ReadPreferCloudConnection()
    {
        return Settings.Default.PreferCloudConnection;
    }

    public static void SavePreferCloudConnection(bool preferCloudConnection)
    {
        Settings.Default.PreferCloudConnection = preferCloudConnection;
        Settings.Default.Save();
    }

    /// <summary>
    /// Null or empty clears the setting to null; any other text is stored encrypted with CryptoBase
    /// and decrypted again by ReadProxyAuthorization.
    /// </summary>
    public static void SaveProxyAuthorization(string proxyAuthorization)
    {
        Settings.Default.ProxyAuthorization = proxyAuthorization.IsNullOrEmpty()
            ? null
            : CryptoBase.EncryptText(proxyAuthorization);
        Settings.Default.Save();
    }

    /// <summary>
    /// Returns null when nothing is stored; otherwise returns the decrypted header text.
    /// </summary>
    public static string ReadProxyAuthorization()
    {
        string encryptedProxyAuthorization = Settings.Default.ProxyAuthorization;
        if (!encryptedProxyAuthorization.IsNullOrEmpty())
        {
            return CryptoBase.DecryptText(encryptedProxyAuthorization);
        }
        return null;
    }

    /// <summary>
    /// Parses the decrypted header text back into a credential; returns null when no proxy
    /// authorization is stored.
    /// </summary>
    public static DeviceCredential ReadProxyAuthorizationAsCredential()
    {
        string proxyAuthorization = ReadProxyAuthorization();
        if (proxyAuthorization != null)
        {
            return DeviceCredentialHelper.ConvertToCredential(proxyAuthorization);
        }
        return null;
    }

    /// <summary>
    /// Sets the selected SnappingOption of the last opened view
    /// </summary>
    /// <param name="snappingOption">The selected snappingOption</param>
    public static void SaveSelectedSnappingOption(SnappingOptions snappingOption)
    {
        Settings.Default.SelectedSnappingOptions = snappingOption;
        Settings.Default.Save();
    }

    public static SnappingOptions ReadSelectedSnappingOptionForTemplate()
    {
        return Settings.Default.SelectedSnappingOptionsForTemplate;
    }

    /// <summary>
    /// Sets the selected SnappingOption of the template
    /// </summary>
    /// <param name="snappingOption">The selected snappingOption</param>
    public static void SaveSelectedSnappingOptionForTemplate(SnappingOptions snappingOption)
    {
        Settings.Default.SelectedSnappingOptionsForTemplate = snappingOption;
        Settings.Default.Save();
    }

    /// <summary>
    /// Returns the selected SnappingOption
    /// </summary>
    /// <returns>The SnappingOption</returns>
    public static SnappingOptions ReadSelectedSnappingOption()
    {
        return Settings.Default.SelectedSnappingOptions;
    }

    public static void SaveSelectedLanguage(string language)
    {
        Settings.Default.SelectedLanguage = language;
        Settings.Default.Save();
    }

    public static void SaveSelectedTheme(string theme)
    {
        Settings.Default.SelectedTheme = theme;
        Settings.Default.Save();
    }

    public static void SaveBackgroundToggle(bool toggle)
    {
        Settings.Default.BackgroundToggle = toggle;
        Settings.Default.Save();
    }

    public static string ReadSelectedLanguage()
    {
        return Settings.Default.SelectedLanguage;
    }

    public static string ReadIconDialogColors()
    {
        return Settings.Default.IconDialogColors;
    }

    public static void SaveIconDialogColors(string colors)
    {
        Settings.Default.IconDialogColors = colors;
        Settings.Default.Save();
    }

    public static void SaveCreateWithAISectionCollapsed(bool collapsed)
    {
        Settings.Default.CreateWithAISectionCollapsed = collapsed;
        Settings.Default.Save();
    }

    public static bool ReadCreateWithAISectionCollapsed()
    {
        return Settings.Default.CreateWithAISectionCollapsed;
    }

    public static void SaveShowVideosSectionOnStartup(bool showVideosSectionOnStartup)
    {
        Settings.Default.ShowVideosSectionOnStartup = showVideosSectionOnStartup;
        Settings.Default.Save();
    }

    public static bool ReadShowVideosSectionOnStartup()
    {
        return Settings.Default.ShowVideosSectionOnStartup;
    }

    public static void SaveProductVersionForRemovedSettingTabDot(string productVersion)
    {
        Settings.Default.ProductVersionForRemovedSettingTabDot = productVersion;
        Settings.Default.Save();
    }

    public static string ReadSelectedTheme()
    {
        return Settings.Default.SelectedTheme;
    }

    public static bool ReadBackgroundToggle()
    {
        return Settings.Default.BackgroundToggle;
    }

    public static double ReadMinSupportedScreenHeight()
    {
        return Settings.Default.MinSupportedScreenHeight;
    }

    public static bool ReadShowDebugFunctions()
    {
        return Settings.Default.ShowDebugFunctions;
    }

    public static bool ReadEnableRuntimeDebugMode()
    {
        return Settings.Default.EnableRuntimeDebugMode;
    }

    /// <summary>
    /// Sets the value without calling Save; it is written the next time any helper saves
    /// Settings.Default.
    /// </summary>
    public static void SaveShowDebugFunctions(bool showDebugFunctions)
    {
        Settings.Default.ShowDebugFunctions = showDebugFunctions;
    }

    /// <summary>
    /// Like SaveShowDebugFunctions, this only sets the value, which is persisted by a later Save
    /// elsewhere.
    /// </summary>
    public static void SaveEnableRuntimeDebugMode(bool enableRuntimeDebugMode)
    {
        Settings.Default.EnableRuntimeDebugMode = enableRuntimeDebugMode;
    }

    public static bool ReadShowEdgeNewProductBar()
    {
        return Settings.Default.ShowEdgeNewProductBar;
    }

    /// <summary>
    /// Also unsaved until another helper calls Save.
    /// </summary>
    public static void SaveShowEdgeNewProductBar(bool showEdgeNewProductBar)
    {
        Settings.Default.ShowEdgeNewProductBar = showEdgeNewProductBar;
    }

    /// <summary>
    /// Accepts zoom levels from 0.6 to 3.0 inclusive. A value outside that range, such as 0.5 or
    /// 3.5, reads as 1.0, and 1.0 is also the fallback on error.
    /// </summary>
    public static double ReadBlocksWorkspaceZoomLevel()
    {
        try
        {
            var zoom = Settings.Default.WorkspaceZoomLevel;
            return (zoom < 0.6 || zoom > 3.0) ? 1.0 : zoom;
        }
        catch (Exception ex)
        {
            LogHelper.Error(ex);
        }

        return 1.0;
    }

    public static void SaveBlocksWorkspaceZoomLevel(double workspaceZoomLevel)
    {
        try
        {
            // Applies the same range on save, so 4.0 is stored as 1.0 rather than clamped to 3.0.
            Settings.Default.WorkspaceZoomLevel = (workspaceZoomLevel < 0.6 || workspaceZoomLevel > 3.0) ? 1.0 : workspaceZoomLevel;
            Settings.Default.Save();
        }
        catch (Exception ex)
        {
            LogHelper.Error(ex);
        }
    }

    public static bool ReadStartWithBlockMode()
    {
        return Settings.Default.StartWithBlockMode;
    }

    public static void SaveStartWithBlockMode(bool startWithBlockMode)
    {
        Settings.Default.StartWithBlockMode = startWithBlockMode;
        Settings.Default.Save();
    }

    /// <summary>
    /// The setting holds Base64-encoded JSON. A blank or undecodable value yields an empty
    /// collection, and decode errors are logged.
    /// </summary>
    public static SavedBlockCollection ReadSavedBlocks()
    {
        string? savedBlocksJson = Settings.Default.SavedBlocks;

        if (savedBlocksJson.IsNotNullOrWhiteSpace())
        {
            try
            {
                return SavedBlockCollection.FromJsonBase64(savedBlocksJson);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        return new SavedBlockCollection();
    }

    public static void SaveSavedBlocks(SavedBlockCollection savedBlocks)
    {
        // Null is saved as an empty collection, so the stored text is still a serialized
        // collection that ReadSavedBlocks can decode.
        Settings.Default.SavedBlocks = (savedBlocks ?? new SavedBlockCollection()).ToJsonBase64();
        Settings.Default.Save();
    }

    public static bool ReadErrorFeedbackFlag()
    {
        return Settings.Default.ErrorFeedbackFlag;
    }

    public static void SaveErrorFeedbackFlag(bool flagValue)
    {
        Settings.Default.ErrorFeedbackFlag = flagValue;
        Settings.Default.Save();
    }

    public static bool ReadAllowAI()
    {
        return Settings.Default.AllowAi;
    }

    public static void SaveAllowAI(bool allowAi)
    {
        Settings.Default.AllowAi = allowAi;
        Settings.Default.Save();
    }

    public static bool ReadAIConsentDontAskAgain()
    {
        return Settings.Default.AIConsentDontAskAgain;
    }

    public static void SaveAIConsentDontAskAgain(bool dontAskAgain)
    {
        Settings.Default.AIConsentDontAskAgain = dontAskAgain;
        Settings.Default.Save();
    }

    public static bool IsErrorFeedbackFlagInitialized()
    {
        return Settings.Default.ErrorFeedbackFlagInitialized;
    }

    public static bool ReadAutoSaveDebug()
    {
        return Settings.Default.AutoSaveDebug;
    }

    public static void SaveAutoSaveDebug(bool autoSaveDebug)
    {
        Settings.Default.AutoSaveDebug = autoSaveDebug;
        Settings.Default.Save();
    }

    public static void SaveAllowEmptyPasswordUsers(bool allowEmptyPasswords)
    {
        Settings.Default.AllowEmptyPasswordUsers = allowEmptyPasswords;
        Settings.Default.Save();
    }

    public static bool ReadAllowEmptyPasswordUsers()
    {
        return Settings.Default.AllowEmptyPasswordUsers;
    }

    /// <summary>
    /// Stores the collection object itself, so changes the caller makes to it later are written by
    /// the next Save.
    /// </summary>
    public static void SavePackageExplorerItemsExpandCollapse(StringCollection values)
    {
        try
        {
            Settings.Default.PackageExplorerItemsExpandCollapse = values;
            Settings.Default.Save();
        }
        catch (Exception ex)
        {
            LogHelper.Error(ex);
        }
    }

    /// <summary>
    /// A missing collection is replaced in memory by an empty one without saving. Callers get the
    /// live instance held by Settings.Default, or null if an error occurs.
    /// </summary>
    public static StringCollection ReadPackageExplorerItemsExpandCollapse()
    {
        try
        {
            var settings = Settings.Default;
            if (settings.PackageExplorerItemsExpandCollapse == null)
            {
                settings.PackageExplorerItemsExpandCollapse = new StringCollection();
            }
            return Settings.Default.PackageExplorerItemsExpandCollapse;
        }
        catch (Exception ex)
        {
            LogHelper.Error(ex);
        }

        return null;
    }

    public static string ReadUserDefinedEncryptionKey()
    {
        return Settings.Default.UserDefinedEncryptionKey;
    }

    public static void SavePreviewDataCount(int count)
    {
        try
        {
            Settings.Default.PreviewDataCount = count;
            Settings.Default.Save();
        }
        catch (Exception ex)
        {
            LogHelper.Error(ex);
        }
    }

    /// <summary>
    /// Casts the stored value to int; any error returns 50.
    /// </summary>
    public static int ReadPreviewDataCount()
    {
        try
        {
            return (int)Settings.Default.PreviewDataCount;
        }
        catch (Exception ex)
        {
            LogHelper.Error(ex);
        }

        return 50;
    }

    public static bool ReadDisableInternet()
    {
        return Settings.Default.DisableInternet;
    }

    /// <summary>
    /// Saves the set of open script editor tabs for a given project.
    /// Evicts the oldest projects if the cap is exceeded.
    /// </summary>
    public static void SaveScriptEditorOpenTabs(string projectKey, System.Collections.Generic.List<ScriptTabIdentifier> tabs)
    {
        try
        {
            // All projects share one JSON setting, a dictionary from project key to tab list, so
            // every save rewrites the whole map.
            var allTabs = ReadAllScriptEditorOpenTabs();
            // Replaces any earlier list for this key. A null projectKey makes the indexer throw,
            // and the error is logged without saving.
            allTabs[projectKey] = tabs;

            const int maxProjects = 20;
            // Keeps at most 20 projects by dropping the first Count - 20 keys in the dictionary's
            // enumeration order; with 22 entries, the first two keys are removed. The keys are
            // copied with ToList before removal, because removing entries while enumerating Keys
            // would throw.
            if (allTabs.Count > maxProjects)
            {
                var excess = System.Linq.Enumerable.Take(allTabs.Keys, allTabs.Count - maxProjects).ToList();
                foreach (var key in excess)
                    allTabs.Remove(key);
            }

            // Serialized with Newtonsoft.Json; ReadAllScriptEditorOpenTabs reads it back with the
            // same dictionary type.
            Settings.Default.ScriptEditorOpenTabs = Newtonsoft.Json.JsonConvert.SerializeObject(allTabs);
            Settings.Default.Save();
        }
        catch (Exception ex)
        {
            LogHelper.Error(ex);
        }
    }

    public static System.Collections.Generic.List<ScriptTabIdentifier> ReadScriptEditorOpenTabs(string projectKey)
    {
        try
        {
            var allTabs = ReadAllScriptEditorOpenTabs();
            // An unknown key and a read failure both give a new empty list, never null.
            if (allTabs.TryGetValue(projectKey, out var tabs))
                return tabs;
        }
        catch (Exception ex)
        {
            LogHelper.Error(ex);
        }

        return new System.Collections.Generic.List<ScriptTabIdentifier>();
    }

    /// <summary>
    /// An empty setting, a JSON null or a parse error all yield an empty dictionary; parse errors
    /// are logged.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<ScriptTabIdentifier>> ReadAllScriptEditorOpenTabs()
    {
        try
        {
            var json = Settings.Default.ScriptEditorOpenTabs;
            if (!string.IsNullOrEmpty(json))
                return Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<ScriptTabIdentifier>>>(json)
                       ?? new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<ScriptTabIdentifier>>();
        }
        catch (Exception ex)
        {
            LogHelper.Error(ex);
        }

        return new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<ScriptTabIdentifier>>();
    }
}
