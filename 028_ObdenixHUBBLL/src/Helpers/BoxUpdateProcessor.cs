/*
 * Keeps a box runtime update package on disk, unpacks it and installs it on connected boxes. The
 * package folder comes from a database setting. A file watcher on the final package name, plus an
 * explicit call after each download or upload, re-extracts the package, refreshes
 * AvailableBoxVersion and AvailableBoxBranch and pushes both to SignalR clients. Run must be
 * called once to start the watcher, do a first extraction and start a 10 s timer. Each tick, when
 * auto-update is enabled, starts an update for every pooled box older than the available version
 * and then starts a background download. Downloads and uploads share one in-progress flag, and
 * extraction is serialized by a lock.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Obdenix.HUB.BLL.SignalR.Services.BoxOverview;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Data.Repositories;
using Serilog;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Xml.Linq;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.BoxConnection.Shared.Enum;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Helpers;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Common.SignalR;
using Obdenix.HUB.Data.Common.Helpers;
using Environment = System.Environment;

namespace Obdenix.HUB.BLL.Helpers
{
    public class BoxUpdateProcessor
    {
        /// <summary>
        /// Set while a download or upload is writing the package. DownloadUpdateFileAsync then
        /// returns quietly, while UploadUpdateFileFromClient throws; both clear the flag in their
        /// finally blocks.
        /// </summary>
        private bool _isDownloadingUpdateFile = false;
        private System.Timers.Timer? _boxesAutoUpdateTimer;

        /// <summary>
        /// The timer period. ReportAutoUpdateTickFailed divides it by 1000 to log the retry delay
        /// as 10 s.
        /// </summary>
        private const int BoxesAutoUpdateIntervalMs = 10000;
        /// <summary>
        /// With 6 and a 10 s tick, a failure that keeps repeating with the same message is logged
        /// at counts 0, 6, 12 and so on, about once a minute.
        /// </summary>
        private const int AutoUpdateFailureLogInterval = 6;

        /// <summary>
        /// Counts consecutive failed ticks. ReportAutoUpdateTickSucceeded resets it together with
        /// _lastAutoUpdateFailure.
        /// </summary>
        private int _autoUpdateFailures;
        /// <summary>
        /// The last message that was logged, so that a failure with a different message is logged
        /// at once instead of waiting for the interval.
        /// </summary>
        private string? _lastAutoUpdateFailure;

        private string _connectionString;
        /// <summary>
        /// Each get builds a new SQL Server context with the shared retry policy. The caller owns
        /// it and must dispose it, as the using blocks below do, and two gets yield two independent
        /// contexts.
        /// </summary>
        private ObdenixHubDataBaseContext DBContext
        {
            get
            {
                var optionsBuilder = new DbContextOptionsBuilder<ObdenixHubDataBaseContext>();
                optionsBuilder.UseSqlServer(_connectionString, SqlServerRetryPolicy.Configure);
                return new ObdenixHubDataBaseContext(optionsBuilder.Options);
            }
        }

        /// <summary>
        /// Replaced by each StartUpdateDirectoryWatch call; Reset disables and disposes the
        /// previous instance first.
        /// </summary>
        private FileSystemWatcher? _watcher;
        private readonly ObdenixBoxConnection _obdenixBoxConnection;
        private readonly ISignalrBoxOverviewNotificationService _signalrBoxOverviewNotificationService;

        // Written next to ObdenixRuntime.pbux and holds the branch the cached update package was downloaded from
        private const string BranchMarkerFileName = "ObdenixRuntime.branch";
        public const string MasterBranch = "master";
        public const string DevBranch = "dev_master";

        /// <summary>
        /// Read once when the type loads. It decides which version display form is used and whether
        /// ValidateBranch accepts names other than the two fixed branches.
        /// </summary>
        private static readonly bool IsDevelopmentEnvironment = string.Equals(Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT"), "Development", StringComparison.OrdinalIgnoreCase);

        // Only a development build may pick a branch other than master or dev_master
        private static readonly Regex SafeBranchNameRegex = new("^[A-Za-z0-9._/-]+$", RegexOptions.Compiled);

        // Only the /version endpoint is needed here
        private const string BoxUpdateFileVersionUrlTemplate = "https://updatepipelines.example/products/Obdenix/{0}/version";

        /// <summary>
        /// Shared, static client used only for the version lookups in
        /// GetUpstreamVersionForBranchAsync.
        /// </summary>
        private static readonly HttpClient VersionHttpClient = new HttpClient();

        /// <summary>
        /// Queries the database on every call through BoxUpdatePackageFolder. Only the "\\"
        /// sentinel returned for a missing setting maps to the default folder; any stored value,
        /// even an empty one, is used as is.
        /// </summary>
        private string GetFullPath()
        {
            string path = BoxUpdatePackageFolder();
            if (path == "\\")
            {
                return HubDataFolderDefaults.BoxUpdateFolder;
            }
            return path;
        }

        /// <summary>
        /// Serializes ExtractUpdateFile between watcher events, the explicit calls after a download
        /// or upload, Run and Reset.
        /// </summary>
        private readonly object _fileExtractingLockObject = new object();

        public BoxUpdateProcessor(IConfiguration configuration, ObdenixBoxConnection obdenixBoxConnection, IServiceProvider serviceProvider)
        {
            _signalrBoxOverviewNotificationService = (ISignalrBoxOverviewNotificationService)serviceProvider.GetService(typeof(ISignalrBoxOverviewNotificationService))!;
            _obdenixBoxConnection = obdenixBoxConnection;
            // Read once here; every DBContext get uses this value.
            _connectionString = configuration["ConnectionStrings:ObdenixConnection"];
        }

        public bool IsDownloadingUpdateFile { get => _isDownloadingUpdateFile;}

        /// <summary>
        /// Set by ExtractUpdateFile from the package's version.txt and reset to null when
        /// extraction fails. While it is null, the timer starts no box updates.
        /// </summary>
        public BoxVersion? AvailableBoxVersion { get; set; } = null;

        /// <summary>
        /// Branch the cached update package was built from; null for a package without branch marker, e.g. one uploaded by the UI.
        /// </summary>
        public string? AvailableBoxBranch { get; private set; } = null;

        /// <summary>
        /// total version with build number. In development returns build number, release number only otherwise
        /// </summary>
        public string? AvailableBoxVersionDisplayString
        {
            get
            {
                if (AvailableBoxVersion == null)
                {
                    return null;
                }
                // Outside development ToString is used; in development ToFullString adds the build
                // number, as the summary states.
                if (!IsDevelopmentEnvironment)
                {
                    return AvailableBoxVersion.ToString();
                }
                return AvailableBoxVersion.ToFullString();
            }
        }

        /// <summary>
        /// The watcher starts first so that a package written during start-up is noticed. The 2 s
        /// sleep blocks the caller, and the explicit extraction then loads a package already on
        /// disk, which raises no watcher event. The timer is created last.
        /// </summary>
        public void Run()
        {
            StartUpdateDirectoryWatch();
            Thread.Sleep(2000);
            ExtractUpdateFile();

            _boxesAutoUpdateTimer = new System.Timers.Timer(BoxesAutoUpdateIntervalMs);
            _boxesAutoUpdateTimer.Elapsed += BoxesAutoUpdateTimer_OnTimedEvent;
            // Elapsed fires on thread-pool threads every 10 s whether or not the previous tick has
            // finished, so a slow tick can overlap the next.
            _boxesAutoUpdateTimer.AutoReset = true;
            _boxesAutoUpdateTimer.Enabled = true;
        }
        /// <summary>
        /// If auto-update is off, the tick counts as a success and ends any failure streak. Box
        /// updates are started without being awaited, so their errors never reach this catch; only
        /// errors from reading the setting or walking the pool do.
        /// </summary>
        private async void BoxesAutoUpdateTimer_OnTimedEvent(Object? source, ElapsedEventArgs e)
        {
            try
            {
                if (!BoxAutoUpdate())
                {
                    ReportAutoUpdateTickSucceeded();
                    return;
                }

                foreach (var box in ObdenixBoxesPool.Boxes)
                {
                    var boxVersion = new BoxVersion(box.Value.RuntimeVersion);
                    // A box is updated only when the available version compares greater than its
                    // own; an equal or newer box is skipped. A branch switch alone never starts an
                    // update from here.
                    if (AvailableBoxVersion != null && BoxVersion.Compare(AvailableBoxVersion, boxVersion, true) > 0)
                    {
                        // The box id is passed both as the key and as the last connection-info
                        // argument. UpdateBoxAsync validates inside its own task, so a box that is
                        // not working or is already updating fails only there.
                        _ = UpdateBoxAsync(box.Key, new BoxConnection.Models.BoxConnectionInfo(box.Value.Name, box.Value.IPAddress, box.Value.Username, box.Value.Password, box.Value.ConnectionEncrypted, box.Value.JwtPrivateKey, box.Value.IsHubAuthTrusted, box.Key));
                        // Staggers update starts by one second per box, which also lengthens the
                        // tick.
                        Thread.Sleep(1000);
                    }
                }

                ReportAutoUpdateTickSucceeded();

                // The download starts after the loop, so the boxes in this tick use the package
                // extracted earlier; a newly downloaded package only affects later ticks.
                // DownloadUpdateFileAsync returns at once if a download is already running.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await DownloadUpdateFileAsync();
                    }
                    catch
                    {
                        // Already logged in DownloadUpdateFileAsync; nothing to do for the caller
                    }
                });
            }
            catch (Exception ex)
            {
                ReportAutoUpdateTickFailed(ex);
            }
        }

        private void ReportAutoUpdateTickSucceeded()
        {
            // With no failure streak there is nothing to announce, so success is logged only once
            // after a recovery.
            if (_autoUpdateFailures == 0)
            {
                return;
            }

            Log.Information("The Obdenix Box auto-update check works again after {Failures} failed attempts.",
                _autoUpdateFailures);
            _autoUpdateFailures = 0;
            _lastAutoUpdateFailure = null;
        }

        private void ReportAutoUpdateTickFailed(Exception exception)
        {
            // GetBaseException reaches the innermost exception, so the AggregateException raised
            // by the blocking .Result calls in the setting readers is reported with its real
            // cause.
            var message = exception.GetBaseException().Message;
            var messageChanged = !string.Equals(message, _lastAutoUpdateFailure, StringComparison.Ordinal);

            // Trace: failure 1 with count 0 is logged; counts 1 to 5 with the same message stay
            // silent; count 6 is logged again; a changed message is logged at any count. The
            // counter is raised after this check.
            if (_autoUpdateFailures == 0 || messageChanged
                                         || _autoUpdateFailures % AutoUpdateFailureLogInterval == 0)
            {
                Log.Error(exception,
                    "The Obdenix Box auto-update check failed and was skipped: {Message} Trying again in {Interval:n0} s.",
                    message, BoxesAutoUpdateIntervalMs / 1000);
                _lastAutoUpdateFailure = message;
            }

            _autoUpdateFailures++;
        }

        /// <summary>
        /// null, empty or whitespace means master. Any branch other than master or dev_master is rejected outside of a development build or when it is not a safe name.
        /// </summary>
        private static string? ValidateBranch(string? branch)
        {
            if (string.IsNullOrWhiteSpace(branch))
            {
                return MasterBranch;
            }

            // The fixed branches compare case-insensitively after trimming, so " Dev_Master "
            // returns the canonical "dev_master".
            var trimmed = branch.Trim();

            if (string.Equals(trimmed, MasterBranch, StringComparison.OrdinalIgnoreCase))
            {
                return MasterBranch;
            }

            if (string.Equals(trimmed, DevBranch, StringComparison.OrdinalIgnoreCase))
            {
                return DevBranch;
            }

            // Outside development any other name, such as "feature/x", is rejected with null.
            if (!IsDevelopmentEnvironment)
            {
                return null;
            }

            if (!SafeBranchNameRegex.IsMatch(trimmed))
            {
                return null;
            }

            // ".", "./", "../" and the like are not branch names
            if (trimmed.StartsWith(".") || trimmed.Contains(".."))
            {
                return null;
            }

            return trimmed;
        }

        private static string ResolveEffectiveBranch(string? branch)
        {
            // Unlike ValidateBranch, a rejected name falls back quietly to master, so a production
            // request for "feature/x" downloads master.
            return ValidateBranch(branch) ?? MasterBranch;
        }

        /// <summary>
        /// Upstream box runtime version of the branch, or null when the branch is rejected or the version cannot be fetched.
        /// </summary>
        public static async Task<BoxVersion?> GetUpstreamVersionForBranchAsync(string? branch)
        {
            var resolvedBranch = ValidateBranch(branch);
            // A rejected branch returns null without any HTTP request.
            if (resolvedBranch == null)
            {
                return null;
            }

            try
            {
                // Only a validated branch is inserted into the URL path.
                using var request = new HttpRequestMessage(HttpMethod.Get, string.Format(BoxUpdateFileVersionUrlTemplate, resolvedBranch));
                using var response = await VersionHttpClient.SendAsync(request);

                if (!response.IsSuccessStatusCode)
                {
                    Log.Warning("Box runtime version endpoint returned {StatusCode} for branch '{Branch}'", (int)response.StatusCode, resolvedBranch);
                    return null;
                }

                var content = await response.Content.ReadAsStringAsync();
                // The whole response body is parsed as the version; an exception from parsing is
                // caught below and yields null.
                return new BoxVersion(content);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to fetch box runtime version for branch '{Branch}'", resolvedBranch);
                return null;
            }
        }

        /// <summary>
        /// Downloads the update file from Obdenix
        /// </summary>
        /// <param name="branch">Branch to pull from; null, empty or "master" means master.</param>
        public async Task DownloadUpdateFileAsync(string? branch = null)
        {
            // A running download or upload makes this call a no-op, while the upload path throws
            // in the same case.
            if (_isDownloadingUpdateFile)
            {
                return;
            }
            // The branch is resolved before the flag is set, so the caller always gets a concrete
            // branch name.
            var effectiveBranch = ResolveEffectiveBranch(branch);
            _isDownloadingUpdateFile = true;
            try
            {
                string fullPath = GetFullPath();
                if (!Directory.Exists(fullPath))
                {
                    Directory.CreateDirectory(fullPath);
                }
                // The package is streamed into ObdenixRuntime1.pbux and only renamed to
                // ObdenixRuntime.pbux once complete. The watcher filters on the final name, so a
                // partial file never triggers extraction.
                string fileUrl = "https://downloads.example/download/Obdenix/" + effectiveBranch + "/ObdenixRuntime.pbux";

                HttpClient client = new HttpClient();
                using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(fileUrl));
                // ResponseHeadersRead lets the body be streamed to disk instead of first being
                // buffered in memory.
                using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);

                if (!response.IsSuccessStatusCode)
                {
                    // Thrown inside the try, so it is logged, rethrown and still clears the flag.
                    throw new Exception($"No update file available for branch '{effectiveBranch}' (HTTP {(int)response.StatusCode}).");
                }

                Stream downStream = await response.Content.ReadAsStreamAsync();
                try
                {
                    string targetFile = Path.Combine(fullPath, "ObdenixRuntime1.pbux");
                    string targetFileOld = Path.Combine(fullPath, "ObdenixRuntime.pbux");
                    Stream fileStream = File.Open(targetFile, FileMode.Create);
                    try
                    {
                        await downStream.CopyToAsync(fileStream, 81920);
                        downStream.Close();
                        fileStream.Close();

                        // File.Move without an overwrite flag throws when the destination exists,
                        // so the old package is removed first. A watcher event in this gap sees a
                        // missing file, whose timestamp differs from the stored one, so an
                        // extraction can run, fail and clear AvailableBoxVersion until the new
                        // package is extracted.
                        if (File.Exists(targetFileOld))
                        {
                            File.Delete(targetFileOld);
                            Thread.Sleep(1000);
                        }

                        // Written before the rename, so any extraction triggered by the rename
                        // already reads the new branch.
                        WriteBranchMarker(fullPath, effectiveBranch);

                        File.Move(targetFile, targetFileOld);
                        if (File.Exists(targetFile))
                            File.Delete(targetFile);
                        // Runs even if the watcher has already extracted; the lock keeps the two
                        // extractions from overlapping.
                        ExtractUpdateFile();
                    }
                    finally
                    {
                        if (fileStream != null)
                        {
                            await fileStream.DisposeAsync();
                        }
                    }
                }
                finally
                {
                    if (downStream != null)
                    {
                        await downStream.DisposeAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                // Rethrown after logging; the timer's background task swallows it, while other
                // callers receive it.
                throw;
            }
            finally
            {
                _isDownloadingUpdateFile = false;
            }
        }

        /// <summary>
        /// Unlike the download, this throws a localized error when busy. The source stream belongs
        /// to the caller and is not disposed here.
        /// </summary>
        public async Task UploadUpdateFileFromClient(Stream fileSream)
        {
            if (_isDownloadingUpdateFile)
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("_General_DownloadingOfUpdateFileIsAlreadyInProcess"));
            }

            _isDownloadingUpdateFile = true;
            try
            {
                string fullPath = GetFullPath();
                if (!Directory.Exists(fullPath))
                {
                    Directory.CreateDirectory(fullPath);
                }

                string targetFile = Path.Combine(fullPath, "ObdenixRuntime1.pbux");
                string targetFileOld = Path.Combine(fullPath, "ObdenixRuntime.pbux");

                Stream fileStream = File.Open(targetFile, FileMode.Create);
                try
                {
                    await fileSream.CopyToAsync(fileStream, 81920);
                    fileStream.Close();
                    fileStream.Close();

                    if (File.Exists(targetFileOld))
                    {
                        File.Delete(targetFileOld);
                        Thread.Sleep(1000);
                    }

                    // Manual upload: the package branch is unknown
                    WriteBranchMarker(fullPath, null);

                    File.Move(targetFile, targetFileOld);
                    if (File.Exists(targetFile))
                        File.Delete(targetFile);
                    ExtractUpdateFile();
                }
                finally
                {
                    if (fileStream != null)
                    {
                        await fileStream.DisposeAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                throw;
            }
            finally
            {
                _isDownloadingUpdateFile = false;
            }
        }

        /// <summary>
        /// A blank branch deletes the marker file instead of writing an empty one. Errors are only
        /// logged, because the package itself has already been saved.
        /// </summary>
        private static void WriteBranchMarker(string fullPath, string? branch)
        {
            var markerPath = Path.Combine(fullPath, BranchMarkerFileName);
            try
            {
                if (string.IsNullOrWhiteSpace(branch))
                {
                    if (File.Exists(markerPath))
                    {
                        File.Delete(markerPath);
                    }
                    return;
                }

                File.WriteAllText(markerPath, branch);
            }
            catch (Exception ex)
            {
                // A missing marker only costs the branch awareness, the runtime package itself was saved already
                Log.Warning(ex, "Failed to persist the update package branch marker");
            }
        }

        /// <summary>
        /// Returns the trimmed marker text, or null when the file is missing, blank or unreadable.
        /// </summary>
        private static string? ReadBranchMarker(string fullPath)
        {
            var markerPath = Path.Combine(fullPath, BranchMarkerFileName);
            try
            {
                if (!File.Exists(markerPath))
                {
                    return null;
                }

                var value = File.ReadAllText(markerPath).Trim();
                return string.IsNullOrWhiteSpace(value) ? null : value;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to read the update package branch marker");
                return null;
            }
        }

        /// <summary>
        /// True when the cached update package targets a different branch than the box currently runs.
        /// </summary>
        public bool IsBranchSwitch(string? boxRuntimeBranch)
        {
            // A package with an unknown branch, such as a manual upload, never counts as a switch.
            if (string.IsNullOrWhiteSpace(AvailableBoxBranch))
            {
                return false;
            }

            // A blank box branch counts as master. Example: box null with package "dev_master"
            // gives true; box "MASTER" with package "master" gives false.
            var runningBranch = string.IsNullOrWhiteSpace(boxRuntimeBranch) ? MasterBranch : boxRuntimeBranch.Trim();
            return !string.Equals(runningBranch, AvailableBoxBranch.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Disposes the current watcher and repeats Run's start-up steps, leaving the timer alone.
        /// GetFullPath is read again, so a changed folder setting takes effect here.
        /// </summary>
        public void Reset()
        {
            if (_watcher != null)
            {
                _watcher.EnableRaisingEvents = false;
                _watcher.Dispose();
            }
            StartUpdateDirectoryWatch();
            Thread.Sleep(2000);
            ExtractUpdateFile();
        }

        private void StartUpdateDirectoryWatch()
        {
            _watcher = new FileSystemWatcher();
            string fullPath = GetFullPath();

            try
            {
                // A failure to create the folder is only logged; setting Path on a directory that
                // does not exist then throws ArgumentException out of this method.
                if (!Directory.Exists(fullPath))
                    Directory.CreateDirectory(fullPath);
            }
            catch (Exception exception)
            {
                Log.Error(exception.Message, exception);
            }

            _watcher.Path = fullPath;

            // Watch for changes in LastAccess and LastWrite times, and
            // the renaming of files.
            _watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName
                             | NotifyFilters.LastWrite | NotifyFilters.LastAccess;

            // Only watch the update package
            _watcher.Filter = "ObdenixRuntime.pbux";

            // Add event handlers.
            _watcher.Changed += OnUpdateFileChanged;
            _watcher.Created += OnUpdateFileChanged;
            _watcher.Deleted += OnUpdateFileChanged;
            _watcher.Renamed += OnUpdateFileChanged;
            _watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Last write time of the package at its last extraction. An event that finds it unchanged,
        /// such as the access of the extraction's own read, extracts nothing.
        /// </summary>
        private DateTime _extractedPackageWriteTime;

        /// <summary>
        /// Runs on a watcher thread. A delete gives the missing-file timestamp, which also differs
        /// from the stored one and leads to an extraction attempt.
        /// </summary>
        private void OnUpdateFileChanged(object sender, FileSystemEventArgs e)
        {
            if (File.GetLastWriteTimeUtc(Path.Combine(GetFullPath(), "ObdenixRuntime.pbux")) != _extractedPackageWriteTime)
            {
                ExtractUpdateFile();
            }
        }

        private void ExtractUpdateFile()
        {
            lock (_fileExtractingLockObject)
            {
                try
                {
                    string fullPath = GetFullPath();
                    // Stored before unpacking, so even a failed extraction marks this timestamp as
                    // handled and later events for the same unchanged file do not retry it.
                    _extractedPackageWriteTime = File.GetLastWriteTimeUtc(Path.Combine(fullPath, "ObdenixRuntime.pbux"));
                    if (Directory.Exists(Path.Combine(fullPath, "Extracted")))
                    {
                        Directory.Delete(Path.Combine(fullPath, "Extracted"), true);
                    }

                    Directory.CreateDirectory(Path.Combine(fullPath, "Extracted"));
                    // ExtractToDirectory without overwrite throws when a target file already
                    // exists, which is why the folder is deleted and recreated empty first.
                    ZipFile.ExtractToDirectory(Path.Combine(fullPath, "ObdenixRuntime.pbux"), Path.Combine(fullPath, "Extracted"));

                    AvailableBoxVersion = new BoxVersion(File.ReadAllText(Path.Combine(fullPath, "Extracted", "version.txt")));
                    AvailableBoxBranch = ReadBranchMarker(fullPath);

                    // The notifications are not awaited, so send failures are not observed here;
                    // on a failed extraction no notification is sent at all.
                    _ = _signalrBoxOverviewNotificationService.SendToAllBoxOverviewUpdatedNotificationAsync(AvailableBoxVersion, BoxOverviewActionEnum.AvailableBoxVersionUpdate);
                    _ = _signalrBoxOverviewNotificationService.SendToAllBoxOverviewUpdatedNotificationAsync(AvailableBoxBranch, BoxOverviewActionEnum.AvailableBoxBranchUpdate);
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message, ex);
                    AvailableBoxVersion = null;
                    AvailableBoxBranch = null;
                }
            }
        }

        /// <summary>
        /// Validation throws before the updating flag is set, so it cannot leave the flag set. The
        /// method returns the version from the signature XML, or the box's current version when
        /// nothing is installed.
        /// </summary>
        internal async Task<string> UpdateBoxAsync(int boxId, BoxConnection.Models.BoxConnectionInfo boxConnection)
        {
            //validation
            if (!ObdenixBoxesPool.Boxes.ContainsKey(boxId) || ObdenixBoxesPool.Boxes[boxId].State != EObdenixBoxState.Working)
            {
                throw new Exception(ResourcesHelper.GetValue("_General_TheBoxIsNotRunning"));
            }
            if (ObdenixBoxesPool.Boxes[boxId].IsBoxUpdatingInProcess)
            {
                throw new Exception(ResourcesHelper.GetValue("_General_TheBoxIsCurrentlyUpdating"));
            }

            BoxVersionHelper.ValidatePB7000Version(boxConnection.DeviceID, boxConnection.RuntimeVersion, AvailableBoxVersion);

            string? currentBoxBranch;
            // A separate short-lived context just reads the stored branch. A missing row gives
            // null, which IsBranchSwitch treats as master.
            await using (var dbContext = DBContext)
            {
                currentBoxBranch = (await new ObdenixHUBDatabase(dbContext).Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId))?.RuntimeBranch;
            }

            // A cached package built from a different branch triggers the update even when the version numbers already match
            var branchSwitch = IsBranchSwitch(currentBoxBranch);

            // Set before the try, so the finally clears it on every path from here on, including
            // errors and the early return.
            ObdenixBoxesPool.Boxes[boxId].IsBoxUpdatingInProcess = true;
            string fullPath = GetFullPath();
            try
            {
                //extract data from the update xml
                string version;
                string date;
                string hash;
                string signature;
                string signingCertificate;
                // ReadDataFromUpdateXml reports failure by returning false rather than throwing;
                // that result is mapped here to the localized update error.
                if (!ReadDataFromUpdateXml(Path.Combine(fullPath, "Extracted", "updateSignature.xml"), out version, out date, out hash, out signature, out signingCertificate))
                {
                    throw new Exception(ResourcesHelper.GetValue("BoxUpdateProcessor_UpdateFailed"));
                }

                BoxVersion boxVersionBefore = new BoxVersion(ObdenixBoxesPool.Boxes[boxId].RuntimeVersion);
                string versionToUpdate = AvailableBoxVersion!.ToString();  //not null here, validation would fail

                // A mismatch is only logged. The XML version is sent to the box and returned,
                // while versionToUpdate is what gets stored in the database and the pool.
                if (new BoxVersion(versionToUpdate) != new BoxVersion(version))
                {
                    Log.Warning("The runtime update install file version does not match the extracted version.");
                }

                // Example: a box already on the available version with the same branch returns
                // early without copying the setup; with a different package branch the install
                // continues despite equal versions.
                if (boxVersionBefore == new BoxVersion(versionToUpdate) && !branchSwitch)
                {
                    Log.Verbose("Obdenix runtime is already on version " + versionToUpdate + ". Update ignored.");
                    return boxVersionBefore.ToString();
                }

                // A per-box file name keeps concurrent updates of different boxes from sharing one
                // copy; the finally deletes it again.
                if (File.Exists(Path.Combine(fullPath, $"ObdenixRuntimeSetup{boxId}.exe")))
                {
                        File.Delete(Path.Combine(fullPath, $"ObdenixRuntimeSetup{boxId}.exe"));
                }
                File.Copy(Path.Combine(fullPath, "Extracted", "ObdenixRuntimeSetup.exe"), Path.Combine(fullPath, $"ObdenixRuntimeSetup{boxId}.exe"));
                string fullSetupPath = Path.Combine(fullPath, $"ObdenixRuntimeSetup{boxId}.exe");

                //check box version, is it above a restart requisite
                bool newerThanRestart = boxVersionBefore >= new BoxVersion("2.16.0.0.53");
                HttpContent httpContent;
                if (newerThanRestart)
                {
                    var restartExecutablePath = Path.Combine(fullPath, "Extracted", "RestartRuntime.exe");
                    httpContent = new MultipartFormDataContent
                    {
                        { new StreamContent(File.OpenRead(fullSetupPath)), "file", $"ObdenixRuntimeSetup{boxId}.exe" },
                        { new StreamContent(new MemoryStream(ConversionHelper.StringToByteArray(signature))), "signature", "runtimeSignature" },
                        { new StreamContent(new MemoryStream(ConversionHelper.StringToByteArray(signingCertificate))), "certificate", "runtimeSigningCertificate.cert" },
                        { new StreamContent(File.OpenRead(Path.Combine(fullPath, "Extracted", "certificateUpdate.xml"))), "file", "certificateUpdate.xml" },
                    };
                    if (File.Exists(restartExecutablePath))
                    {
                        ((MultipartFormDataContent)httpContent).Add(new StreamContent(File.OpenRead(restartExecutablePath)), "file", "RestartRuntime.exe");
                    }
                }
                else
                {
                    httpContent = new StreamContent(File.OpenRead(fullSetupPath));
                }

                await _obdenixBoxConnection.UpdateBoxAsync(boxConnection, version, date, hash, signature, httpContent);
                await using (var dbContext = DBContext)
                {
                    var obdenixDatabase = new ObdenixHUBDatabase(dbContext);
                    var boxEntity = await obdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);
                    boxEntity.RuntimeVersion = versionToUpdate;

                    // Record the branch the runtime was just installed from
                    if (!string.IsNullOrWhiteSpace(AvailableBoxBranch))
                    {
                        boxEntity.RuntimeBranch = AvailableBoxBranch;
                    }

                    await obdenixDatabase.SaveChangesAsync();
                }
                // The pool is updated after the database save, so the next timer tick compares
                // against the new version.
                ObdenixBoxesPool.Boxes[boxId].RuntimeVersion = versionToUpdate;
                return version;
            }
            finally
            {
                // TryGetValue because the box may have left the pool while it was updating.
                if (ObdenixBoxesPool.Boxes.TryGetValue(boxId, out var box))
                {
                    box.IsBoxUpdatingInProcess = false;
                }

                try
                {
                    // Deletion errors are ignored, since the file may already be gone or still be
                    // in use.
                    File.Delete(Path.Combine(fullPath, $"ObdenixRuntimeSetup{boxId}.exe"));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Version, Date and Hash are read from the root's first child element, while Signature and
        /// SigningCertificate come from the root itself. An unreadable file or a missing required
        /// element lands in the catch, which sets every output to empty and returns false.
        /// </summary>
        private bool ReadDataFromUpdateXml(string xmlPath, out string version, out string date, out string hash, out string signature, out string signingCertificate)
        {
            try
            {
                // Load xml
                XDocument xdoc = XDocument.Load(xmlPath);
                version = xdoc.Root.Elements().Select(x => { return x.Element("Version"); }).First().Value;
                date = xdoc.Root.Elements().Select(x => { return x.Element("Date"); }).First().Value;
                hash = xdoc.Root.Elements().Select(x => { return x.Element("Hash"); }).First().Value;
                signature = xdoc.Root.Element("Signature").Value;
                // older packages may not carry a signing certificate, so a missing element is tolerated
                signingCertificate = xdoc.Root.Element("SigningCertificate")?.Value ?? string.Empty;

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                signingCertificate = version = date = hash = signature = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Blocks on the query with .Result. Only an exact, case-sensitive "Yes" enables updates,
        /// and a missing row means disabled. Exceptions reach the timer handler's catch and are
        /// counted as a failed tick.
        /// </summary>
        private bool BoxAutoUpdate()
        {
            using (var dbContext = DBContext)
            {
                var obdenixDataBase = new ObdenixHUBDatabase(dbContext);
                var setting = obdenixDataBase.Settings.FirstOrDefaultAsync(p => p.SettingName == "BoxAutoUpdate").Result;
                if (setting != null && setting.SettingValue == "Yes")
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// A missing row returns the "\\" sentinel, which GetFullPath maps to the default folder; a
        /// stored value is returned unchanged.
        /// </summary>
        private string BoxUpdatePackageFolder()
        {
            using (var dbContext = DBContext)
            {
                var obdenixDataBase = new ObdenixHUBDatabase(dbContext);
                var setting = obdenixDataBase.Settings.FirstOrDefaultAsync(p => p.SettingName == "BoxUpdatePackageFolder").Result;
                if (setting != null)
                {
                    return setting.SettingValue;
                }
                return "\\";
            }
        }
    }
}
