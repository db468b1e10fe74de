using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using Obdenix.Designer.Setup.Services;
using Obdenix.Designer.Setup.Windows;
using ZalveLix.Tasks.Models;

namespace Obdenix.Designer.Setup;

/// <summary>
/// Start of the Designer setup: reads the embedded manifest and an existing installation's
/// version and path, then opens the main window.
/// </summary>
public partial class App : Application
{
    private const string DesignerFolderName = "Designer";
    private const string DesignerExe = "Obdenix.Designer.exe";

    private static ManifestInfo _setupInfo;

    public static ManifestInfo SetupInfo
        => _setupInfo ??= ManifestInfo.LoadFromEmbeddedResource(typeof(App).Assembly, "Obdenix.Designer.Setup.manifest.json");

    public static string InstallPath { get; set; }

    public static bool CreateStartMenuShortcuts { get; set; } = true;

    /// <summary>DisplayVersion of the installed Designer, or null when none is installed.</summary>
    public static string InstalledVersion { get; set; }

    public static bool IsAlreadyInstalled => !string.IsNullOrEmpty(InstalledVersion);

    /// <summary>
    /// The setup deletes and replaces its whole install folder, so a folder that is not already
    /// a Designer folder gets a "Designer" subfolder; a parent shared with the runtime is never
    /// taken as is.
    /// </summary>
    public static string ResolveDesignerInstallPath(string path)
    {
        if (string.IsNullOrEmpty(path)
            || string.Equals(Path.GetFileName(path), DesignerFolderName, StringComparison.OrdinalIgnoreCase)
            || File.Exists(Path.Combine(path, DesignerExe)))
        {
            return path;
        }
        return Path.Combine(path, DesignerFolderName);
    }

    /// <summary>
    /// Whether the Designer or the Runtime runs from under the install path, and which one.
    /// A process whose path cannot be read is not counted.
    /// </summary>
    public static (bool IsRunning, string Name) IsDesignerOrRuntimeRunning(string installPath)
    {
        foreach (var (processName, name) in new[] { ("Obdenix.Designer", "Designer"), ("Obdenix.Runtime.Wpf", "Runtime") })
        {
            foreach (var process in Process.GetProcessesByName(processName))
            {
                using (process)
                {
                    try
                    {
                        var exeDir = Path.GetDirectoryName(process.MainModule?.FileName);
                        if (!string.IsNullOrEmpty(exeDir) && exeDir.StartsWith(installPath, StringComparison.OrdinalIgnoreCase))
                            return (true, name);
                    }
                    catch (Exception ex)
                    {
                        LogService.LogWarning($"Could not inspect process {processName} PID {process.Id}: {ex.Message}");
                    }
                }
            }
        }
        return (false, null);
    }

    /// <summary>
    /// Reads the values the setup writes to the registry: DisplayVersion under the uninstall
    /// key and InstallPath under the product key.
    /// </summary>
    private static void ReadExistingInstallation()
    {
        try
        {
            using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using (var key = baseKey.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + SetupInfo.ProductName))
                InstalledVersion = key?.GetValue("DisplayVersion") as string;
            using (var key = baseKey.OpenSubKey(@"Software\" + SetupInfo.ProductName))
                InstallPath = key?.GetValue("InstallPath") as string;
        }
        catch (Exception ex)
        {
            LogService.LogWarning("Could not check existing installation: " + ex.Message);
        }
    }

    private void App_Startup(object sender, StartupEventArgs e)
    {
        LogService.Initialize();
        ReadExistingInstallation();
        if (string.IsNullOrEmpty(InstallPath))
            InstallPath = SetupInfo.Installer?.DefaultInstallPath ?? @"C:\Program Files\Obdenix\Designer";
        LogService.Log("Install path: " + InstallPath);

        new MainWindow().Show();
    }
}
