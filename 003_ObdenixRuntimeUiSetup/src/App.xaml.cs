/*
 * Prepares and runs the runtime installer at startup. It clears old bundle extractions, then
 * merges settings from the command line, the saved config files and the registry into static
 * properties that the pages and services read. It then checks the Windows build. With Silent=True
 * it installs from the console with no window; otherwise it opens the main window. The order of
 * steps in App_Startup matters. Command-line values are read before the stored config so the
 * config only fills in a missing InstallPath. The command line is then parsed again so explicit
 * flags win over stored values.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using Obdenix.Runtime.UiSetup.Pages;
using Obdenix.Runtime.UiSetup.Services;
using Obdenix.Setup.Shared;
using Obdenix.Runtime.UiSetup.Windows;
using ZalveLix.Tasks.Models;

namespace Obdenix.Runtime.UiSetup;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// RtlGetVersion returns an NTSTATUS, where 0 means success. Unlike GetVersionEx, it reports
    /// the real OS version whatever compatibility the application manifest declares.
    /// </summary>
    [DllImport("ntdll.dll", SetLastError = true)]
    static extern int RtlGetVersion(ref OSVERSIONINFO versionInfo);

    /// <summary>
    /// Managed layout of the native version structure. Its size field must be filled in before the
    /// call.
    /// </summary>
    private struct OSVERSIONINFO
    {
        public int dwOSVersionInfoSize;
        public int dwMajorVersion;
        public int dwMinorVersion;
        public int dwBuildNumber;
        public int dwPlatformId;
        /// <summary>
        /// Fixed buffer of 128 characters, inlined in the structure as the native layout expects.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szCSDVersion;
    }

    /// <summary>
    /// Install options shared across the app. Each keeps the default shown here unless the command
    /// line or a stored config sets it.
    /// </summary>
    public static bool CreateStartMenuShortcuts { get; set; } = true;
    public static bool AddToStartup { get; set; } = false;
    public static bool BlockUnencryptedConnection { get; set; } = false;
    public static bool RunOnObdenixBox { get; set; } = false;
    /// <summary>
    /// Stays null until the command line, Setup.config or the manifest default in App_Startup fills
    /// it.
    /// </summary>
    public static string InstallPath { get; set; }
    public static bool IsSilent { get; set; } = false;
    public static bool ContinueInstallation { get; set; } = false;

    public static string InstalledVersion { get; set; }
    /// <summary>
    /// True only when the registry gave a non-empty DisplayVersion.
    /// </summary>
    public static bool IsAlreadyInstalled => !string.IsNullOrEmpty(InstalledVersion);

    private static ManifestInfo _setupInfo;
    /// <summary>
    /// Loads the embedded manifest on first access and returns the same cached instance afterwards.
    /// </summary>
    public static ManifestInfo SetupInfo
    {
        get
        {
            if (_setupInfo == null)
            {
                _setupInfo = ManifestInfo.LoadFromEmbeddedResource(
                    typeof(App).Assembly,
                    "Obdenix.Runtime.UiSetup.manifest.json");
            }
            return _setupInfo;
        }
    }

    /// <summary>
    /// Returns the Windows build number, or -1 when RtlGetVersion fails. App_Startup rejects -1
    /// through its minimum-build check.
    /// </summary>
    private static int GetWinVersionNum()
    {
        OSVERSIONINFO info = new OSVERSIONINFO();
        // The native call reads this size to tell which structure version it was given.
        info.dwOSVersionInfoSize = Marshal.SizeOf(info);
        int versionStatus = RtlGetVersion(ref info);
        if (versionStatus != 0)
            return -1;
        else
            return info.dwBuildNumber;
    }

    /// <summary>
    /// Reads arguments of the form Key=Value. Keys are case-sensitive. Arguments without '=' and
    /// unknown keys are ignored.
    /// </summary>
    private static void ParseCommandLineArgs()
    {
        var args = Environment.GetCommandLineArgs();
        // Index 0 is the executable path, so parsing starts at 1.
        for (int i = 1; i < args.Length; i++)
        {
            string arg = args[i];
            if (arg.Contains("="))
            {
                // The limit of 2 keeps any later '=' inside the value, so "InstallPath=C:\a=b"
                // gives the value "C:\a=b".
                var parts = arg.Split(new[] { '=' }, 2);
                string key = parts[0].Trim();
                // Surrounding spaces and quotes are removed, so Silent="true" counts as True.
                string value = parts[1].Trim().Trim('"');
                
                switch (key)
                {
                    case "Silent":
                        // Any value other than a case-insensitive "True", including an empty one,
                        // sets the flag to false.
                        IsSilent = string.Equals(value, "True", StringComparison.OrdinalIgnoreCase);
                        break;
                    case "InstallPath":
                        // Trailing backslashes are dropped, so "C:\Obdenix\" becomes "C:\Obdenix".
                        InstallPath = value.TrimEnd('\\');
                        break;
                    case "ContinueInstallation":
                        ContinueInstallation = string.Equals(value, "True", StringComparison.OrdinalIgnoreCase);
                        break;
                    case "CreateStartMenuShortcuts":
                        CreateStartMenuShortcuts = string.Equals(value, "True", StringComparison.OrdinalIgnoreCase);
                        break;
                    case "AddToStartup":
                        AddToStartup = string.Equals(value, "True", StringComparison.OrdinalIgnoreCase);
                        break;
                    case "BlockUnencryptedConnection":
                        BlockUnencryptedConnection = string.Equals(value, "True", StringComparison.OrdinalIgnoreCase);
                        break;
                    case "RunOnObdenixBox":
                        RunOnObdenixBox = string.Equals(value, "True", StringComparison.OrdinalIgnoreCase);
                        break;
                }
            }
        }
    }


    /// <summary>
    /// Setup.config gives defaults. InstallPath is taken from it only if the command line left it
    /// empty. runtime.config is read last, so its RunOnObdenixBox value beats Setup.config.
    /// </summary>
    private static void ReadPreviousConfig()
    {
        if (File.Exists(@"C:\ProgramData\Obdenix\LocalState\Setup.config"))
        {
            try
            {
                var configValues = ReadKeyValueFile(@"C:\ProgramData\Obdenix\LocalState\Setup.config");
                // A previous path is used only when it is non-empty and no InstallPath came from
                // the command line.
                if (configValues.TryGetValue("InstallPath", out var prevPath) && !string.IsNullOrEmpty(prevPath) && string.IsNullOrEmpty(InstallPath))
                {
                    InstallPath = prevPath;
                    LogService.Log("Read InstallPath from Setup.config: " + InstallPath);
                }

                ReadRunOnBoxFrom(configValues, "Setup.config");
                
                // An empty stored value leaves the current setting alone. Any other value sets
                // true only for "True".
                if (configValues.TryGetValue("CreateStartMenuShortcuts", out var prevStartMenu) && !string.IsNullOrEmpty(prevStartMenu))
                    CreateStartMenuShortcuts = string.Equals(prevStartMenu, "True", StringComparison.OrdinalIgnoreCase);
                if (configValues.TryGetValue("AddToStartup", out var prevStartup) && !string.IsNullOrEmpty(prevStartup))
                    AddToStartup = string.Equals(prevStartup, "True", StringComparison.OrdinalIgnoreCase);
                if (configValues.TryGetValue("BlockUnencryptedConnection", out var prevBlock) && !string.IsNullOrEmpty(prevBlock))
                    BlockUnencryptedConnection = string.Equals(prevBlock, "True", StringComparison.OrdinalIgnoreCase);

            }
            catch (Exception ex)
            {
                LogService.LogWarning("Could not read Setup.config: " + ex.Message);
            }
        }
        else
        {
            // With no Setup.config, the box setting is reset to false and a file holding only
            // RunOnBox=False is written. Later runs then take the first branch.
            RunOnObdenixBox = false;
            LogService.Log("Setup.config not found, defaulting RunOnObdenixBox=False");

            try
            {
                Directory.CreateDirectory(@"C:\ProgramData\Obdenix\LocalState");
                File.WriteAllText(@"C:\ProgramData\Obdenix\LocalState\Setup.config", "RunOnBox=False\n");
                LogService.Log(@"Created Setup.config at C:\ProgramData\Obdenix\LocalState\Setup.config");
            }
            catch (Exception ex)
            {
                LogService.LogWarning("Could not create Setup.config: " + ex.Message);
            }
        }

        // Read runtime.config
        if (File.Exists(@"C:\ProgramData\Obdenix\LocalState\runtime.config"))
        {
            try
            {
                // The null check covers a file whose JSON content is the literal null. Parse
                // errors, and values that are not strings, throw and are logged by the catch
                // below.
                var config = ReadJsonFile(@"C:\ProgramData\Obdenix\LocalState\runtime.config");
                if (config != null)
                {
                    ReadRunOnBoxFromJson(config, "runtime.config");
                }
            }
            catch (Exception ex)
            {
                LogService.LogWarning("Could not read runtime.config: " + ex.Message);
            }
        }
        else
        {
            LogService.Log("runtime.config not found, keeping RunOnObdenixBox=" + RunOnObdenixBox);
        }
    }

    /// <summary>
    /// Parses lines of the form key=value into a dictionary with case-insensitive keys. Lines whose
    /// '=' is missing or comes first are skipped. A repeated key keeps its last value.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string, string> ReadKeyValueFile(string path)
    {
        var dict = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var line in File.ReadAllLines(path))
        {
            int idx = line.IndexOf('=');
            if (idx > 0)
            {
                string key = line.Substring(0, idx).Trim();
                string val = line.Substring(idx + 1).Trim();
                dict[key] = val;
            }
        }
        return dict;
    }

    private static JsonNode ReadJsonFile(string path)
    {
        // FileShare.ReadWrite lets the file be read while another process holds it open for
        // writing.
        using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (var reader = new StreamReader(stream))
        {
            return JsonNode.Parse(reader.ReadToEnd());
        }
    }

    private static void ReadRunOnBoxFrom(System.Collections.Generic.Dictionary<string, string> values, string source)
    {
        // The key RunOnObdenixBox wins over the older RunOnBox. An empty value leaves the current
        // setting unchanged.
        if (!values.TryGetValue("RunOnObdenixBox", out var rp) && !values.TryGetValue("RunOnBox", out rp))
            return;
        if (!string.IsNullOrEmpty(rp))
        {
            RunOnObdenixBox = string.Equals(rp, "True", StringComparison.OrdinalIgnoreCase);
            LogService.Log($"Read RunOnObdenixBox={RunOnObdenixBox} from {source}");
        }
    }

    /// <summary>
    /// A missing or null RunOnObdenixBox node falls through to RunOnBox. An empty result leaves the
    /// setting unchanged.
    /// </summary>
    private static void ReadRunOnBoxFromJson(JsonNode config, string source)
    {
        // Try RunOnObdenixBox first, then RunOnBox
        string runOnValue = config["RunOnObdenixBox"]?.GetValue<string>()
         ?? config["RunOnBox"]?.GetValue<string>();
        if (!string.IsNullOrEmpty(runOnValue))
        {
            RunOnObdenixBox = string.Equals(runOnValue, "True", StringComparison.OrdinalIgnoreCase);
            LogService.Log($"Read RunOnObdenixBox={RunOnObdenixBox} from {source}");
        }
    }

    /// <summary>
    /// Looks in the 64-bit view of HKLM's uninstall entries for the product's key, whatever the
    /// process bitness. If the key is missing, InstalledVersion stays null. If DisplayVersion is
    /// not a string, "as" also gives null.
    /// </summary>
    private static void CheckAlreadyInstalled()
    {
        try
        {
            // Falls back to the fixed product name when the manifest has none.
            string productName = SetupInfo.ProductName ?? "Obdenix Runtime";

            // Check uninstall registry key
            string primaryKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + productName;
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var key = baseKey.OpenSubKey(primaryKey, false))
            {
                if (key != null)
                {
                    InstalledVersion = key.GetValue("DisplayVersion") as string;
                    if (!string.IsNullOrEmpty(InstalledVersion))
                    {
                        LogService.Log("Existing installation detected: version " + InstalledVersion);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogService.LogWarning("Could not check existing installation: " + ex.Message);
        }
    }

    private async void App_Startup(object sender, StartupEventArgs e)
    {
        // Logging is started first because every later step writes to LogService.
        LogService.Initialize(null, true);

        // Sweep leftover bundle extractions of previous installs so their disk space
        // is reclaimed before the new runtime extracts. The current extraction is
        // skipped. Runs before anything else.
        SetupCleanup.Initialize(LogService.Log, LogService.LogWarning);
        SetupCleanup.PurgeStaleBundleExtractions();

        ParseCommandLineArgs();
        // This first pass exists so ReadPreviousConfig can tell whether the command line supplied
        // InstallPath.
        LogService.Log($"Command line: Silent={IsSilent}, ContinueInstallation={ContinueInstallation}");

        // Read previous Setup.config
        ReadPreviousConfig();
        // Re-apply CLI args so that explicit flags (e.g. RunOnObdenixBox=True) override the stored config
        ParseCommandLineArgs();
        LogService.Log($"RunOnObdenixBox: {RunOnObdenixBox}");

        // Runs after the config merge and only records the version. It does not change the install
        // path or the flags.
        CheckAlreadyInstalled();
        
        // Set default install path if not provided via CLI or previous config
        if (string.IsNullOrEmpty(InstallPath))
        {
            // Used only if neither source gave a path. The manifest default is tried first, then
            // the fixed folder.
            InstallPath = SetupInfo.Installer?.DefaultInstallPath ?? @"C:\Program Files\Obdenix";
        }
        LogService.Log("Install path: " + InstallPath);

        int buildNumber = GetWinVersionNum();
        LogService.Log($"Windows build number: {buildNumber}");

        // Builds up to and including 18363 are rejected, as is -1 from a failed query. For
        // example, 19041 passes and 18363 stops setup.
        if (buildNumber <= 18363)
        {
            string msg = "You require at least Windows Build version 20H1 to install Obdenix runtime.";
            LogService.LogError(msg);
            
            // Silent runs report to the console because no window is shown.
            if (IsSilent)
            {
                Console.WriteLine(msg);
            }
            else
            {
                System.Windows.MessageBox.Show(msg, "Obdenix Runtime Setup", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            
            // Shutdown with no argument exits with code 0, even for this rejection.
            Shutdown();
            return;
        }

        if (IsSilent)
        {
            // App_Startup is async void, so it returns to the dispatcher here while the install
            // continues. SilentInstall shuts the application down itself.
            await SilentInstall();
        }
        else
        {
            // ContinueInstallation=True skips the video and goes straight to the progress page.
            var main = new MainWindow(showVideo: !ContinueInstallation);
            main.Show();
            if (ContinueInstallation)
            {
                // Opens the progress page directly for a resumed installation.
                main.NavigateTo(new SetupProgressPage());
            }
        }
    }

    /// <summary>
    /// Runs the runtime setup with console and log output. It exits with code -1 on a missing path
    /// or any failure and with code 0 on success.
    /// </summary>
    private async Task SilentInstall()
    {
        if (string.IsNullOrEmpty(InstallPath))
        {
            LogService.LogError("No install path provided for silent installation.");
            Console.WriteLine("Error: No install path provided.");
            Shutdown(-1);
            return;
        }

        try
        {
            LogService.Log("Starting silent installation...");
            Console.WriteLine("Starting silent installation...");

            // The embedded 7z is configured before the setup object is created.
            SetupService.ConfigureEmbedded7z();
            var setup = SetupService.CreateRuntimeSetup(InstallPath, SetupInfo.Version);

            // Progress<T> created on the UI thread posts each report back to it. Reports with an
            // empty message are dropped.
            var progress = new Progress<SetupProgress>(p =>
            {
                if (!string.IsNullOrEmpty(p.TaskMessage))
                {
                    LogService.Log(p.TaskMessage);
                    Console.WriteLine(p.TaskMessage);
                }
            });

            await setup.ExecuteAsync(progress);

            // Install completed: remove the update staging folder.
            SetupCleanup.PurgeUpdateStagingFolder();

            LogService.Log("Silent installation completed successfully.");
            Console.WriteLine("Installation successful.");
        }
        catch (Exception ex)
        {
            LogService.LogError("Silent installation failed.", ex);
            Console.WriteLine("Installation failed: " + ex.Message);
            Shutdown(-1);
            return;
        }

        Shutdown();
    }
}
