/*
 * Builds the ordered task lists for installing the designer and for undoing a failed install.
 * Values set with SetVariable are referenced as {Name} in later task arguments. The install list
 * backs up the existing folder, extracts the payload archive, adds certificates, registers file
 * types, copies runtime DLLs into the system folder, writes uninstall registry data and a
 * manifest, and finally deletes the backup. The rollback list relies on that backup folder still
 * existing and renames it back over the partially installed folder.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using ZalveLix.Tasks.Builders;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Tasks.Archives;
using ZalveLix.Tasks.Tasks.Process;

namespace Obdenix.Designer.Setup.Services
{
    internal static class SetupService
    {
        /// <summary>
        /// These are the manifest resource names of the two embedded certificates and must match
        /// the names under which the assembly embeds them.
        /// </summary>
        private const string AdminServiceResourceName = "Obdenix.Designer.Setup.adminService.crt";
        private const string ObdenixResourceName = "Obdenix.Designer.Setup.obdenix.crt";

        public static void ConfigureEmbedded7z()
        {
            // Hands the embedded 7-Zip executable and library from this assembly to the archive
            // extraction task type.
            Extract7zTask.ConfigureEmbedded7z(
                Assembly.GetExecutingAssembly(),
                "Obdenix.Designer.Setup.Tools.7z.exe",
                "Obdenix.Designer.Setup.Tools.7z.dll"
            );
        }

        public static SetupBuilder CreateDesignerSetup(string installPath, string versionNumber)
        {
            // Tasks are queued in call order. Around the DLL copy, file system redirection is
            // switched off and then back on, so that in a 32-bit process on 64-bit Windows,
            // {WinDir}\system32 means the real System32 rather than SysWOW64.
            var setup = new SetupBuilder();

            // OldInstallPath holds the same value as InstallPath, so the backup is made of the
            // very folder being installed into.
            var oldInstallPath = installPath;

            // Variables can build on earlier ones. For example, with ProductName Foo,
            // ProductUninstallKey expands to
            // HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Uninstall\Foo. The
            // rename to _backup comes before extraction, so the archive lands in a folder without
            // the old files. StartMenuProgramsDir, CommonStartMenuProgramsDir and WinDir are not
            // set here.
            setup
                .SetVariable("ProductName", App.SetupInfo.ProductName)
                .SetVariable("VersionNumber", App.SetupInfo.ProductVersion)
                .SetVariable("ProductPublisher", App.SetupInfo.Publisher)
                .SetVariable("ProductWebSite", App.SetupInfo.ProductWebSite)
                .SetVariable("HKLM", "HKEY_LOCAL_MACHINE")
                .SetVariable("ProductUninstallKey", "{HKLM}\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{ProductName}")
                .SetVariable("ProductRegKey", "{HKLM}\\Software\\{ProductName}")
                .SetVariable("InstallPath", installPath)
                .SetVariable("OldInstallPath", oldInstallPath)
                .SetVariable("WriteToRegistry", "True")
                .SetVariable("UninstallFilename", "{InstallPath}\\Uninstall\\uninstall.exe")
                .SetVariable("CreateStartMenuShortcuts", App.CreateStartMenuShortcuts.ToString())

                // Backup old installation
                .RenameDirectory("{OldInstallPath}", "{OldInstallPath}_backup", true)

                // Extract archive into install path
                .Extract7zFromStream(PayloadHelper.OpenPayloadStream, "{InstallPath}", true, "Designer.7z")

                // Add certificates
                .AddEmbeddedCertificateToAuthRootStore(Assembly.GetExecutingAssembly(), ObdenixResourceName)
                .AddEmbeddedCertificateToIntermediateStore(Assembly.GetExecutingAssembly(), AdminServiceResourceName)

                // Delete Start Menu directories
                .DeleteDirectory("{StartMenuProgramsDir}\\{ProductName}")
                .DeleteDirectory("{CommonStartMenuProgramsDir}\\{ProductName}")

                // Register file associations
                .RegisterFileExtension("{InstallPath}\\Obdenix.Designer.exe", ".pbmx", "Obdenix Package", "Obdenix_Package", null)
                .RegisterFileExtension("{InstallPath}\\Obdenix.Designer.exe", ".pbfx", "Obdenix Flow Package", "Obdenix_Flow_Package", null)

                // Copy DLLs with FS redirection disabled
                .DisableFsRedirection()
                    .CopyFiles(false)
                    .File("{InstallPath}\\system32\\msvcp80.dll", "{WinDir}\\system32\\msvcp80.dll")
                    .File("{InstallPath}\\system32\\msvcr80.dll", "{WinDir}\\system32\\msvcr80.dll")
                    .File("{InstallPath}\\system32\\icudt34.dll", "{WinDir}\\system32\\icudt34.dll")
                    .File("{InstallPath}\\system32\\icuin34.dll", "{WinDir}\\system32\\icuin34.dll")
                    .File("{InstallPath}\\system32\\icuuc34.dll", "{WinDir}\\system32\\icuuc34.dll")
                    .File("{InstallPath}\\system32\\sapnwrfc.dll", "{WinDir}\\system32\\sapnwrfc.dll")
                .End()
                .EnableFsRedirection()

                // Delete system32 folder (it only contained DLLs copied above)
                .DeleteDirectory("{InstallPath}\\system32");

            // Create Start Menu shortcut in the common Start Menu so it appears for all users
            if (App.CreateStartMenuShortcuts)
            {
                // Only added when shortcuts were requested. It comes after both old Start Menu
                // folders were queued for deletion, so the new entry replaces any earlier one.
                setup.CreateStartMenuEntry(
                    "{CommonStartMenuProgramsDir}",
                    "{ProductName}",
                    "{InstallPath}\\Obdenix.Designer.exe"
                );
            }

            // Registry values are queued after the file tasks. UninstallString points at the
            // uninstaller inside the Uninstall folder extracted from the payload.
            setup
                // Registry entries
                .WriteRegistryKey("{ProductUninstallKey}", "DisplayName", "{ProductName}", RegistryValueKind.String)
                .WriteRegistryKey("{ProductUninstallKey}", "UninstallString", "{UninstallFilename}", RegistryValueKind.String)
                .WriteRegistryKey("{ProductUninstallKey}", "DisplayVersion", "{VersionNumber}", RegistryValueKind.String)
                .WriteRegistryKey("{ProductUninstallKey}", "URLInfoAbout", "{ProductWebSite}", RegistryValueKind.String)
                .WriteRegistryKey("{ProductUninstallKey}", "Publisher", "{ProductPublisher}", RegistryValueKind.String)
                .WriteRegistryKey("{ProductRegKey}", "InstallPath", "{InstallPath}", RegistryValueKind.String)
                ;

            // Register uninstall tasks - these are stored in {InstallPath}\Uninstall\uninstall.json
            // and executed when the user runs the uninstaller
            setup.AddUninstallTask(new KillProcessTask("Obdenix.Designer", true, 10));
            // Save uninstall manifest so uninstaller can find the correct install path
            setup.SaveUninstallManifest("{InstallPath}\\Uninstall\\uninstall.json", "{ProductName}", "{VersionNumber}", "{InstallPath}", true);

            // Cleanup backup
            setup.DeleteDirectory("{OldInstallPath}_backup");

            // Backup deletion is the last queued task, so every other install step comes before
            // it.
            return setup;
        }

        /// <summary>
        /// The rollback list kills the designer, deletes the install folder and renames
        /// {OldInstallPath}_backup back. Since both variables hold the same path, this restores the
        /// folder that the install list renamed away.
        /// </summary>
        public static SetupBuilder CreateRollbackSetup(string installPath)
        {
            var setup = new SetupBuilder();
            var oldInstallPath = installPath;

            setup
                .SetVariable("InstallPath", installPath)
                .SetVariable("OldInstallPath", oldInstallPath);

            // Kill the Designer process first so no files are locked when rollback runs
            setup.KillProcess("Obdenix.Designer", true, 10);

            // Delete partially installed files from InstallPath
            setup.DeleteDirectory("{InstallPath}");

            // Restore backup
            setup.RenameDirectory("{OldInstallPath}_backup", "{OldInstallPath}", false);

            return setup;
        }
    }
}
