/*
 * Keeps an in-memory registry of device runtimes, one per box row in the hub database, and keeps
 * polling those devices in the background. A 5-second database timer adds, updates and removes
 * runtimes. After its first successful pass, it turns on the other timers. Those timers fetch box
 * info, encryption status, screenshots, and users and roles. Each timer tick only starts one
 * Task.Run per box without awaiting it, so per-box "in process" flags are what stop overlapping
 * calls. Failures are logged once per distinct error until a success clears that box's record for
 * the method. Start must run before anything else, since it fills every static dependency.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Obdenix.HUB.BoxConnection.Exceptions;
using Obdenix.HUB.BoxConnection.Factories;
using Obdenix.HUB.BoxConnection.Helpers;
using Obdenix.HUB.BoxConnection.Models;
using Obdenix.HUB.BoxConnection.Shared.Enum;
using Obdenix.HUB.Common.SignalR.Abstraction;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Repositories;
using Serilog;
using Timer = System.Timers.Timer;

namespace Obdenix.HUB.BoxConnection
{
    /// <summary>
    /// All state is static and is touched from timer threads and thread-pool tasks, which is why
    /// the maps are concurrent dictionaries.
    /// </summary>
    public static class ObdenixBoxesPool
    {
        #region Fields

        /// <summary>
        /// Raised only through RaiseBoxStarted; the pool itself never raises it during polling.
        /// </summary>
        public static event EventHandler<OnBoxStartedEventArgs> OnBoxStarted;

        private static ISignalrBoxNotificationService _signalrBoxNotificationService = null;
        private static IBoxesPermissionsAndTokensFactory _boxesPermissionsAndTokensFactory = null;
        private static IServiceProvider _serviceProvider;
        /// <summary>
        /// Read-only and true, so Start always builds the polling timers and the database pass
        /// always enables them.
        /// </summary>
        private static readonly bool _allowEnablingTimers = true;

        /// <summary>
        /// Set in Start from the ObdenixConnection connection string; DBContext reads it on every
        /// access.
        /// </summary>
        private static string _connectionString;
        private static Timer _boxesTimer;
        private static Timer _boxesScreenshotUpdateTimer;
        private static Timer _boxesUsersAndRolesUpdateTimer;
        private static Timer _boxesInfoUpdateTimer;
        private static Timer _boxesEncryptionInfoUpdateTimer;
        private static ObdenixBoxConnection _obdenixBoxConnection;

        /// <summary>
        /// Lets only one database sync pass run at a time, because a slow pass can outlast the
        /// 5-second interval.
        /// </summary>
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Set after the first database pass reaches the timer block, so the info, status and
        /// encryption timers are enabled only once.
        /// </summary>
        private static bool _timersStarted = false;

        /// <summary>
        /// Keyed by box id, then by method name, then by exception type, stack trace and message.
        /// An entry means that exact error was already logged for that box and method.
        /// </summary>
        private static readonly ConcurrentDictionary<int, ConcurrentDictionary<string, ConcurrentDictionary<Tuple<Type, string, string>, bool>>> _boxErrors = new ConcurrentDictionary<int, ConcurrentDictionary<string, ConcurrentDictionary<Tuple<Type, string, string>, bool>>>();
        /// <summary>
        /// Last saved screenshot hash per box, used to skip database writes when the image is
        /// unchanged.
        /// </summary>
        private static readonly ConcurrentDictionary<int, string> _boxScreenshotHashes = new ConcurrentDictionary<int, string>();

        #endregion

        #region Constructor

        static ObdenixBoxesPool()
        {

            // The dictionary exists before Start, so reads of Boxes from any caller never see
            // null.
            Boxes = new ConcurrentDictionary<int, BoxRuntime>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Box id to runtime. The database timer, AddNewBox and RemoveBox change it; polling
        /// methods return early when an id is no longer present.
        /// </summary>
        public static ConcurrentDictionary<int, BoxRuntime> Boxes { get; set; }

        /// <summary>
        /// Each read builds a new context with retry options from SqlServerRetryPolicy; every
        /// caller wraps it in using and disposes it.
        /// </summary>
        private static ObdenixHubDataBaseContext DBContext
        {
            get
            {
                var options = new DbContextOptionsBuilder<ObdenixHubDataBaseContext>();
                options.UseSqlServer(_connectionString, (sqlServerOptionsAction) =>
                {
                    SqlServerRetryPolicy.Configure(sqlServerOptionsAction);
                });
                return new ObdenixHubDataBaseContext(options.Options);
            }
        }

        #endregion

        #region Methods


        /// <summary>
        /// Resolves configuration, the permissions factory, the SignalR notifier and the box
        /// connection from the container. Starts the database timer and builds the info, status and
        /// encryption timers without enabling them.
        /// </summary>
        public static void Start(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            IConfiguration configuration = _serviceProvider.GetService<IConfiguration>();
            _boxesPermissionsAndTokensFactory = _serviceProvider.GetService<IBoxesPermissionsAndTokensFactory>();
            _signalrBoxNotificationService = _serviceProvider.GetService<ISignalrBoxNotificationService>();
            _connectionString = configuration["ConnectionStrings:ObdenixConnection"];
            _obdenixBoxConnection = _serviceProvider.GetService<ObdenixBoxConnection>();

            _obdenixBoxConnection = serviceProvider.GetService<ObdenixBoxConnection>();
            // Turns off the connection's own error logging, since failures reach this class's
            // catch blocks and are deduplicated here instead.
            _obdenixBoxConnection.AllowLogError = false;

            // Kept only as a local; the Elapsed subscription keeps it running every 5000 ms for
            // the life of the process.
            Timer _boxesDataBaseTimer = new Timer(5000);
            _boxesDataBaseTimer.Elapsed += BoxesDataBaseListTimer_OnTimedEvent;
            _boxesDataBaseTimer.AutoReset = true;
            _boxesDataBaseTimer.Enabled = true;

            if (_allowEnablingTimers)
            {
                // Left disabled here; BoxesDataBaseListTimer_OnTimedEvent enables this timer and
                // the next two after the runtimes have been loaded.
                _boxesTimer = new Timer(10000);
                _boxesTimer.Elapsed += BoxesTimer_OnTimedEvent;
                _boxesTimer.AutoReset = true;

                _boxesInfoUpdateTimer = new Timer(6000);
                _boxesInfoUpdateTimer.Elapsed += BoxesInfoUpdateTimer_OnTimedEvent;
                _boxesInfoUpdateTimer.AutoReset = true;

                _boxesEncryptionInfoUpdateTimer = new Timer(60000);
                _boxesEncryptionInfoUpdateTimer.Elapsed += BoxesEncryptionInfoUpdateTimer_OnTimedEvent;
                _boxesEncryptionInfoUpdateTimer.AutoReset = true;
            }


        }

        /// <summary>
        /// Reads BoxScreenshotUpdateTimeInMinutes from settings, defaulting to 10 minutes, and
        /// replaces the screenshot timer. The old one is stopped, not disposed.
        /// </summary>
        public static void ResetBoxesScreenshotUpdateTimer()
        {
            var boxScreenshotUpdateTimeInMinutes = 10;

            using (var dbContext = DBContext)
            {
                var obdenixDataBase = new ObdenixHUBDatabase(dbContext);
                var boxScreenshotUpdateTimeInMinutesSetting = obdenixDataBase.Settings.Find(p => p.SettingName == "BoxScreenshotUpdateTimeInMinutes").FirstOrDefault();
                if (boxScreenshotUpdateTimeInMinutesSetting != null)
                {
                    // TryParse writes 0 when the value is not a number, so a non-numeric setting
                    // lands in the non-positive branch below.
                    Int32.TryParse(boxScreenshotUpdateTimeInMinutesSetting.SettingValue, out boxScreenshotUpdateTimeInMinutes);
                }
            }

            if (_boxesScreenshotUpdateTimer != null)
            {
                _boxesScreenshotUpdateTimer.Stop();
            }

            // A setting of 5 gives 5 * 60 * 1000 = 300000 ms between screenshot rounds.
            if (boxScreenshotUpdateTimeInMinutes > 0)
            {
                _boxesScreenshotUpdateTimer = new Timer(boxScreenshotUpdateTimeInMinutes * 60 * 1000);
                _boxesScreenshotUpdateTimer.Elapsed += BoxesScreenshotUpdateTimer_OnTimedEvent;
                _boxesScreenshotUpdateTimer.AutoReset = true;
                _boxesScreenshotUpdateTimer.Enabled = true;
            }
            else if (_boxesScreenshotUpdateTimer == null)
            {
                // This timer has no Elapsed handler and is never enabled. It only makes the field
                // non-null, so the database pass does not call this method again and screenshot
                // polling stays off.
                _boxesScreenshotUpdateTimer = new Timer(1 * 60 * 1000);
            }
        }

        /// <summary>
        /// Replaces the users-and-roles timer with a new 10-second one; the old instance is only
        /// stopped.
        /// </summary>
        public static void ResetBoxesUsersAndRolesUpdateTimer()
        {
            if (_boxesUsersAndRolesUpdateTimer != null)
            {
                _boxesUsersAndRolesUpdateTimer.Stop();
            }
            _boxesUsersAndRolesUpdateTimer = new Timer(10000);
            _boxesUsersAndRolesUpdateTimer.Elapsed += BoxesUsersAndRolesUpdateTimer_OnTimedEvent;
            _boxesUsersAndRolesUpdateTimer.AutoReset = true;
            _boxesUsersAndRolesUpdateTimer.Enabled = true;
        }

        /// <summary>
        /// Runs every 5 s, holding the semaphore, to make the Boxes dictionary match the database.
        /// Any exception is swallowed, and the next tick retries. If a pass throws before reaching
        /// the timer block, the polling timers stay off until a pass succeeds.
        /// </summary>
        private static async void BoxesDataBaseListTimer_OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            await _semaphore.WaitAsync();
            try
            {
                using (var dbContext = DBContext)
                {
                    var obdenixDataBase = new ObdenixHUBDatabase(dbContext);
                    var DBBoxList = await obdenixDataBase.Boxes.GetAllAsync();
                    foreach (var dataBaseBox in DBBoxList)
                    {

                        // Known boxes keep their runtime object, so state, in-process flags and
                        // the user list survive a sync; only connection fields are refreshed.
                        if (!Boxes.ContainsKey(dataBaseBox.BoxId))
                        {
                            // New runtimes start in Unknown; GetBoxInfoAsync moves them to
                            // UpdatingInfo on the next status tick.
                            var newBox = new BoxRuntime(_signalrBoxNotificationService,
                                dataBaseBox.BoxId, dataBaseBox.DeviceID,
                                dataBaseBox.Name, dataBaseBox.RuntimeVersion,
                                dataBaseBox.Username, dataBaseBox.Password, dataBaseBox.IPAddress, EObdenixBoxState.Unknown, dataBaseBox.ConnectionEncrypted, dataBaseBox.JwtPrivateKey, dataBaseBox.IsHubAuthTrusted, _boxesPermissionsAndTokensFactory);

                            Boxes.TryAdd(dataBaseBox.BoxId, newBox);
                        }
                        else
                        {
                            BoxRuntime box = Boxes[dataBaseBox.BoxId];
                            box.IPAddress = dataBaseBox.IPAddress;
                            box.Name = dataBaseBox.Name;
                            box.Password = dataBaseBox.Password;
                            box.Username = dataBaseBox.Username;
                            box.RuntimeVersion = dataBaseBox.RuntimeVersion;
                            box.ConnectionEncrypted = dataBaseBox.ConnectionEncrypted;
                            box.IsHubAuthTrusted = dataBaseBox.IsHubAuthTrusted;
                            box.JwtPrivateKey = dataBaseBox.JwtPrivateKey;
                        }
                    }

                    // Keys are collected first and removed afterwards, so the dictionary is not
                    // changed while the loop walks it.
                    var keysForRemoving = new HashSet<int>();
                    foreach (var rBox in Boxes)
                    {
                        if (DBBoxList.All(p => p.BoxId != rBox.Key))
                        {
                            keysForRemoving.Add(rBox.Key);
                        }
                    }

                    foreach (var key in keysForRemoving)
                    {
                        RemoveBox(key);
                    }

                    if (_allowEnablingTimers)
                    {
                        if (!_timersStarted)
                        {
                            _boxesTimer.Enabled = true;
                        }

                        if (!_timersStarted)
                        {
                            _boxesInfoUpdateTimer.Enabled = true;
                        }

                        if (!_timersStarted)
                        {
                            _boxesEncryptionInfoUpdateTimer.Enabled = true;
                        }

                        _timersStarted = true;

                        // The screenshot and users timers are created here, on the first pass or
                        // while still null. After that, only the public Reset methods rebuild
                        // them.
                        if (_boxesScreenshotUpdateTimer == null)
                        {
                            ResetBoxesScreenshotUpdateTimer();
                        }

                        if (_boxesUsersAndRolesUpdateTimer == null)
                        {
                            ResetBoxesUsersAndRolesUpdateTimer();
                        }
                    }
                }
            }
            catch
            {

            }
            finally
            {

                _semaphore.Release();
            }
        }

        /// <summary>
        /// Also drops the cached screenshot hash, so a box added again under the same id saves its
        /// first screenshot.
        /// </summary>
        public static void RemoveBox(int key)
        {
            Boxes.TryRemove(key, out _);
            _boxScreenshotHashes.TryRemove(key, out _);
        }

        /// <summary>
        /// The runtime is built even when the id already exists; in that case it is discarded and
        /// the existing entry stays unchanged.
        /// </summary>
        public static void AddNewBox(Obdenix.HUB.Data.Models.Box box)
        {
            var newBox = new BoxRuntime(_signalrBoxNotificationService, box.BoxId, box.DeviceID,
                    box.Name, box.RuntimeVersion,
                    box.Username, box.Password, box.IPAddress, EObdenixBoxState.Unknown, box.ConnectionEncrypted, box.JwtPrivateKey, box.IsHubAuthTrusted, _boxesPermissionsAndTokensFactory);

            if (!Boxes.ContainsKey(box.BoxId))
            {
                Boxes.TryAdd(box.BoxId, newBox);
            }
        }

        /// <summary>
        /// Every 10 s, starts GetBoxInfoAsync for every box. The timer is disabled only while tasks
        /// are being dispatched, not while they run.
        /// </summary>
        private static void BoxesTimer_OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            _boxesTimer.Enabled = false;
            try
            {
                // Boxes parked as DeactivateUnauthorizedBox go back to Unknown once the
                // DeactivateUnauthorizedBoxes setting is no longer "Yes", so polling resumes for
                // them.
                var deactivatedBoxes = Boxes.Values.Where(b => b.State == EObdenixBoxState.DeactivateUnauthorizedBox).ToList();
                if (deactivatedBoxes.Count > 0 && !ShouldDeactivateUnauthorizedBoxes())
                {
                    foreach (var deactivatedBox in deactivatedBoxes)
                    {
                        deactivatedBox.State = EObdenixBoxState.Unknown;
                    }
                }

                Boxes.Select(box => box.Key)
                    .ToList().ForEach(p => Task.Run(() => GetBoxInfoAsync(p)));
            }
            catch
            {

            }
            finally
            {
                _boxesTimer.Enabled = true;
            }



        }

        /// <summary>
        /// Only boxes in UpdatingInfo or Working are asked for a screenshot; boxes in Errors,
        /// Unknown or the deactivated state are skipped.
        /// </summary>
        private static void BoxesScreenshotUpdateTimer_OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            _boxesScreenshotUpdateTimer.Enabled = false;
            try
            {
                Boxes.Where(d => d.Value.State == EObdenixBoxState.UpdatingInfo || d.Value.State == EObdenixBoxState.Working).Select(box => box.Key)
                        .ToList().ForEach(p => Task.Run(() => GetBoxScreenshot(p)));
            }
            catch
            {

            }
            finally
            {
                _boxesScreenshotUpdateTimer.Enabled = true;
            }


        }

        /// <summary>
        /// Uses the same state filter as the screenshot tick; each box call is guarded by its own
        /// in-process flag.
        /// </summary>
        private static void BoxesUsersAndRolesUpdateTimer_OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            _boxesUsersAndRolesUpdateTimer.Enabled = false;
            try
            {
                Boxes.Where(d => d.Value.State == EObdenixBoxState.UpdatingInfo || d.Value.State == EObdenixBoxState.Working).Select(box => box.Key)
                        .ToList().ForEach(p => Task.Run(() => GetBoxUsersAndRoles(p)));
            }
            catch
            {

            }
            finally
            {
                _boxesUsersAndRolesUpdateTimer.Enabled = true;
            }


        }

        /// <summary>
        /// Every 6 s, starts UpdateBoxInfoAsync for every box. Boxes that are busy or deactivated
        /// return early inside that method.
        /// </summary>
        private static async void BoxesInfoUpdateTimer_OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            _boxesInfoUpdateTimer.Enabled = false;
            var stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();
            try
            {
                Boxes.Select(box => box.Key)
                        .ToList().ForEach(p => Task.Run(() => UpdateBoxInfoAsync(p)));
            }
            catch
            {

            }
            finally
            {
                _boxesInfoUpdateTimer.Enabled = true;
            }


        }

        /// <summary>
        /// Every 60 s, starts an encryption check per box. A check started after a missing endpoint
        /// holds the box's flag 15 s longer, so ticks skip it during that time.
        /// </summary>
        private static async void BoxesEncryptionInfoUpdateTimer_OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            _boxesEncryptionInfoUpdateTimer.Enabled = false;
            try
            {
                Boxes.Select(box => box.Key)
                        .ToList().ForEach(p => Task.Run(() => UpdateBoxEncryptionInfoAsync(p)));
            }
            catch
            {

            }
            finally
            {
                _boxesEncryptionInfoUpdateTimer.Enabled = true;
            }

        }

        /// <summary>
        /// Queried fresh on each call. A missing setting or any value other than exactly "Yes"
        /// (case-sensitive) returns false.
        /// </summary>
        private static bool ShouldDeactivateUnauthorizedBoxes()
        {
            using (var dbContext = DBContext)
            {
                var obdenixDataBase = new ObdenixHUBDatabase(dbContext);
                var deactivateUnauthorizedBoxesSetting = obdenixDataBase
                    .Settings
                    .Find(p => p.SettingName == "DeactivateUnauthorizedBoxes")
                    .FirstOrDefault();

                return deactivateUnauthorizedBoxesSetting != null && deactivateUnauthorizedBoxesSetting.SettingValue.Equals("Yes");
            }
        }

        /// <summary>
        /// Status probe driven by State and LastCallTime. LastCallTime is set while a call is
        /// pending and cleared when it ends, by success or failure. On success the state becomes
        /// Working and the method's errors are cleared; on failure the state becomes Errors or the
        /// deactivated state.
        /// </summary>
        public static async Task GetBoxInfoAsync(int boxId)
        {
            if (!Boxes.TryGetValue(boxId, out var box)) return;

            try
            {
                var minSwLogBoxFrequencyInSeconds = 20;

                // A box in UpdatingInfo is skipped until the pending call finishes and sets
                // Working or Errors.
                if (box.State == EObdenixBoxState.UpdatingInfo || box.State == EObdenixBoxState.DeactivateUnauthorizedBox)
                {
                    return;
                }

                // A call still pending after 20 s marks the box UpdatingInfo. For example, a call
                // started at t=0 leaves ticks at t=10 doing nothing; the tick at t=20 sets
                // UpdatingInfo.
                if (box.LastCallTime.HasValue && (DateTime.Now - box.LastCallTime.Value).TotalSeconds >= minSwLogBoxFrequencyInSeconds)
                {
                    box.State = EObdenixBoxState.UpdatingInfo;
                    return;
                }

                if (box.State == EObdenixBoxState.Unknown)
                {
                    box.State = EObdenixBoxState.UpdatingInfo;
                }

                // No new request is sent while an earlier one is pending, which is the case
                // whenever LastCallTime has a value.
                if (!box.LastCallTime.HasValue)
                {
                    box.LastCallTime = DateTime.Now;
                    await _obdenixBoxConnection.GetBoxInfoAsync(new BoxConnectionInfo(box.Name, box.IPAddress, box.Username, box.Password, box.ConnectionEncrypted, box.JwtPrivateKey, box.IsHubAuthTrusted, box.BoxID, box.DeviceId));
                    box.State = EObdenixBoxState.Working;
                    box.LastCallTime = null;
                    RemoveBoxError(boxId, nameof(GetBoxInfoAsync));
                }
            }
            catch (Exception ex)
            {
                if (LogBoxError(boxId, nameof(GetBoxInfoAsync), ex, out var boxInfo))
                {
                    Log.Verbose(ex, ex.Message + " " + boxInfo);
                }

                box.State = EObdenixBoxState.Errors;
                box.LastCallTime = null;

                if (ex is BoxEndpointNotFoundException)
                {
                    // Not awaited. The encryption check runs on its own, and its 15-second delay
                    // keeps that box's check flag raised.
                    UpdateBoxEncryptionInfoAsync(boxId, true);
                }

                // The box is parked only when the exception asks for it and the setting is "Yes";
                // both this method and UpdateBoxInfoAsync then skip the box.
                if (ex is BoxUnauthorizedException unauthError && unauthError.ShouldDeactivateBox && ShouldDeactivateUnauthorizedBoxes())
                {
                    box.State = EObdenixBoxState.DeactivateUnauthorizedBox;
                }
            }
        }

        /// <summary>
        /// Clears every recorded error for one method of one box after a success, so the same
        /// failure is logged again if it recurs.
        /// </summary>
        private static void RemoveBoxError(int boxId, string methodName)
        {
            if (_boxErrors.ContainsKey(boxId) && _boxErrors[boxId].ContainsKey(methodName))
            {
                _boxErrors[boxId].Remove(methodName, out _);
            }
        }

        /// <summary>
        /// Returns true when the error has not been seen for this box and method, so callers log
        /// each distinct error once. It also returns true when the bookkeeping itself throws.
        /// boxInfo is empty when the box is no longer in Boxes.
        /// </summary>
        private static bool LogBoxError(int boxId, string methodName, Exception ex, out string boxInfo)
        {
            try
            {
                boxInfo = Boxes[boxId].Name + " " + Boxes[boxId].IPAddress;
            }
            catch
            {
                boxInfo = "";
            }

            try
            {
                _boxErrors.TryAdd(boxId, new ConcurrentDictionary<string, ConcurrentDictionary<Tuple<Type, string, string>, bool>>());
                _boxErrors[boxId].TryAdd(methodName, new ConcurrentDictionary<Tuple<Type, string, string>, bool>());
                Tuple<Type, string, string> tuple = new Tuple<Type, string, string>(ex.GetType(), ex.StackTrace, ex.Message);
                // TryAdd returns false for an equal tuple, which suppresses the repeat log.
                return _boxErrors[boxId][methodName].TryAdd(tuple, true);
            }
            catch (Exception exception)
            {
                Log.Verbose(exception.Message, exception);
                return true;
            }
        }

        /// <summary>
        /// Takes a screenshot and stores it in the database as Base64 only when its SHA-256 hash
        /// differs from the cached one. The in-process flag is reset in finally even on failure.
        /// </summary>
        public static async Task GetBoxScreenshot(int boxId)
        {
            if (!Boxes.TryGetValue(boxId, out var boxRuntime)) return;
            if (boxRuntime.IsBoxScreenshotUpdatingInProcess) return;
            try
            {

                boxRuntime.IsBoxScreenshotUpdatingInProcess = true;

                var imageInBytes = await _obdenixBoxConnection.TakeScreenshotAsync(new BoxConnectionInfo(boxRuntime.Name, boxRuntime.IPAddress, boxRuntime.Username, boxRuntime.Password, boxRuntime.ConnectionEncrypted, boxRuntime.JwtPrivateKey, boxRuntime.IsHubAuthTrusted, boxRuntime.BoxID));
                var imageHash = ComputeImageHash(imageInBytes);

                if (!HasSameCachedImageHash(boxId, imageHash))
                {
                    using (var dbContext = DBContext)
                    {
                        var obdenixDataBase = new ObdenixHUBDatabase(dbContext);
                        string base64string = Convert.ToBase64String(imageInBytes);
                        await obdenixDataBase.Boxes.SaveBoxScreenshotAsync(boxId, base64string);
                    }

                    // The hash is cached only after the save succeeds, so a failed save is retried
                    // with the next screenshot.
                    CacheScreenshotHash(boxId, imageHash);
                }

                RemoveBoxError(boxId, nameof(GetBoxScreenshot));
            }
            catch (Exception ex)
            {
                if (LogBoxError(boxId, nameof(GetBoxScreenshot), ex, out var boxInfo))
                {
                    Log.Error(ex, ex.Message + " " + boxInfo);
                }
            }
            finally
            {
                boxRuntime.IsBoxScreenshotUpdatingInProcess = false;
            }
        }

        /// <summary>
        /// Returns false whenever either hash is empty, so an empty image never counts as
        /// unchanged.
        /// </summary>
        private static bool HasSameCachedImageHash(int boxId, string imageHash)
        {
            if (string.IsNullOrWhiteSpace(imageHash))
            {
                return false;
            }

            if (!_boxScreenshotHashes.TryGetValue(boxId, out var cachedImageHash) || string.IsNullOrWhiteSpace(cachedImageHash))
            {
                return false;
            }

            return string.Equals(cachedImageHash, imageHash, StringComparison.Ordinal);
        }

        private static void CacheScreenshotHash(int boxId, string imageHash)
        {
            // Overwrites any earlier hash for the box with the newest saved one.
            _boxScreenshotHashes.AddOrUpdate(boxId, imageHash, (_, _) => imageHash);
        }

        /// <summary>
        /// Hashes with SHA-256 and Base64-encodes the digest, giving a 44-character string; empty
        /// or null input yields an empty string.
        /// </summary>
        private static string ComputeImageHash(byte[] imageInBytes)
        {
            if (imageInBytes == null || imageInBytes.Length == 0)
            {
                return string.Empty;
            }

            return Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(imageInBytes));
        }

        /// <summary>
        /// Stores the box's user list on the runtime; a failed request sets Users to null instead
        /// of keeping the old list.
        /// </summary>
        public static async Task GetBoxUsersAndRoles(int boxId)
        {
            if (!Boxes.TryGetValue(boxId, out var box)) return;
            if (box.IsBoxUsersAndRolesUpdatingInProcess) return;
            try
            {
                box.IsBoxUsersAndRolesUpdatingInProcess = true;
                var usersAndRolesResult = await _obdenixBoxConnection.GetBoxUsersAndRolesAsync(new BoxConnectionInfo(box.Name, box.IPAddress, box.Username, box.Password, box.ConnectionEncrypted, box.JwtPrivateKey, box.IsHubAuthTrusted, box.BoxID));

                box.Users = usersAndRolesResult.Data;
                RemoveBoxError(boxId, nameof(GetBoxUsersAndRoles));
            }
            catch (Exception ex)
            {
                if (LogBoxError(boxId, nameof(GetBoxUsersAndRoles), ex, out var boxInfo))
                {
                    Log.Verbose(ex, ex.Message + " " + boxInfo);
                }

                box.Users = null;
            }
            finally
            {
                box.IsBoxUsersAndRolesUpdatingInProcess = false;
            }
        }

        /// <summary>
        /// Uses the database row as the reference and sends up to three info requests. The first,
        /// by stored IP, refreshes runtime version and branch when the reported id matches DeviceID
        /// (ignoring case). The second goes by name, and the third checks the stored IP again. IP
        /// or DeviceID changes are saved to the database and reach the runtime on the next database
        /// sync.
        /// </summary>
        public static async Task UpdateBoxInfoAsync(int boxId)
        {
            if (!Boxes.TryGetValue(boxId, out var boxRuntime)) return; ;
            if (boxRuntime.IsBoxInfoUpdatingInProcess || boxRuntime.State == EObdenixBoxState.DeactivateUnauthorizedBox) return;
            try
            {
                boxRuntime.IsBoxInfoUpdatingInProcess = true;
                using (var dbContext = DBContext)
                {
                    var obdenixDataBase = new ObdenixHUBDatabase(dbContext);
                    var box = await obdenixDataBase.Boxes.FirstOrDefaultAsync(p=>p.BoxId==boxId, "Boxes");
                    // A missing row ends the method through the else branch; finally still clears
                    // the flag, and no errors are removed.
                    if (box is not null)
                    {
                        var boxDescriptionResult = await _obdenixBoxConnection.GetBoxInfoAsync(
                        new BoxConnectionInfo(boxRuntime.Name, boxRuntime.IPAddress, boxRuntime.Username, boxRuntime.Password, boxRuntime.ConnectionEncrypted, boxRuntime.JwtPrivateKey, boxRuntime.IsHubAuthTrusted, boxRuntime.BoxID, boxRuntime.DeviceId));

                        if (boxDescriptionResult.Data.BoxId != null && boxDescriptionResult.Data.BoxId.Equals(box.DeviceID, StringComparison.OrdinalIgnoreCase))
                        {
                            box.RuntimeVersion = boxDescriptionResult.Data.RuntimeVersion;
                            box.RuntimeBranch = boxDescriptionResult.Data.BranchName;
                            await obdenixDataBase.SaveChangesAsync();
                        }

                        //Trying to get actual IP address from name
                        var boxDescriptionByNameResult = await _obdenixBoxConnection.GetBoxInfoAsync(
                        new BoxConnectionInfo(boxRuntime.Name, null, boxRuntime.Username, boxRuntime.Password, boxRuntime.ConnectionEncrypted, boxRuntime.JwtPrivateKey, boxRuntime.IsHubAuthTrusted, boxRuntime.BoxID, boxRuntime.DeviceId));

                        if (box is not null)
                        {
                            // The stored IP is checked only when the name resolves to the same
                            // device. For example, a DeviceID of "abc" matches a by-name result of
                            // "ABC".
                            if (boxDescriptionByNameResult.Data.BoxId.Equals(box.DeviceID, StringComparison.OrdinalIgnoreCase))
                            {
                                bool getIpAddress = false;
                                try
                                {
                                    var boxDescriptionByIpAddressResult = await _obdenixBoxConnection.GetBoxInfoAsync(
                                        new BoxConnectionInfo(boxRuntime.Name, boxRuntime.IPAddress, boxRuntime.Username, boxRuntime.Password, boxRuntime.ConnectionEncrypted, boxRuntime.JwtPrivateKey, boxRuntime.IsHubAuthTrusted, boxRuntime.BoxID, boxRuntime.DeviceId));

                                    // Differing ids mean the stored IP now reaches another device,
                                    // so the address is looked up again from the name.
                                    if (!boxDescriptionByIpAddressResult.Data.BoxId.Equals(boxDescriptionByNameResult.Data.BoxId, StringComparison.OrdinalIgnoreCase))
                                    {
                                        getIpAddress = true;
                                    }
                                }
                                catch
                                {
                                    getIpAddress = true;
                                }

                                //Getting ip address
                                if (getIpAddress)
                                {
                                    var ipAdress = await BoxHelper.GetIpAddressAsync(boxRuntime.Name);
                                    // Brackets are stripped only for the IPv6 check. IPv6 results
                                    // are never saved, so the stored address keeps its previous
                                    // value.
                                    if (!NetworkIdentifierHelper.IsIPv6(ipAdress.TrimStart('[').TrimEnd(']')))
                                    {
                                        box.IPAddress = ipAdress;
                                    }
                                }

                            }

                            // Fills an empty DeviceID from the by-name reply. The match above
                            // fails on that pass, since the id was empty; on later passes it can
                            // succeed.
                            if (string.IsNullOrEmpty(box.DeviceID))
                            {
                                box.DeviceID = boxDescriptionByNameResult.Data.BoxId;
                            }

                            await obdenixDataBase.SaveChangesAsync();
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                RemoveBoxError(boxId, nameof(UpdateBoxInfoAsync));
            }
            catch(BoxEndpointNotFoundException ex) 
            {
                if (LogBoxError(boxId, nameof(UpdateBoxInfoAsync), ex, out var boxInfo))
                {
                    Log.Verbose(ex, ex.Message + " " + boxInfo);
                }

                // Not awaited, for the same reason as in GetBoxInfoAsync; the endpoint error is
                // still recorded first.
                UpdateBoxEncryptionInfoAsync(boxId, true);
            }
            catch (Exception ex)
            {
                if (LogBoxError(boxId, nameof(UpdateBoxInfoAsync), ex, out var boxInfo))
                {
                    Log.Verbose(ex, ex.Message + " " + boxInfo);
                }
            }
            finally
            {
                boxRuntime.IsBoxInfoUpdatingInProcess = false;
            }
        }

        /// <summary>
        /// Asks the device whether its channel is encrypted, and writes the nullable result to the
        /// database row and then to the runtime. With delay set, the flag stays raised 15 s longer,
        /// so other calls for that box return early during that time.
        /// </summary>
        private static async Task UpdateBoxEncryptionInfoAsync(int boxId, bool delay = false)
        {
            if (!Boxes.TryGetValue(boxId, out var boxRuntime)) return; ;
            if (boxRuntime.IsBoxConnectionSecurityCheckingInProcess) return;
            try
            {
                boxRuntime.IsBoxConnectionSecurityCheckingInProcess = true;
                bool? encryptionInfo = await _obdenixBoxConnection.GetChannelEncryptionInfoAsync(new BoxConnectionInfo(boxRuntime.Name, boxRuntime.IPAddress, boxRuntime.Username, boxRuntime.Password, boxRuntime.ConnectionEncrypted, boxRuntime.JwtPrivateKey, boxRuntime.IsHubAuthTrusted, boxRuntime.BoxID));
                using (var dbContext = DBContext)
                {
                    var obdenixDataBase = new ObdenixHUBDatabase(dbContext);
                    var box = await obdenixDataBase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId, "Boxes");
                    if (box is not null)
                    {
                        box.ConnectionEncrypted = encryptionInfo;
                        await obdenixDataBase.SaveChangesAsync();
                    }
                }
                boxRuntime.ConnectionEncrypted = encryptionInfo;

                if (delay)
                {
                    await  Task.Delay(15000);
                }

                // Errors are keyed by the literal "UpdateBoxEncryptionInfo", which must match the
                // key used in the catch below.
                RemoveBoxError(boxId, "UpdateBoxEncryptionInfo");
            }
            catch (Exception ex)
            {
                if (LogBoxError(boxId, "UpdateBoxEncryptionInfo", ex, out var boxInfo))
                {
                    Log.Verbose(ex, ex.Message + " " + boxInfo);
                }

            }
            finally
            {
                boxRuntime.IsBoxConnectionSecurityCheckingInProcess = false;
            }
        }

        /// <summary>
        /// Needs Start to have run, since the connection instance is assigned there.
        /// </summary>
        public static void SetForceHttps(bool force)
        {
            _obdenixBoxConnection.ForceHttps = force;
        }

        /// <summary>
        /// Same precondition as SetForceHttps; the flag goes directly to the shared connection used
        /// by every poll.
        /// </summary>
        public static void SetUseDeviceHostnames(bool use)
        {
            _obdenixBoxConnection.UseDeviceHostnames = use;
        }

        /// <summary>
        /// Uses Invoke with no null check, so at least one handler must be attached to
        /// OnBoxStarted, or the call throws NullReferenceException.
        /// </summary>
        public static void RaiseBoxStarted(Object sender, int boxId)
        {
            OnBoxStarted.Invoke(sender, new OnBoxStartedEventArgs(boxId));
        }

        #endregion
    }
}
