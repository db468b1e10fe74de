using System;
using ZalveLix.Tasks.Builders;
using ZalveLix.Tasks.Tasks.Services;
using ZalveLix.Tasks.Tasks.Commands;
using ZalveLix.Tasks.Tasks.Process;
using ZalveLix.Tasks.Tasks.Archives;
using Microsoft.Win32;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Obdenix.Runtime.UiSetup.Services
{
    static class SetupService
    {
        private const string ManagementServiceName = "Obdenix.ManagementService";
        private const string WebServerServiceName = "Obdenix.WebServer";

        // Minimum free disk space required to keep a rename-style backup (old install
        // dirs → *_backup) before overwriting with the new payload. Below this threshold
        // the old install is deleted outright instead of preserved in *_backup so the new
        // payload has room to land (no automatic rollback safety in that case).
        private const long MinFreeBytesForBackup = 1572864000L; // 1500 MB

        /// <summary>
        /// Reads the persisted runtime version and returns false only when it is
        /// 3.4.1 or newer, i.e. when the ManagementService is not expected to reboot
        /// on its first start. Any missing or unreadable version counts as "reboot expected".
        /// </summary>
        private static bool IsRebootExpectedAfterServiceStart()
        {
            try
            {
                var persistedFile = @"C:\ProgramData\Obdenix\LocalState\ManagementServer\persistedVersions.json";
                if (!File.Exists(persistedFile))
                    return true; // can't prove the new-build path → defensive

                var root = JsonNode.Parse(File.ReadAllText(persistedFile));
                var runtimeVersion = root?["RuntimeVersion"]?.GetValue<string>();
                if (string.IsNullOrEmpty(runtimeVersion))
                    return true;

                var parts = runtimeVersion.Split('.');
                if (parts.Length < 3
                    || !int.TryParse(parts[0], out var major)
                    || !int.TryParse(parts[1], out var minor)
                    || !int.TryParse(parts[2], out var patch))
                    return true;

                // < 3.4.1 → still reboots on first start → defensive
                if (major < 3) return true;
                if (major > 3) return false;
                if (minor < 4) return true;
                if (minor > 4) return false;
                return patch < 1;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Configures 7z extraction to use the 7z tools embedded in the assembly resources.
        /// Must be called before building the UI setup.
        /// </summary>
        public static void ConfigureEmbedded7z()
        {
            ZalveLix.Tasks.Tasks.Archives.Extract7zTask.ConfigureEmbedded7z(
                Assembly.GetExecutingAssembly(),
                "Obdenix.Runtime.UiSetup.Tools.7z.exe",
                "Obdenix.Runtime.UiSetup.Tools.7z.dll");
        }

        /// <summary>
        /// Returns free bytes on the volume that hosts <paramref name="path"/>, or -1 if
        /// the value cannot be determined (drive not ready, access denied, etc.). Treated
        /// as "unknown" rather than "0" so a transient network hiccup never silently
        /// triggers the no-backup path.
        /// </summary>
        private static long GetFreeDiskSpaceBytes(string path)
        {
            try
            {
                var root = Path.GetPathRoot(Path.GetFullPath(path));
                if (string.IsNullOrEmpty(root)) return -1;
                var drive = new DriveInfo(root);
                return drive.IsReady ? drive.AvailableFreeSpace : -1;
            }
            catch (Exception ex)
            {
                LogService.LogWarning($"Could not determine free disk space for '{path}': {ex.Message}");
                return -1;
            }
        }

        private static long GetDirectorySizeBytes(string path)
        {
            try
            {
                if (!Directory.Exists(path)) return 0;
                long total = 0;
                foreach (var file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
                {
                    try { total += new FileInfo(file).Length; } catch { /* file disappeared */ }
                }
                return total;
            }
            catch (Exception ex)
            {
                LogService.LogWarning($"Could not determine size of '{path}': {ex.Message}");
                return -1;
            }
        }

        private static string FormatBytes(long bytes)
        {
            if (bytes < 0) return "unknown";
            if (bytes >= 1024L * 1024 * 1024) return $"{bytes / (1024.0 * 1024 * 1024):F2} GB ({bytes:N0} bytes)";
            if (bytes >= 1024L * 1024) return $"{bytes / (1024.0 * 1024):F2} MB ({bytes:N0} bytes)";
            if (bytes >= 1024L) return $"{bytes / 1024.0:F2} KB ({bytes:N0} bytes)";
            return $"{bytes} bytes";
        }

        /// <summary>
        /// Decides, from disk sizing data, whether the installer should keep the
        /// pre-install rename-style backup (true) or delete the old install outright
        /// (false) to free space for the new payload.
        ///
        /// If the known free space is below <see cref="MinFreeBytesForBackup"/>, the
        /// installer skips the backup step entirely so the extract starts from a clean
        /// directory.
        /// </summary>
        private static bool ShouldKeepBackup(string oldInstallPath)
        {
            var oldManagementService = Path.Combine(oldInstallPath, "ManagementService");
            var oldWebServer = Path.Combine(oldInstallPath, "WebServer");
            var oldRuntime = Path.Combine(oldInstallPath, "Runtime");

            var freeBytes = GetFreeDiskSpaceBytes(oldInstallPath);
            var oldMgmtBytes = GetDirectorySizeBytes(oldManagementService);
            var oldWebBytes = GetDirectorySizeBytes(oldWebServer);
            var oldRuntimeBytes = GetDirectorySizeBytes(oldRuntime);
            var oldInstallTotalBytes = (oldMgmtBytes > 0 ? oldMgmtBytes : 0)
                                      + (oldWebBytes > 0 ? oldWebBytes : 0)
                                      + (oldRuntimeBytes > 0 ? oldRuntimeBytes : 0);

            LogService.Log("=== Backup pre-flight check ===");
            LogService.Log($"Install drive free space:  {FormatBytes(freeBytes)}");
            LogService.Log($"Old ManagementService:     {FormatBytes(oldMgmtBytes)} ({oldManagementService})");
            LogService.Log($"Old WebServer:             {FormatBytes(oldWebBytes)} ({oldWebServer})");
            LogService.Log($"Old Runtime:               {FormatBytes(oldRuntimeBytes)} ({oldRuntime})");
            LogService.Log($"Old install total:         {FormatBytes(oldInstallTotalBytes)}");
            LogService.Log($"Free-disk backup threshold:{FormatBytes(MinFreeBytesForBackup)}");

            if (freeBytes >= 0 && freeBytes < MinFreeBytesForBackup)
            {
                LogService.LogWarning(
                    "Free disk space is below the backup threshold — the old install will be DELETED instead "
                    + "of renamed to *_backup so the new payload has room to extract. Automatic rollback on "
                    + "failure will NOT be available for this run.");
                return false;
            }

            LogService.Log("Sufficient free disk space — rename-style backup will be created.");
            return true;
        }

        /// <summary>
        /// Creates the setup builder for the Obdenix Runtime UI installation process.
        /// </summary>
        public static SetupBuilder CreateRuntimeSetup(string installPath, string versionNumber)
        {
            var setupBuilder = new SetupBuilder();

            // Read old install path from Setup.config before we overwrite it
            var oldInstallPath = installPath;
            if (File.Exists(@"C:\ProgramData\Obdenix\LocalState\Setup.config"))
            {
                try
                {
                    var configLines = File.ReadAllLines(@"C:\ProgramData\Obdenix\LocalState\Setup.config");
                    foreach (var line in configLines)
                    {
                        if (line.StartsWith("InstallPath="))
                        {
                            var oldPath = line.Substring("InstallPath=".Length).Trim();
                            if (!string.IsNullOrEmpty(oldPath))
                                oldInstallPath = oldPath;
                            break;
                        }
                    }
                }
                catch { /* fall back to installPath */ }
            }

            // Set variables
            setupBuilder
                .SetVariable("ProductName", App.SetupInfo.ProductName)
                .SetVariable("VersionNumber", App.SetupInfo.ProductVersion)
                .SetVariable("FullVersion", versionNumber)
                .SetVariable("ProductPublisher", App.SetupInfo.Publisher)
                .SetVariable("ProductWebSite", App.SetupInfo.ProductWebSite)
                .SetVariable("HKLM", "HKEY_LOCAL_MACHINE")
                .SetVariable("ProductUninstallKey", @"{HKLM}\Software\Microsoft\Windows\CurrentVersion\Uninstall\{ProductName}")
                .SetVariable("ProductRegKey", @"{HKLM}\Software\{ProductName}")
                .SetVariable("InstallPath", installPath)
                .SetVariable("ServiceName", ManagementServiceName)
                .SetVariable("WebServerServiceName", WebServerServiceName)
                .SetVariable("WriteToRegistry", "True")
                .SetVariable("InstallService", "True")
                .SetVariable("CreateStartMenuShortcuts", App.CreateStartMenuShortcuts.ToString())
                .SetVariable("AddToStartup", App.AddToStartup.ToString())
                .SetVariable("BlockUnencryptedConnection", App.BlockUnencryptedConnection.ToString())
                .SetVariable("RunOnObdenixBox", App.RunOnObdenixBox.ToString())
                .SetVariable("OldInstallPath", oldInstallPath);

            // Stop existing services and kill processes
            setupBuilder
                .StopService(ManagementServiceName, 30)
                .RemoveService(ManagementServiceName)
                .KillProcess(ManagementServiceName, waitForExit: true, timeoutSeconds: 10)
                .StopService(WebServerServiceName, 30)
                .RemoveService(WebServerServiceName)
                .KillProcess(WebServerServiceName, waitForExit: true, timeoutSeconds: 10)
                .KillProcess("Obdenix.Runtime.Wpf", waitForExit: true, timeoutSeconds: 10);

            // Write recovery PowerShell script (deploys with each install/update). It runs as SYSTEM,
            // so it lies in the install folder, not under C:\ProgramData\Obdenix (Users hold full
            // control there), and takes the install path from this setup, not from Setup.config.
            setupBuilder.WriteTextFile(@"{InstallPath}\recovery.ps1", @"
# Obdenix Setup Recovery Script - auto-generated, do not edit
$configPath = 'C:\ProgramData\Obdenix\LocalState\Setup.config'
$taskName   = 'ObdenixRecovery'
$logDir     = 'C:\ProgramData\Obdenix\LocalState\Logs\Setup'
$logPath    = Join-Path $logDir (""ObdenixRecovery_"" + (Get-Date -Format 'yyyyMMdd_HHmmss') + "".log"")
$ErrorActionPreference = 'Continue'

function Write-Log {
    param([string]$Message, [string]$Level = 'INFO')
    $ts = Get-Date -Format 'yyyy-MM-dd HH:mm:ss.fff'
    $entry = ""[$ts] [$Level] $Message""
    Write-Host $entry
    try {
        if (-not (Test-Path $logDir)) { New-Item -ItemType Directory -Path $logDir -Force | Out-Null }
        Add-Content -Path $logPath -Value $entry -ErrorAction SilentlyContinue
    } catch { }
}

function Get-FreeSpaceBytes {
    param([string]$Path)
    try {
        $root = [System.IO.Path]::GetPathRoot([System.IO.Path]::GetFullPath($Path))
        if (-not $root) { return -1 }
        return (New-Object System.IO.DriveInfo $root).AvailableFreeSpace
    } catch { return -1 }
}

Write-Log ""=== Obdenix recovery script started ===""
Write-Log ""Script path:    $($MyInvocation.MyCommand.Path)""
Write-Log ""Log file:       $logPath""
Write-Log ""User context:   $([System.Security.Principal.WindowsIdentity]::GetCurrent().Name)""
Write-Log ""PS version:     $($PSVersionTable.PSVersion)""

# Without Setup.config there is no install to recover
if (!(Test-Path $configPath)) {
    Write-Log ""Setup.config not found at $configPath - nothing to recover, self-removing."" 'WARN'
    Unregister-ScheduledTask -TaskName $taskName -Confirm:$false -ErrorAction SilentlyContinue
    Remove-Item $MyInvocation.MyCommand.Path -Force -ErrorAction SilentlyContinue
    exit 0
}

# The install path, where the backups lie, is written in by the setup: Setup.config lies where
# Users may write, and this script runs as SYSTEM
$installPath = '{OldInstallPath}'

if (!$installPath) {
    Write-Log ""InstallPath not set - nothing to recover, self-removing."" 'WARN'
    Unregister-ScheduledTask -TaskName $taskName -Confirm:$false -ErrorAction SilentlyContinue
    Remove-Item $MyInvocation.MyCommand.Path -Force -ErrorAction SilentlyContinue
    exit 0
}

Write-Log ""InstallPath:    $installPath""
Write-Log ""Free disk:      $(Get-FreeSpaceBytes $installPath) bytes""

# Check if any Runtime subdirectory backup exists
$mgmtBackup = ""$installPath\ManagementService_backup""
$webBackup  = ""$installPath\WebServer_backup""
$rtBackup   = ""$installPath\Runtime_backup""

Write-Log ""ManagementService_backup exists: $(Test-Path $mgmtBackup)""
Write-Log ""WebServer_backup exists:         $(Test-Path $webBackup)""
Write-Log ""Runtime_backup exists:           $(Test-Path $rtBackup)""

if (!(Test-Path $mgmtBackup) -and !(Test-Path $webBackup) -and !(Test-Path $rtBackup)) {
    Write-Log ""No backup directories present - install completed (or rollback already ran). Self-removing.""
    Unregister-ScheduledTask -TaskName $taskName -Confirm:$false -ErrorAction SilentlyContinue
    Remove-Item $MyInvocation.MyCommand.Path -Force -ErrorAction SilentlyContinue
    exit 0
}

# Backup exists = installation did NOT complete - restore immediately
Write-Log ""Backup detected - install did not complete, restoring previous version.""
Write-Log ""Waiting 15s for late processes to settle...""
Start-Sleep -Seconds 15

Write-Log ""Stopping services and runtime processes...""
Stop-Service 'Obdenix.ManagementService' -Force -ErrorAction SilentlyContinue
Stop-Service 'Obdenix.WebServer' -Force -ErrorAction SilentlyContinue
Stop-Process -Name 'Obdenix.Runtime.Wpf' -Force -ErrorAction SilentlyContinue

# Delete any leftover service registrations from the failed install BEFORE we
# rename folders back - a half-installed service may still be registered with
# a path that no longer exists, and New-Service below would refuse to re-create
# an existing service.
foreach ($svc in @('Obdenix.ManagementService', 'Obdenix.WebServer')) {
    if (Get-Service -Name $svc -ErrorAction SilentlyContinue) {
        Write-Log ""Removing leftover service registration: $svc""
        $del = & sc.exe delete $svc 2>&1
        Write-Log ""sc.exe delete $svc -> $del""
    } else {
        Write-Log ""Service $svc is not currently registered.""
    }
}
Start-Sleep -Seconds 2

# Restore each subdirectory from backup
foreach ($sub in @('ManagementService', 'WebServer', 'Runtime')) {
    $subBackup = ""$installPath\${sub}_backup""
    $subDir    = ""$installPath\$sub""
    if (Test-Path $subBackup) {
        if (Test-Path $subDir) {
            Write-Log ""Removing partial new dir: $subDir""
            try { Remove-Item $subDir -Recurse -Force -ErrorAction Stop }
            catch { Write-Log ""Failed to remove $subDir : $($_.Exception.Message)"" 'ERROR' }
        }
        Write-Log ""Renaming $subBackup -> $subDir""
        try { Rename-Item $subBackup $subDir -Force -ErrorAction Stop }
        catch { Write-Log ""Failed to rename $subBackup -> $subDir : $($_.Exception.Message)"" 'ERROR' }
    } else {
        Write-Log ""No backup for $sub - skipping.""
    }
}

# Re-register services. Split into two phases: register BOTH first, then
# start BOTH. ManagementService on older versions triggers shutdown /r on
# its first start (device-name cleanup) - if we register+start one service
# at a time, the reboot kills the script before WebServer gets registered.
# Doing all registrations up front guarantees both services come up after
# the reboot via StartupType=Automatic, even if the live start is killed.
function Register-ObdenixService {
    param([string]$Name, [string]$DisplayName, [string]$Exe)

    if (-not (Test-Path $Exe)) {
        Write-Log ""Skipping $Name register: $Exe not found"" 'WARN'
        return $false
    }

    Write-Log ""Re-registering service '$Name' at $Exe""
    try {
        New-Service -Name $Name -BinaryPathName $Exe -DisplayName $DisplayName -StartupType Automatic -ErrorAction Stop | Out-Null
        Write-Log ""New-Service '$Name' succeeded.""
    } catch {
        Write-Log ""New-Service '$Name' failed: $($_.Exception.Message)"" 'ERROR'
        return $false
    }

    # Match the failure actions the regular installer sets:
    # restart on every failure, reset period 0.
    $fa = & sc.exe failure $Name reset= 0 actions= restart/0/restart/0/restart/0 2>&1
    Write-Log ""sc.exe failure $Name -> $fa""
    return $true
}

# sc.exe start returns as soon as SCM accepts the start request - it does NOT
# wait for the service to reach Running. That is what we want here: if the
# started service decides to reboot or hangs in OnStart, the script keeps
# going instead of being killed mid-flight.
function Start-ObdenixServiceAsync {
    param([string]$Name)

    if (-not (Get-Service -Name $Name -ErrorAction SilentlyContinue)) {
        Write-Log ""Service '$Name' is not registered - skipping start."" 'WARN'
        return $false
    }

    Write-Log ""Issuing async start for '$Name' via sc.exe start...""
    $out = & sc.exe start $Name 2>&1
    Write-Log ""sc.exe start $Name -> $out""

    Start-Sleep -Seconds 2
    try {
        $state = (Get-Service -Name $Name -ErrorAction Stop).Status
        Write-Log ""Service '$Name' status after start request: $state""
    } catch {
        Write-Log ""Could not query '$Name' status: $($_.Exception.Message)"" 'WARN'
    }
    return $true
}

$mgmtExe = ""$installPath\ManagementService\Obdenix.ManagementService.exe""
$webExe  = ""$installPath\WebServer\Obdenix.WebServer.exe""

# Phase 1: register both services up front, so both survive even if the
# live start kills the script.
Write-Log ""--- Phase 1: registering services ---""
$mgmtReg = Register-ObdenixService -Name 'Obdenix.ManagementService' -DisplayName 'Obdenix ManagementService' -Exe $mgmtExe
$webReg  = Register-ObdenixService -Name 'Obdenix.WebServer'   -DisplayName 'Obdenix WebServer'         -Exe $webExe
Write-Log ""Registration summary: ManagementService=$mgmtReg WebServer=$webReg""

# Phase 2: start WebServer first (no shutdown side-effects),
# ManagementService last because it can trigger a reboot on older versions.
Write-Log ""--- Phase 2: starting services (async) ---""
$webStarted  = Start-ObdenixServiceAsync -Name 'Obdenix.WebServer'
$mgmtStarted = Start-ObdenixServiceAsync -Name 'Obdenix.ManagementService'
Write-Log ""Start summary: WebServer=$webStarted ManagementService=$mgmtStarted""

# Clean up recovery task before reboot
Write-Log ""Unregistering scheduled task '$taskName' and removing recovery script.""
Unregister-ScheduledTask -TaskName $taskName -Confirm:$false -ErrorAction SilentlyContinue
Remove-Item $MyInvocation.MyCommand.Path -Force -ErrorAction SilentlyContinue

Write-Log ""=== Recovery complete - rebooting now ===""
# Reboot to start services and runtime cleanly
Restart-Computer -Force
", overwrite: true);

            // Register recovery scheduled task (runs as SYSTEM at next startup).
            setupBuilder.ExecutePowerShell(
                "$a = New-ScheduledTaskAction -Execute 'powershell.exe' -Argument '-NoProfile -ExecutionPolicy Bypass -File \"{InstallPath}\\recovery.ps1\"'; " +
                "$t = New-ScheduledTaskTrigger -AtStartup; " +
                "$p = New-ScheduledTaskPrincipal -UserId 'SYSTEM' -RunLevel Highest; " +
                "Register-ScheduledTask -TaskName 'ObdenixRecovery' -Action $a -Trigger $t -Principal $p -Force | Out-Null",
                waitForExit: true, timeoutSeconds: 300, displayName: "Registering recovery task");

            // Pre-flight: only create the rename-style backup (ManagementService_backup,
            // WebServer_backup, Runtime_backup) when the install drive has enough free
            // space. Below the threshold, fall back to DeleteDirectory on the old install
            // dirs so the new payload has a clean landing zone — the install still
            // completes, only the rollback safety is reduced for that run.
            var keepBackup = ShouldKeepBackup(oldInstallPath);

            if (keepBackup)
            {
                LogService.Log("Backup strategy: rename old install dirs to *_backup (rollback available).");
                setupBuilder
                    .RenameDirectory(@"{OldInstallPath}\ManagementService", @"{OldInstallPath}\ManagementService_backup", continueOnFailure: true)
                    .RenameDirectory(@"{OldInstallPath}\WebServer", @"{OldInstallPath}\WebServer_backup", continueOnFailure: true)
                    .RenameDirectory(@"{OldInstallPath}\Runtime", @"{OldInstallPath}\Runtime_backup", continueOnFailure: true);
            }
            else
            {
                LogService.Log("Backup strategy: DELETE old install dirs directly (no rollback safety).");
                setupBuilder
                    .DeleteDirectory(@"{OldInstallPath}\ManagementService")
                    .DeleteDirectory(@"{OldInstallPath}\WebServer")
                    .DeleteDirectory(@"{OldInstallPath}\Runtime");
            }

            // Create directories
            setupBuilder
                .CreateDirectory(@"C:\ProgramData\Obdenix\LocalState")
                .CreateDirectory(@"C:\ProgramData\Obdenix\Environments")
                .CreateDirectory(@"C:\ProgramData\Obdenix\LocalState\ManagementServer");

            // Copy device data if needed
            if (App.RunOnObdenixBox)
            {
                setupBuilder.CopyDirectory(
                    @"C:\Users\Obdenix\AppData\Local\Obdenix",
                    @"C:\ProgramData\Obdenix");
            }

            // Grant permissions
            setupBuilder
                .GrantDirectoryPermissions(@"C:\ProgramData\Obdenix", "Users", FileSystemRights.FullControl)
                .CreateDirectory(@"C:\ProgramData\Microsoft\Crypto\RSA\MachineKeys")
                .GrantDirectoryPermissions(@"C:\ProgramData\Microsoft\Crypto\RSA\MachineKeys", "Everyone", FileSystemRights.FullControl)
                .CreateDirectory(@"C:\ProgramData\Microsoft\Crypto\Keys")
                .GrantDirectoryPermissions(@"C:\ProgramData\Microsoft\Crypto\Keys", "Everyone", FileSystemRights.FullControl);

            // Extract files from embedded 7z payload
            setupBuilder
                .Extract7zFromStream(PayloadHelper.OpenPayloadStream, "{InstallPath}", overwrite: true, "Runtime.7z")
                .DisableFsRedirection()
                .CopyFiles(overwrite: false)
                    .File(@"{InstallPath}\system32\msvcp80.dll", @"{WinDir}\system32\msvcp80.dll")
                    .File(@"{InstallPath}\system32\msvcr80.dll", @"{WinDir}\system32\msvcr80.dll")
                    .File(@"{InstallPath}\system32\icudt34.dll", @"{WinDir}\system32\icudt34.dll")
                    .File(@"{InstallPath}\system32\icuin34.dll", @"{WinDir}\system32\icuin34.dll")
                    .File(@"{InstallPath}\system32\icuuc34.dll", @"{WinDir}\system32\icuuc34.dll")
                    .File(@"{InstallPath}\system32\sapnwrfc.dll", @"{WinDir}\system32\sapnwrfc.dll")
                .End()
                .EnableFsRedirection();

            // Delete temp system32 dir
            setupBuilder.DeleteDirectory(@"{InstallPath}\system32");

            // Write Setup.config
            setupBuilder
                .WriteConfigEntry(@"C:\ProgramData\Obdenix\LocalState\Setup.config", "InstallPath", "{InstallPath}", overwrite: true)
                .WriteConfigEntry(@"C:\ProgramData\Obdenix\LocalState\Setup.config", "RunOnBox", App.RunOnObdenixBox ? "True" : "False", overwrite: true)
                .WriteConfigEntry(@"C:\ProgramData\Obdenix\LocalState\Setup.config", "InitialVersion", "{FullVersion}", overwrite: false)
                .WriteConfigEntry(@"C:\ProgramData\Obdenix\LocalState\Setup.config", "RunOnObdenixBox", App.RunOnObdenixBox ? "True" : "False", overwrite: true)
                .WriteConfigEntry(@"C:\ProgramData\Obdenix\LocalState\Setup.config", "InstallService", "True", overwrite: true)
                .WriteConfigEntry(@"C:\ProgramData\Obdenix\LocalState\Setup.config", "CreateStartMenuShortcuts", App.CreateStartMenuShortcuts ? "True" : "False", overwrite: true)
                .WriteConfigEntry(@"C:\ProgramData\Obdenix\LocalState\Setup.config", "AddToStartup", App.AddToStartup ? "True" : "False", overwrite: true)
                .WriteConfigEntry(@"C:\ProgramData\Obdenix\LocalState\Setup.config", "BlockUnencryptedConnection", App.BlockUnencryptedConnection ? "True" : "False", overwrite: true)
                .WriteConfigEntry(@"C:\ProgramData\Obdenix\LocalState\Setup.config", "WriteToRegistry", "True", overwrite: true)
                .WriteConfigEntry(@"C:\ProgramData\Obdenix\LocalState\Setup.config", "ProductName", "{ProductName}", overwrite: true)
                .WriteConfigEntry(@"C:\ProgramData\Obdenix\LocalState\Setup.config", "VersionNumber", "{VersionNumber}", overwrite: true)
                .WriteConfigEntry(@"C:\ProgramData\Obdenix\LocalState\Setup.config", "ProductPublisher", "{ProductPublisher}", overwrite: true);

            // Write the persisted versions file with the current RuntimeVersion,
            // unless one already exists.
            setupBuilder.WriteTextFile(
                @"C:\ProgramData\Obdenix\LocalState\ManagementServer\persistedVersions.json",
                @"{ ""RuntimeVersion"": ""{FullVersion}""}",
                overwrite: false);

            // Configure WebServer.config (TLS setting)
            var blockUnencrypted = App.BlockUnencryptedConnection ? "True" : "False";
            setupBuilder.ExecutePowerShell(
                "$ErrorActionPreference = 'Stop'; " +
                @"$dir = 'C:\ProgramData\Obdenix\LocalState\WebServer'; " +
                @"$path = Join-Path $dir 'WebServer.config'; " +
                "$name = 'UnsecureChannelDisabled'; " +
                $"$desired = '{blockUnencrypted}'; " +
                "if (!(Test-Path $dir)) { New-Item $dir -ItemType Directory -Force | Out-Null }; " +
                "$xml = New-Object System.Xml.XmlDocument; $loaded = $false; " +
                "if (Test-Path $path) { try { $xml.Load($path); $loaded = $true } catch { $loaded = $false } }; " +
                "if (-not $loaded -or $null -eq $xml.DocumentElement) { $xml = New-Object System.Xml.XmlDocument; " +
                "$decl = $xml.CreateXmlDeclaration('1.0','utf-8',$null); $xml.AppendChild($decl) | Out-Null; " +
                "$xml.AppendChild($xml.CreateElement('Configuration')) | Out-Null }; " +
                "$root = $xml.DocumentElement; $settings = $root.SelectSingleNode('Settings'); " +
                "if ($null -eq $settings) { $settings = $root.AppendChild($xml.CreateElement('Settings')) }; " +
                "$node = $settings.SelectSingleNode(\"Setting[@Name='$name']\"); " +
                "if ($null -eq $node) { $node = $settings.AppendChild($xml.CreateElement('Setting')); " +
                "$attr = $xml.CreateAttribute('Name'); $attr.Value = $name; $node.Attributes.Append($attr) | Out-Null }; " +
                "$node.InnerText = $desired; $xml.Save($path)",
                waitForExit: true, timeoutSeconds: 300, displayName: "Configuring WebServer");


            // Copy role/user config files
            setupBuilder
                .CopyFiles(overwrite: false)
                    .File(@"{InstallPath}\ManagementService\InstallFiles\roles.json", @"C:\ProgramData\Obdenix\LocalState\roles.json")
                    .File(@"{InstallPath}\ManagementService\InstallFiles\users.json", @"C:\ProgramData\Obdenix\LocalState\users.json")
                .End();

            // Install ManagementService + WebServer services (start deferred)
            // Start is moved to after all file operations, so a potential
            // version-check reboot in ManagementService cannot interrupt
            // further installation work.
            setupBuilder.InstallService(ManagementServiceName, "Obdenix ManagementService",
                    @"{InstallPath}\ManagementService\Obdenix.ManagementService.exe",
                    startType: ServiceStartType.Auto)
                .SetServiceFailure(ManagementServiceName,
                    resetPeriod: 0,
                    action1: ServiceFailureAction.Restart,
                    action2: ServiceFailureAction.Restart,
                    action3: ServiceFailureAction.Restart)
                .WriteRegistryKey(@"{HKLM}\SYSTEM\CurrentControlSet\Services\Obdenix.ManagementService", @"Start", "2", RegistryValueKind.DWord);

            setupBuilder.InstallService(WebServerServiceName, "Obdenix WebServer",
                    @"{InstallPath}\WebServer\Obdenix.WebServer.exe",
                    startType: ServiceStartType.Auto)
                .SetServiceFailure(WebServerServiceName,
                    resetPeriod: 0,
                    action1: ServiceFailureAction.Restart,
                    action2: ServiceFailureAction.Restart,
                    action3: ServiceFailureAction.Restart)
                .WriteRegistryKey(@"{HKLM}\SYSTEM\CurrentControlSet\Services\Obdenix.WebServer", @"Start", "2", RegistryValueKind.DWord);

            // Add certificates
            setupBuilder
                .AddCertificateToIntermediateStore(@"{InstallPath}\WebServer\Certificates\Service\Obdenix_Signing_Intermediate_CA_2029.cer")
                .AddCertificateToIntermediateStore(@"{InstallPath}\WebServer\Certificates\Service\Obdenix_Signing_Intermediate_CA_2032.cer")
                .AddCertificateToIntermediateStore(@"{InstallPath}\WebServer\Certificates\Service\Obdenix_Signing_Intermediate_CA_2035.cer")
                .AddCertificateToAuthRootStore(@"{InstallPath}\WebServer\Certificates\Service\Obdenix_CA_2045.cer")
                .AddCertificateToAuthRootStore(@"{InstallPath}\WebServer\Certificates\Service\Obdenix_CA_2039.cer");

            // Firewall rules
            setupBuilder
                .ExecutePowerShell("$r = Get-NetFirewallRule -DisplayName 'Obdenix Runtime 40404' 2> $null; if (-Not $r) {netsh advfirewall firewall add rule name='Obdenix Runtime 40404' dir=in action=allow protocol=TCP localport=40404}",
                    waitForExit: true, timeoutSeconds: 300, displayName: "Configuring firewall rule (port 40404)")
                .ExecutePowerShell("$r = Get-NetFirewallRule -DisplayName 'Obdenix Runtime 40405' 2> $null; if (-Not $r) {netsh advfirewall firewall add rule name='Obdenix Runtime 40405' dir=in action=allow protocol=TCP localport=40405}",
                    waitForExit: true, timeoutSeconds: 300, displayName: "Configuring firewall rule (port 40405)")
                .ExecutePowerShell("$r = Get-NetFirewallRule -DisplayName 'Obdenix Runtime 40408' 2> $null; if (-Not $r) {netsh advfirewall firewall add rule name='Obdenix Runtime 40408' dir=in action=allow protocol=TCP localport=40408}",
                    waitForExit: true, timeoutSeconds: 300, displayName: "Configuring firewall rule (port 40408)")
                .ExecutePowerShell("$r = Get-NetFirewallRule -DisplayName 'Obdenix Runtime 40409' 2> $null; if (-Not $r) {netsh advfirewall firewall add rule name='Obdenix Runtime 40409' dir=in action=allow protocol=TCP localport=40409}",
                    waitForExit: true, timeoutSeconds: 300, displayName: "Configuring firewall rule (port 40409)")
                .ExecutePowerShell("$r = Get-NetFirewallRule -DisplayName 'Obdenix Runtime 40410' 2> $null; if (-Not $r) {netsh advfirewall firewall add rule name='Obdenix Runtime 40410' dir=in action=allow protocol=TCP localport=40410}",
                    waitForExit: true, timeoutSeconds: 300, displayName: "Configuring firewall rule (port 40410)")
                .ExecutePowerShell("$r = Get-NetFirewallRule -DisplayName 'Obdenix Runtime 48898' 2> $null; if (-Not $r) {netsh advfirewall firewall add rule name='Obdenix Runtime 48898' dir=in action=allow protocol=TCP localport=48898}",
                    waitForExit: true, timeoutSeconds: 300, displayName: "Configuring firewall rule (port 48898)");

            // SMB signing
            setupBuilder.ExecutePowerShell(
                "Set-SmbServerConfiguration -RequireSecuritySignature $true -Confirm:$false",
                waitForExit: true, timeoutSeconds: 300, displayName: "Configuring SMB security");

            // Update performance counters (lodctr /R)
            setupBuilder.ExecuteCommand("lodctr", "/R");

            // Box-specific setup
            if (App.RunOnObdenixBox)
            {
                setupBuilder
                    .ExecuteCommand(@"{InstallPath}\ManagementService\BatchFiles\RemoveDriverDevCon.bat")
                    .ExecuteCommand(@"{InstallPath}\ManagementService\BatchFiles\FixWinRM.bat")
                    .ExecuteCommand(@"{InstallPath}\ManagementService\BatchFiles\OpenFileAccess.bat")
                    .ExecuteCommand(@"{InstallPath}\ManagementService\Update\BatchFiles\TimeResync.bat");

                setupBuilder
                    .DisableFsRedirection()
                    .CopyFiles(overwrite: true)
                        .File(@"{InstallPath}\ManagementService\Update\BatchFiles\TimeResync.bat", @"{WinDir}\system32\TimeResync.bat")
                    .End()
                    .EnableFsRedirection();

                setupBuilder
                    .WriteRegistryKey(@"{HKLM}\SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{56EB18F8-B008-4CBD-B6D2-8C97FE7E9062}\Commands\on-logon-autolaunch", "AutoRunOnLogon", "0", RegistryValueKind.DWord)
                    .WriteRegistryKey(@"{HKLM}\SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{56EB18F8-B008-4CBD-B6D2-8C97FE7E9062}\Commands\on-logon-startup-boost", "AutoRunOnLogon", "0", RegistryValueKind.DWord);

                setupBuilder
                    .WriteRegistryKey(@"{HKLM}\SYSTEM\CurrentControlSet\Services\W32Time\Config", "MaxPosPhaseCorrection", "4294967295", RegistryValueKind.DWord)
                    .WriteRegistryKey(@"{HKLM}\SYSTEM\CurrentControlSet\Services\W32Time\Config", "MaxNegPhaseCorrection", "4294967295", RegistryValueKind.DWord);

                setupBuilder.WriteRegistryKey(@"{HKLM}\SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Ciphers\Triple DES 168", "Enabled", "0", RegistryValueKind.DWord);
            }

            // Shortcuts
            setupBuilder.DeleteDirectory(@"{StartMenuProgramsDir}\{ProductName}");
            setupBuilder.DeleteDirectory(@"{CommonStartMenuProgramsDir}\{ProductName}");
            if (App.CreateStartMenuShortcuts)
            {
                setupBuilder.CreateStartMenuEntry("{CommonStartMenuProgramsDir}", "{ProductName}", @"{InstallPath}\Runtime\Obdenix.Runtime.WPF.exe");
            }

            // Autostart: startup folder shortcut + HKLM Run key
            if (App.AddToStartup)
            {
                setupBuilder.CreateStartMenuEntry("{CommonStartupDir}", "{ProductName}", @"{InstallPath}\Runtime\Obdenix.Runtime.WPF.exe");
                setupBuilder.WriteRegistryKey(@"{HKLM}\Software\Microsoft\Windows\CurrentVersion\Run", "{ProductName}", @"{InstallPath}\Runtime\Obdenix.Runtime.WPF.exe", RegistryValueKind.String);
            }
            else
            {
                setupBuilder.ExecutePowerShell(
                    "Remove-ItemProperty -Path 'HKLM:\\Software\\Microsoft\\Windows\\CurrentVersion\\Run' -Name 'Obdenix Runtime' -ErrorAction SilentlyContinue",
                    waitForExit: true,
                    timeoutSeconds: 300,
                    displayName: "Removing autostart registry entry");
            }

            // File association (.pbmx)
            setupBuilder.RegisterFileExtension(@"{InstallPath}\Runtime\Obdenix.Runtime.Wpf.exe", ".pbmx", "Obdenix Package", "Obdenix_Package");

            // Registry uninstall info
            setupBuilder.WriteRegistryKey(@"{ProductUninstallKey}", "DisplayName", "{ProductName}", RegistryValueKind.String);
            setupBuilder.WriteRegistryKey(@"{ProductUninstallKey}", "UninstallString", @"{InstallPath}\Runtime\Uninstall\uninstall.exe", RegistryValueKind.String);
            setupBuilder.WriteRegistryKey(@"{ProductUninstallKey}", "DisplayVersion", "{VersionNumber}", RegistryValueKind.String);
            setupBuilder.WriteRegistryKey(@"{ProductUninstallKey}", "URLInfoAbout", "{ProductWebSite}", RegistryValueKind.String);
            setupBuilder.WriteRegistryKey(@"{ProductUninstallKey}", "Publisher", "{ProductPublisher}", RegistryValueKind.String);
            setupBuilder.WriteRegistryKey(@"{ProductRegKey}", "InstallPath", "{InstallPath}", RegistryValueKind.String);

            // Uninstall tasks
            setupBuilder
                .AddUninstallTask(new KillProcessTask("Obdenix.Runtime.Wpf", waitForExit: true, timeoutSeconds: 10))
                .AddUninstallTask(new ExecutePowerShellTask("Remove-NetFirewallRule -DisplayName 'Obdenix Runtime 40404' -ErrorAction SilentlyContinue; Remove-NetFirewallRule -DisplayName 'Obdenix Runtime 40405' -ErrorAction SilentlyContinue; Remove-NetFirewallRule -DisplayName 'Obdenix Runtime 40408' -ErrorAction SilentlyContinue; Remove-NetFirewallRule -DisplayName 'Obdenix Runtime 40409' -ErrorAction SilentlyContinue; Remove-NetFirewallRule -DisplayName 'Obdenix Runtime 40410' -ErrorAction SilentlyContinue; Remove-NetFirewallRule -DisplayName 'Obdenix Runtime 48898' -ErrorAction SilentlyContinue", waitForExit: true, timeoutSeconds: 300) { DisplayName = "Removing firewall rules" });

            // Save uninstall manifest
            setupBuilder.SaveUninstallManifest(@"{InstallPath}/Runtime/Uninstall/uninstall.json", "{ProductName}", "{VersionNumber}", "{InstallPath}", deleteInstallDirectory: true);

            // Cleanup of old backups and the recovery task: if a version-check reboot is
            // expected on the ManagementService start, it runs before the services are
            // started (the reboot would cut the setup short); otherwise it runs after.
            var expectRebootAfterStart = IsRebootExpectedAfterServiceStart();

            if (expectRebootAfterStart)
            {
                setupBuilder.DeleteDirectory(@"{OldInstallPath}\ManagementService_backup");
                setupBuilder.DeleteDirectory(@"{OldInstallPath}\WebServer_backup");
                setupBuilder.DeleteDirectory(@"{OldInstallPath}\Runtime_backup");

                setupBuilder.ExecutePowerShell(
                    "Unregister-ScheduledTask -TaskName 'ObdenixRecovery' -Confirm:$false -ErrorAction SilentlyContinue; " +
                    @"Remove-Item '{InstallPath}\recovery.ps1' -Force -ErrorAction SilentlyContinue",
                    waitForExit: true, timeoutSeconds: 300, displayName: "Cleaning up recovery task");
            }

            // Start services (deferred from earlier so they're the last mutation).
            setupBuilder.StartService(ManagementServiceName, 30);
            setupBuilder.StartService(WebServerServiceName, 30);

            if (!expectRebootAfterStart)
            {
                setupBuilder.DeleteDirectory(@"{OldInstallPath}\ManagementService_backup");
                setupBuilder.DeleteDirectory(@"{OldInstallPath}\WebServer_backup");
                setupBuilder.DeleteDirectory(@"{OldInstallPath}\Runtime_backup");

                setupBuilder.ExecutePowerShell(
                    "Unregister-ScheduledTask -TaskName 'ObdenixRecovery' -Confirm:$false -ErrorAction SilentlyContinue; " +
                    @"Remove-Item '{InstallPath}\recovery.ps1' -Force -ErrorAction SilentlyContinue",
                    waitForExit: true, timeoutSeconds: 300, displayName: "Cleaning up recovery task");
            }

            return setupBuilder;
        }

        /// <summary>
        /// Creates a setup that only performs the rollback: stops services, deletes
        /// the newly written Runtime subdirectories, restores from the *_backup directories, and reinstalls services.
        /// </summary>
        public static SetupBuilder CreateRollbackSetup(string installPath)
        {
            var setupBuilder = new SetupBuilder();

            var oldInstallPath = installPath;
            if (File.Exists(@"C:\ProgramData\Obdenix\LocalState\Setup.config"))
            {
                try
                {
                    var configLines = File.ReadAllLines(@"C:\ProgramData\Obdenix\LocalState\Setup.config");
                    foreach (var line in configLines)
                    {
                        if (line.StartsWith("InstallPath="))
                        {
                            var oldPath = line.Substring("InstallPath=".Length).Trim();
                            if (!string.IsNullOrEmpty(oldPath))
                                oldInstallPath = oldPath;
                            break;
                        }
                    }
                }
                catch { }
            }

            setupBuilder
                .SetVariable("InstallPath", installPath)
                .SetVariable("OldInstallPath", oldInstallPath);

            // Stop and remove services + kill processes
            setupBuilder
                .StopService(ManagementServiceName, 30)
                .RemoveService(ManagementServiceName)
                .KillProcess(ManagementServiceName, waitForExit: true, timeoutSeconds: 10)
                .StopService(WebServerServiceName, 30)
                .RemoveService(WebServerServiceName)
                .KillProcess(WebServerServiceName, waitForExit: true, timeoutSeconds: 10)
                .KillProcess("Obdenix.Runtime.Wpf", waitForExit: true, timeoutSeconds: 10);

            // Delete new Runtime subdirectories
            setupBuilder
                .DeleteDirectory(@"{InstallPath}\ManagementService")
                .DeleteDirectory(@"{InstallPath}\WebServer")
                .DeleteDirectory(@"{InstallPath}\Runtime");

            // Restore from backups
            setupBuilder
                .RenameDirectory(@"{OldInstallPath}\ManagementService_backup", @"{OldInstallPath}\ManagementService", continueOnFailure: false)
                .RenameDirectory(@"{OldInstallPath}\WebServer_backup", @"{OldInstallPath}\WebServer", continueOnFailure: false)
                .RenameDirectory(@"{OldInstallPath}\Runtime_backup", @"{OldInstallPath}\Runtime", continueOnFailure: false);

            // Re-install services (using restored code)
            setupBuilder
                .InstallService(ManagementServiceName, "Obdenix ManagementService",
                    @"{OldInstallPath}\ManagementService\Obdenix.ManagementService.exe",
                    startType: ServiceStartType.Auto)
                .InstallService(WebServerServiceName, "Obdenix WebServer",
                    @"{OldInstallPath}\WebServer\Obdenix.WebServer.exe",
                    startType: ServiceStartType.Auto);

            // Cleanup: remove recovery task and script (rollback done)
            setupBuilder.ExecutePowerShell(
                "Unregister-ScheduledTask -TaskName 'ObdenixRecovery' -Confirm:$false -ErrorAction SilentlyContinue; " +
                @"Remove-Item '{InstallPath}\recovery.ps1' -Force -ErrorAction SilentlyContinue",
                waitForExit: true, timeoutSeconds: 300, displayName: "Cleaning up recovery task");

            // Start services last (same as normal install)
            setupBuilder.StartService(ManagementServiceName, 30);
            setupBuilder.StartService(WebServerServiceName, 30);

            return setupBuilder;
        }
    }
}
