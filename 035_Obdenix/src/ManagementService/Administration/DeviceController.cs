/*
 * Carries out device administration on a Windows host: restart and shutdown, computer renames,
 * keyboard layout, user and runtime resets, process memory reports, and NTP server and time zone
 * settings. The public Process* methods validate their string inputs, then call private helpers
 * that use ProcessHelper, the registry, PowerShell or the Win32 SetTimeZoneInformation call.
 * Renaming back is split in two: ProcessDeviceNameCleanupAsync saves the current host name to a
 * file and sets a temporary one, and a later CheckAndExecuteRenameFileAsync reads that file and
 * restores the name with a restart. Registry hives that refuse access are remembered and skipped
 * by both keyboard layout methods, and restart and shutdown calls share one lock.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Common.Logging;
using Obdenix.ManagementService.Core;
using Obdenix.ManagementService.Helpers;
using Obdenix.HUB.Common.PipeCommunication;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.ManagementService.Administration
{
    public class DeviceController
    {
        /// <summary>
        /// Time of the last logged timeserver failure. Failures are logged at most once every five
        /// minutes, and SetTimeserverAsync resets this to MinValue so that the next failure is
        /// logged at once.
        /// </summary>
        private DateTime _lastTimeserverLog;
        private readonly ControllerModel _controllers;

        /// <summary>
        /// Win32 call that sets the system time zone from the struct below. It returns false on
        /// failure, and SetTimezoneAsync passes that result on.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetTimeZoneInformation", CharSet = CharSet.Auto)]
        static extern bool SetTimeZoneInformation([In] ref TimeZoneInformation lpTimeZoneInformation);

        /// <summary>
        /// Mirrors the Win32 SYSTEMTIME layout as eight 16-bit fields in this exact order, so the
        /// fields must not be reordered or retyped.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SystemTime
        {
            public short year;
            public short month;
            public short dayOfWeek;
            public short day;
            public short hour;
            public short minute;
            public short second;
            public short milliseconds;
        }
        /// <summary>
        /// Mirrors the Win32 TIME_ZONE_INFORMATION layout, with fixed 32-character Unicode names.
        /// Biases are in minutes, with UTC equal to local time plus bias, so UTC+01:00 is stored as
        /// -60.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct TimeZoneInformation
        {
            public int bias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string standardName;
            public SystemTime standardDate;
            public Int32 standardBias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string daylightName;
            public SystemTime daylightDate;
            public Int32 daylightBias;
        }

        /// <summary>
        /// Orders log file names by the number after the first underscore, highest first, so
        /// 'log_12.txt' comes before 'log_3.txt'. If either name lacks that part, or the part is
        /// not an integer, it falls back to comparing the whole names as strings in reverse order.
        /// </summary>
        public class LogFileComparer : IComparer<string>
        {
            public int Compare(string logFileName1, string logFileName2)
            {
                int result;

                try
                {
                    string[] parts1 = Path.GetFileNameWithoutExtension(logFileName1).Split('_');
                    string logNumberPart1 = parts1[1];

                    string[] parts2 = Path.GetFileNameWithoutExtension(logFileName2).Split('_');
                    int logNumber2 = int.Parse(parts2[1]);

                    // The arguments are swapped so that the order is descending.
                    result = logNumber2.CompareTo(int.Parse(logNumberPart1));
                }
                catch (Exception)
                {
                    result = logFileName2.CompareTo(logFileName1);
                }
                return result;
            }
        }

        /// <summary>
        /// Holds the host name saved by ProcessDeviceNameCleanupAsync until
        /// CheckAndExecuteRenameFileAsync restores it. The existence of this file is what marks a
        /// rename as pending.
        /// </summary>
        private string _cleanNameFilePath = @"c:\ProgramData\Obdenix\nameFile.temp";
        /// <summary>
        /// Serializes restart and shutdown calls to ProcessHelper across threads.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Names of hives under HKEY_USERS that have thrown SecurityException. Both keyboard layout
        /// methods skip these names from then on, and this class never clears the set.
        /// </summary>
        private readonly HashSet<string> _deniedRegistryUsers = new HashSet<string>();

        public DeviceController(ControllerModel controllers)
        {
            _controllers = controllers;
            _lastTimeserverLog = DateTime.MinValue;
        }

        /// <summary>
        /// Restores a host name saved by ProcessDeviceNameCleanupAsync. It reads the whole file,
        /// clears it, renames the computer and requests an immediate restart. It returns false when
        /// no file exists or the saved name is empty, and true after the rename.
        /// </summary>
        public async Task<bool> CheckAndExecuteRenameFileAsync()
        {
            if (File.Exists(_cleanNameFilePath))
            {
                Log.Verbose("Name cleanup file found.");

                using (FileStream fs = File.Open(_cleanNameFilePath, FileMode.Open, FileAccess.Read))
                using (StreamReader sr = new StreamReader(fs))
                {
                    string name = await sr.ReadToEndAsync().ConfigureAwait(false);
                    sr.Close();
                    Log.Verbose($"Rename Obdenix Box to {name} and restart.");

                    // Up to version 3.4.0.13.0 the file is emptied but kept; later versions delete
                    // it. A kept empty file still makes ProcessDeviceNameCleanupAsync return
                    // false, and it makes this method return false on later calls because the name
                    // read is empty.
                    if (VersionHelper.GetCurrentVersion() <= new Obdenix.Common.Core.Versioning.ProductVersion(3, 4, 0, 13, 0))
                    {
                        using (FileStream fsw = File.Open(_cleanNameFilePath, FileMode.Create, FileAccess.Write))
                        using (StreamWriter sw = new StreamWriter(fsw))
                        {
                            await sw.WriteAsync("").ConfigureAwait(false);
                            await sw.FlushAsync().ConfigureAwait(false);
                            sw.Close();
                        }
                    }
                    else
                    {
                        File.Delete(_cleanNameFilePath);
                    }

                    // The file is already cleared at this point, so an empty name ends the pending
                    // rename without renaming.
                    if (string.IsNullOrEmpty(name)) return false;

                    await RenameDeviceAsync(name).ConfigureAwait(false);
                    // RestartAsync logs failures instead of throwing them, so true is returned
                    // even if the restart request fails.
                    RestartAsync(0);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs a restart or a shutdown after a delay given as an integer string, which is passed
        /// unchanged to ProcessHelper. Option matching is exact and case-sensitive: 'r' restarts,
        /// but 'R' or 'Restart' throws BadRequestException. A delay such as '10s' fails parsing and
        /// throws ParameterMissingException.
        /// </summary>
        public async Task ProcessDeviceControlAsync(string option, string delay)
        {
            if (string.IsNullOrWhiteSpace(option))
                throw new ParameterMissingException("option");

            if (string.IsNullOrWhiteSpace(delay) || !int.TryParse(delay.ToString(), out int delayValue))
                throw new ParameterMissingException("delay");

            switch (option)
            {
                case ("restart"):
                case ("r"):
                    await RestartAsync(delayValue).ConfigureAwait(false);
                    break;

                case ("shutdown"):
                case ("s"):
                    await ShutdownAsync(delayValue).ConfigureAwait(false);
                    break;

                default:
                    throw new BadRequestException();
            }
        }

        /// <summary>
        /// Renames the computer, then requests a restart with delay 3 on a background task, so this
        /// method completes once the rename is done without waiting for the restart. If the rename
        /// throws, no restart is requested.
        /// </summary>
        public async Task ProcessDeviceRenameAsync(string deviceName)
        {
            if (string.IsNullOrWhiteSpace(deviceName))
                throw new ParameterMissingException("name");

            await RenameDeviceAsync(deviceName).ConfigureAwait(false);
            _ = Task.Run(async () =>
            {
                await RestartAsync(3).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// First half of the name cleanup. When no cleanup file exists and the current host name is
        /// valid, it writes that name to the file and renames the computer to a random temporary
        /// name; it does not restart. It returns false without changes if the file already exists
        /// or if the name is empty or invalid.
        /// </summary>
        public async Task<bool> ProcessDeviceNameCleanupAsync()
        {
            if (File.Exists(_cleanNameFilePath)) 
                return false;

            // Reads the host name from the TCP/IP parameters. A missing value yields the empty
            // default, which leads to the warning below.
            var currentName = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\Tcpip\Parameters", "Hostname", String.Empty);
            // Accepts dot-separated labels of 1 to 63 letters, digits or hyphens that do not begin
            // or end with a hyphen. 'BOX-01' passes, while '-BOX' or 'BOX_01' fails.
            var regexPattern = @"^([a-zA-Z\d]([a-zA-Z\d-]{0,61}[a-zA-Z\d])?\.)*[a-zA-Z\d]([a-zA-Z\d-]{0,61}[a-zA-Z\d])?$";
            if (String.IsNullOrEmpty(currentName))
            {
                Log.Warning("Current name could no be read. Please rename manually");
                return false;
            }
            else if (!Regex.IsMatch(currentName, regexPattern))
            {
                Log.Warning("Current name is an invalid windows device name. Please rename manually.");
                return false;
            }

            Random rand = new Random();
            // The temporary name is 'PB' plus four characters from A-Z and 0-9, for example
            // 'PB7QX2', so it is always six characters long.
            var tempName = $"PB{new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", 4)
              .Select(s => s[rand.Next(s.Length)]).ToArray())}";

            // CreateNew throws if the file has appeared since the check above, so an existing
            // saved name is never overwritten.
            using (var fs = File.Open(_cleanNameFilePath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None))
            using (StreamWriter sw = new StreamWriter(fs))
            {
                await sw.WriteAsync(currentName).ConfigureAwait(false);
                await sw.FlushAsync().ConfigureAwait(false);
                sw.Close();
                Log.Verbose($"Name cleanup file written. Rename to temporary name {tempName} and restart.");
                // The name is written and flushed before the rename, so it stays saved even if the
                // rename throws. That exception propagates to the caller.
                await RenameDeviceAsync(tempName).ConfigureAwait(false);

                return true;
            }
        }

        /// <summary>
        /// Sets the first preloaded keyboard layout, the value named '1' under Keyboard
        /// Layout\Preload, to lanKey in every loaded user hive where that value already exists.
        /// Hives without the value are left unchanged, and lanKey is written as given without any
        /// check of its format.
        /// </summary>
        public void ProcessSetKeyboardLayout(string lanKey)
        {
            foreach (string userKey in Microsoft.Win32.Registry.Users.GetSubKeyNames())
            {
                if (_deniedRegistryUsers.Contains(userKey))
                    continue;

                try
                {
                    using (Microsoft.Win32.RegistryKey preloadKey = Microsoft.Win32.Registry.Users.OpenSubKey(userKey + @"\" + @"Keyboard Layout\Preload", true))
                    {
                        if (preloadKey != null && preloadKey.GetValue("1") != null)
                        {
                            preloadKey.SetValue("1", lanKey);
                        }
                    }
                }
                catch (System.Security.SecurityException e)
                {
                    // Recording the hive here means later calls skip it instead of failing again.
                    // Other exception types are not caught, so they stop the loop.
                    _deniedRegistryUsers.Add(userKey);
                    Log.Error(e);
                }
            }
        }

        /// <summary>
        /// Returns the first preloaded layout of the loaded hive whose volatile USERNAME is exactly
        /// "Obdenix" (case-sensitive), or null if there is none.
        /// </summary>
        public string ProcessGetKeyboardLayout()
        {
            foreach (string userKey in Microsoft.Win32.Registry.Users.GetSubKeyNames())
            {
                if (_deniedRegistryUsers.Contains(userKey))
                    continue;

                try
                {
                    using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.Users.OpenSubKey(userKey + @"\Volatile Environment"))
                    {
                        if (key != null)
                        {
                            string? username = key.GetValue("USERNAME") as string;
                            if (username != null && username.Equals("Obdenix"))
                            {
                                using (Microsoft.Win32.RegistryKey _key = Microsoft.Win32.Registry.Users.OpenSubKey(userKey + @"\Keyboard Layout\Preload"))
                                {
                                    if (_key != null)
                                    {
                                        string? val = _key.GetValue("1") as string;

                                        if (val != null && !string.IsNullOrEmpty(val))
                                        {
                                            return val;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Security.SecurityException e)
                {
                    // Shares the denied set with ProcessSetKeyboardLayout, so a hive denied here
                    // is also skipped when layouts are set.
                    _deniedRegistryUsers.Add(userKey);
                    Log.Error(e);
                }
            }
            return null;
        }

        /// <summary>
        /// Copies the default roles.json and users.json from Update\InstallFiles, next to the
        /// running assembly, over the files in LocalState, replacing any existing ones, and then
        /// restarts with no delay. Missing default files are skipped. If LocalState does not exist,
        /// only the restart happens.
        /// </summary>
        public async Task ProcessUserResetAsync(NamedPipeClient pipeClient)
        {
            var localStatePath = new DirectoryInfo(StringConstants.ObdenixUserLocalStateDir);
            if (localStatePath.Exists)
            {
                var parent = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var defaultUserFile = Path.Combine(parent, @"Update\InstallFiles\roles.json");
                var defaultRightFile = Path.Combine(parent, @"Update\InstallFiles\users.json");

                if (File.Exists(defaultUserFile))
                    File.Copy(defaultUserFile, Path.Combine(localStatePath.FullName, "roles.json"), true);

                if (File.Exists(defaultRightFile))
                    File.Copy(defaultRightFile, Path.Combine(localStatePath.FullName, "users.json"), true);
            }

            await RestartAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Resets the runtime to its installed state. It asks the pipe server to start the runtime
        /// restart tool, waits for the runtime processes to exit, deletes the log files, wipes
        /// LocalState except the Logs folder and setup.config, restores the default roles.json and
        /// users.json, and restarts.
        /// </summary>
        public async Task ProcessRuntimeResetAsync(NamedPipeClient pipeClient)
        {
            var requestQuit = new PipeServerRequest() { MessageType = "StartRuntimeRestartTool" };
            using (var pipeTimeout = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
            {
                // The 5-second token bounds the pipe request. Any exception from the request
                // leaves this method before anything is deleted.
                await pipeClient.Request(requestQuit, ".", pipeTimeout.Token).ConfigureAwait(false);
            }

            // Wait until the LocalState-owning processes are gone, bounded by a deadline,
            // before touching LocalState, so the deletion below does not run into file locks.
            var lockingProcessNames = new[] { "Obdenix.Runtime.Wpf", "CefSharp.BrowserSubprocess" };
            var waitDeadline = DateTime.UtcNow.AddSeconds(15);
            // Polls every 200 ms, so the loop runs at most about 75 times before the 15-second
            // deadline.
            while (GetRunningProcessNames(lockingProcessNames).Count > 0 && DateTime.UtcNow < waitDeadline)
            {
                await Task.Delay(200).ConfigureAwait(false);
            }

            // Deadline hit with those processes still running: the wipe below may still
            // fail with file locks, but that is preferable to waiting forever.
            var stuckNames = GetRunningProcessNames(lockingProcessNames);
            if (stuckNames.Count > 0)
                await Log.Warning($"ProcessRuntimeResetAsync: process(es) [{string.Join(", ", stuckNames)}] did not exit within the 15s wait deadline; proceeding with the LocalState wipe while they may still hold file locks.").ConfigureAwait(false);

            await Log.DeleteLogFilesAsync().ConfigureAwait(false);

            var localStatePath = new DirectoryInfo(StringConstants.ObdenixUserLocalStateDir);
            if (localStatePath.Exists)
            {
                // try to delete all subdirectories and files, except for the Log directory
                foreach (DirectoryInfo directory in localStatePath.EnumerateDirectories())
                {
                    if (directory.Name == "Logs")
                        continue;

                    // A delete that still fails after its retries propagates and stops the reset,
                    // so later folders, files and the restart are not processed.
                    await DeleteWithRetryAsync(() => Directory.Delete(directory.FullName, true)).ConfigureAwait(false);
                }

                foreach (var file in localStatePath.GetFiles())
                {
                    // setup.config is matched ignoring case, so 'Setup.Config' is kept as well.
                    if (file.Name.Equals("setup.config", StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    await DeleteWithRetryAsync(() => file.Delete()).ConfigureAwait(false);
                }

                // Same default file copy as in ProcessUserResetAsync. It is done after the wipe so
                // that the wipe cannot delete the copies.
                var parent = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var defaultUserFile = Path.Combine(parent, @"Update\InstallFiles\roles.json");
                var defaultRightFile = Path.Combine(parent, @"Update\InstallFiles\users.json");

                if (File.Exists(defaultUserFile))
                    File.Copy(defaultUserFile, Path.Combine(localStatePath.FullName, "roles.json"), true);

                if (File.Exists(defaultRightFile))
                    File.Copy(defaultRightFile, Path.Combine(localStatePath.FullName, "users.json"), true);
            }

            await RestartAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the names from the list that have at least one running process.
        /// GetProcessesByName matches the name without the .exe extension.
        /// </summary>
        private static List<string> GetRunningProcessNames(string[] processNames) =>
            processNames.Where(name => Process.GetProcessesByName(name).Length > 0).ToList();

        /// <summary>
        /// Runs <paramref name="deleteAction"/>, retrying up to three times with a 250 ms
        /// delay only on <see cref="IOException"/> (file still held by a just-exited
        /// process). <see cref="UnauthorizedAccessException"/> is not retried.
        /// </summary>
        private static async Task DeleteWithRetryAsync(Action deleteAction, int maxAttempts = 3, int delayMs = 250)
        {
            // With the defaults there are three attempts and two waits of 250 ms. An IOException
            // on the last attempt fails the filter and reaches the caller.
            for (int attempt = 1; attempt <= maxAttempts; attempt++)
            {
                try
                {
                    deleteAction();
                    return;
                }
                catch (IOException) when (attempt < maxAttempts)
                {
                    await Task.Delay(delayMs).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Asks ProcessHelper to shut down after the delay while holding the shared lock. Any
        /// exception is logged and not rethrown, so callers cannot tell a failed request from a
        /// successful one.
        /// </summary>
        private async Task ShutdownAsync(int delay = 0)
        {
            try
            {
                lock (_lock)
                {
                    ProcessHelper.Shutdown(delay);
                }
            }
            catch (Exception e)
            {
                await Log.Error(e.ToString()).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same as ShutdownAsync but for a restart. It is internal and is also called by
        /// RuntimeObserverController. Failures are logged, never thrown.
        /// </summary>
        internal async Task RestartAsync(int delay = 0)
        {
            try
            {
                lock (_lock)
                {
                    ProcessHelper.Restart(delay);
                }
            }
            catch (Exception e)
            {
                await Log.Error(e.ToString()).ConfigureAwait(false);
            }
        }

        private async Task RenameDeviceAsync(string newName)
        {
            try
            {
                // Doubles each straight or curly single quote because the name goes into a
                // single-quoted PowerShell string, where a doubled quote stands for one quote. For
                // example, Bob's becomes Bob''s.
                string escapedName = Regex.Replace(newName, "['\u2018\u2019\u201A\u201B]", "$0$0");
                await ProcessHelper.RunPowerShellCommandAsync($"Rename-Computer -NewName '{escapedName}' -Force").ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Matches the PowerShell message for renaming to the current name. The \1 requires
                // the same name in both places, and in that case the rename counts as done.
                string regexPattern = @"Skip computer (.*) with new name \1 because the new name is the same as the current name.";

                if (Regex.Match(e.Message, regexPattern).Success)
                {
                    return;
                }

                throw;
            }
        }

        /// <summary>
        /// Memory figures for every process whose name contains "Obdenix", ignoring case.
        /// JObject.Add throws on a duplicate key, so two processes with the same name make the
        /// whole call fail.
        /// </summary>
        public JObject GetObdenixProcessesMemory()
        {
            JObject result = new JObject();
            var processes = Process.GetProcesses();

            foreach (Process process in processes)
            {
                if (process.ProcessName.Contains("Obdenix", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Both sizes are in bytes.
                    JObject processValue = new JObject()
                    {
                        { "PrivateMemorySize64", process.PrivateMemorySize64 },
                        { "WorkingSet64", process.WorkingSet64 },
                    };

                    result.Add(process.ProcessName, processValue);
                }
            }

            return result;
        }

        /// <summary>
        /// Applies a timeserver if one is given and a time zone ID if one is given; either can be
        /// skipped. Timeserver failures are only logged. A time zone that cannot be applied throws
        /// InvalidTimeZoneException, and an unknown ID throws from FindSystemTimeZoneById.
        /// </summary>
        public async Task ProcessSetTimeserverAsync(string timeserver, string timeZone)
        {
            if (!string.IsNullOrWhiteSpace(timeserver))
                await SetTimeserverAsync(timeserver).ConfigureAwait(false);

            if (!string.IsNullOrEmpty(timeZone))
                if (!await SetTimezoneAsync(timeZone).ConfigureAwait(false)) throw new InvalidTimeZoneException("Timezone could not be set");
        }

        public async Task<string> ProcessCheckTimeserverAsync()
        {
            JObject ts = await GetTimeserverAsync().ConfigureAwait(false);
            // GetTimeserverAsync returns null after any registry error. Because it opens its key
            // for writing, this case is reported as missing admin rights.
            if (ts == null) return "{\"State\": \"Admin rights required.\"}";
            string server = ts.Value<string>("Server");
            bool state = await CheckTimeserverAsync(server).ConfigureAwait(false);

            // Builds the JSON by hand. State is written as an unquoted JSON boolean in lower case,
            // and the other values are written as strings.
            return $"{{\"Timeserver\": \"{ server}\", \"Timezone\":\"{ts.Value<string>("Timezone")}\", \"State\": { state.ToString().ToLower()}, \"LocalTime\": \"{ts.Value<string>("LocalTime")}\"}}";
        }

        public async Task<bool> CheckTimeserverAsync()
        {
            JObject ts = await GetTimeserverAsync().ConfigureAwait(false);
            return await CheckTimeserverAsync(ts.Value<string>("Server")).ConfigureAwait(false);
        }

        /// <summary>
        /// Checks reachability only. It resolves the host, sends one 48-byte NTP client request
        /// over UDP port 123 to the first resolved address, and returns true as soon as any reply
        /// arrives within the 5-second receive timeout. The content of the reply is not examined.
        /// </summary>
        private async Task<bool> CheckTimeserverAsync(string timeserver)
        {
            try
            {
                // NTP message size - 16 bytes of the digest (RFC 2030)
                byte[] ntpData = new byte[48];
                // 0x1B sets the NTP header to leap indicator 0, version 3 and mode 3, which is a
                // client request.
                ntpData[0] = 0x1B;
                var addresses = Dns.GetHostEntry(timeserver).AddressList;
                var ipEndPoint = new IPEndPoint(addresses[0], 123);
                var socket = new Socket(ipEndPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                socket.ReceiveTimeout = 5000;
                socket.Connect(ipEndPoint);
                socket.Send(ntpData);
                socket.Receive(ntpData);
                socket.Close();

                return true;
            }
            catch (Exception e)
            {
                // Failures are logged at most once per five minutes, but every failure still
                // returns false.
                if (_lastTimeserverLog.AddMinutes(5) < DateTime.Now)
                {
                    _lastTimeserverLog = DateTime.Now;
                    await Log.Error(e, "Timeserver not available.").ConfigureAwait(false);
                }
                return false;
            }
        }

        /// <summary>
        /// Collects the first configured NTP server, the local time zone ID and the local time
        /// formatted as 'yyyy-MM-dd HH:mm:ss'. The key is opened for writing, and any exception,
        /// including a denied open, is logged and turned into null.
        /// </summary>
        private async Task<JObject> GetTimeserverAsync()
        {
            try
            {
                string? server = null;
                using (var timeserverKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\W32Time\Parameters", true))
                {
                    if (timeserverKey != null)
                    {
                        server = timeserverKey.GetValue("NtpServer", Microsoft.Win32.RegistryValueKind.String) as string;
                        // Keeps only the text before the first comma, so 'a.example,b' becomes
                        // 'a.example'.
                        if (server.Contains(','))
                            server = server.Split(',')[0];
                        timeserverKey.Close();
                    }
                }

                var jsonObj = new JObject();
                // Server stays null if the key does not exist.
                jsonObj.Add("Server", server);
                jsonObj.Add("Timezone", TimeZoneInfo.Local.Id);
                jsonObj.Add("LocalTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                return jsonObj;
            }
            catch (Exception e)
            {
                await Log.Error(e.ToString()).ConfigureAwait(false);
                return null;
            }
        }

        /// <summary>
        /// Writes the NTP server name into the W32Time parameters. Errors are logged, not thrown.
        /// </summary>
        private async Task SetTimeserverAsync(string timeserver)
        {
            try
            {
                _lastTimeserverLog = DateTime.MinValue;
                using (var timeserverKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\W32Time\Parameters", true))
                {
                    if (timeserverKey != null)
                    {
                        timeserverKey.SetValue("NtpServer", timeserver, Microsoft.Win32.RegistryValueKind.String);
                        timeserverKey.Close();
                    }
                }
            }
            catch (Exception e)
            {
                await Log.Error(e.ToString()).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Applies a Windows time zone ID. An ID equal to the current one returns true without any
        /// call; otherwise the .NET zone is converted to the Win32 struct and applied.
        /// </summary>
        private async Task<bool> SetTimezoneAsync(string timezoneId)
        {
            if (string.IsNullOrEmpty(timezoneId))
                return false;

            if (TimeZoneInfo.Local.Id.Equals(timezoneId))
                return true;

            TimeZoneInformation tziLocal = ParseTimeZoneInformation(TimeZoneInfo.FindSystemTimeZoneById(timezoneId));
            bool result = SetTimeZoneInformation(ref tziLocal);

            if (result)
            {
                // change time zone data for login screen
                using (var changedTimeZoneKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\TimeZoneInformation", true))
                {
                    if (changedTimeZoneKey != null)
                    {
                        // Written only after the Win32 call has succeeded. If the key is missing,
                        // this step is skipped without any error.
                        changedTimeZoneKey.SetValue("TimeZoneKeyName", timezoneId, Microsoft.Win32.RegistryValueKind.String);
                        changedTimeZoneKey.Close();
                    }
                }
            }

            // Clears the cached zone data in .NET so that later reads of TimeZoneInfo.Local,
            // including the early-return check above, see the new zone.
            TimeZoneInfo.ClearCachedData();

            return result;
        }

        /// <summary>
        /// Converts a .NET time zone to the Win32 struct, using the daylight rule in force now. For
        /// example, a UTC+01:00 zone with a one-hour daylight delta gives bias -60 and daylightBias
        /// -60. standardBias is always 0.
        /// </summary>
        private static TimeZoneInformation ParseTimeZoneInformation(TimeZoneInfo netTzi)
        {
            if (netTzi == null) throw new ArgumentNullException(nameof(netTzi));

            TimeZoneInformation tzi = new TimeZoneInformation()
            {
                bias = ((int)netTzi.BaseUtcOffset.TotalMinutes) * -1,
                standardBias = 0,
                standardName = netTzi.StandardName,
                daylightName = netTzi.DaylightName ?? String.Empty
            };

            DateTime currentDate = DateTime.Now;
            // Only the adjustment rule whose date range contains the current moment is used. A
            // zone without daylight time, or without such a rule, gets no transitions.
            TimeZoneInfo.AdjustmentRule? adjustment = netTzi.SupportsDaylightSavingTime ? netTzi.GetAdjustmentRules()?.FirstOrDefault(ar => ar.DateStart <= currentDate && ar.DateEnd > currentDate) : null;

            if (adjustment != null)
            {
                SystemTime daylightTransitionStart = ParseSystemTime(adjustment.DaylightTransitionStart);
                SystemTime daylightTransitionEnd = ParseSystemTime(adjustment.DaylightTransitionEnd);

                // Win32 names each date after the period it starts: the change into daylight time
                // goes in daylightDate, and the change back goes in standardDate.
                tzi.daylightDate = daylightTransitionStart;
                tzi.standardDate = daylightTransitionEnd;

                tzi.daylightBias = ((int)adjustment.DaylightDelta.TotalMinutes) * -1;
            }
            else
            {
                // An all-zero transition has month 0, which Win32 reads as no daylight transition.
                tzi.daylightDate = new SystemTime() { year = 0, month = 0, dayOfWeek = 0, day = 0, hour = 0, minute = 0, second = 0, milliseconds = 0 };
                tzi.standardDate = new SystemTime() { year = 0, month = 0, dayOfWeek = 0, day = 0, hour = 0, minute = 0, second = 0, milliseconds = 0 };
                tzi.daylightBias = 0;
            }

            return tzi;
        }

        /// <summary>
        /// Converts a .NET transition to a recurring Win32 date. Year 0 selects the day-in-month
        /// format, where day holds the week of the month from 1 to 5, and 5 means the last week.
        /// For example, the last Sunday of March at 02:00 becomes month 3, dayOfWeek 0, day 5, hour
        /// 2.
        /// </summary>
        private static SystemTime ParseSystemTime(TimeZoneInfo.TransitionTime transTime)
        {
            SystemTime systemTime = new SystemTime()
            {
                year = 0,
                month = (short)transTime.Month,
                dayOfWeek = (short)transTime.DayOfWeek,
                day = (short)transTime.Week,  // This may look wrong but it's what Microsoft says to do!
                hour = (short)transTime.TimeOfDay.Hour,
                minute = (short)transTime.TimeOfDay.Minute,
                second = (short)transTime.TimeOfDay.Second,
                milliseconds = (short)transTime.TimeOfDay.Millisecond
            };

            return systemTime;
        }
    }
}
