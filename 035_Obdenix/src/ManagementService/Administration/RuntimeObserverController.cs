/*
 * Watches the runtime through periodic pings and restarts the device after a long run of failed
 * pings. Each timer tick first checks that the last logged-on user ends with 'Obdenix', then pings
 * the runtime through the management server. A successful ping yields the current time in ticks
 * and a failed one yields the cached value, so an unchanged value counts as a missed ping.
 * Observation starts only after the first change, and the miss counter drives both the warnings
 * and the restart.
 */
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.ManagementService.Core;
using Obdenix.HUB.Common.PipeCommunication;
using System;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;
using Microsoft.Win32;

namespace Obdenix.ManagementService.Administration
{
    /// <summary>
    /// Restarts the device when the runtime stops answering pings while the Obdenix user is the
    /// last logged-on user. It checks every 10 s, and the timer starts in the constructor.
    /// </summary>
    public sealed class RuntimeObserverController
    {
        /// <summary>
        /// With 10-second ticks, 50 misses come to about 500 seconds before a restart.
        /// </summary>
        private const int RetryCount = 50;
        private readonly ControllerModel _controllers;
        /// <summary>
        /// -1 means the runtime is not being observed. It is the start value and is set again after
        /// a restart request, until a ping value changes.
        /// </summary>
        private int _noNewPingCount = -1;
        private readonly Timer _timer;
        private long _lastPingTimestampCache;

        public RuntimeObserverController(ControllerModel controllers)
        {
            _controllers = controllers;

            _timer = new Timer(10000);
            _timer.Elapsed += CheckPingTimestampAsync;
            _timer.Enabled = true;
        }

        /// <summary>
        /// This is an async void timer event handler, so every exception is caught and logged here
        /// and none escapes the handler.
        /// </summary>
        public async void CheckPingTimestampAsync(Object sender, ElapsedEventArgs e)
        {
            try
            {
                if (!GetLastUserLoggedOn().EndsWith("Obdenix"))
                    return;

                if (_noNewPingCount >= RetryCount)
                {
                    await Log.Warning(Messages.Get("RuntimeObserver_ObdenixRestart")).ConfigureAwait(false);
                    await _controllers.Device.RestartAsync(3).ConfigureAwait(false);
                    // Control falls through to the ping below in the same tick, so a successful
                    // ping there starts counting again from 0.
                    _noNewPingCount = -1;
                }

                long pingTs = await GetRuntimePingTimestampAsync().ConfigureAwait(false);
                if (_noNewPingCount == -1) // Do not observe if the Obdenix process is not yet started
                {
                    if (_lastPingTimestampCache != pingTs)
                    {
                        _lastPingTimestampCache = pingTs;
                        _noNewPingCount = 0;
                    }
                }
                else
                {
                    if (_lastPingTimestampCache == pingTs)
                    {
                        // The warning shows the count before it is incremented, so the first
                        // warning shows 2 and comes on the third missed tick.
                        if (_noNewPingCount >= 2) // Send a warning only after the second attempt to reach Obdenix
                            await Log.Warning(Messages.Get("RuntimeObserver_ObdenixNotAccessible") + _noNewPingCount.ToString()).ConfigureAwait(false);

                        _noNewPingCount++;
                    }
                    else
                    {
                        _lastPingTimestampCache = pingTs;
                        _noNewPingCount = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                await Log.Error(ex.ToString()).ConfigureAwait(false);
            }
        }

        private async Task<long> GetRuntimePingTimestampAsync()
        {
            bool result = await Program.ManagementServer.PingRuntimeAsync().ConfigureAwait(false);
            return result ? DateTimeOffset.Now.Ticks : _lastPingTimestampCache;
        }

        /// <summary>
        /// Reads LastLoggedOnUser, for example "HOST\Obdenix". A missing key throws
        /// NullReferenceException, which the caller logs.
        /// </summary>
        private string GetLastUserLoggedOn()
        {
            const string keyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI";
            // Picks the native registry view on a 64-bit OS so that a 32-bit process is not
            // redirected to the 32-bit registry node.
            var registryView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;

            using (RegistryKey hklm = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, Environment.MachineName, registryView))
            using (RegistryKey blurSubKey = hklm.OpenSubKey(keyPath))
            {
                object objUserValue = blurSubKey.GetValue("LastLoggedOnUser");
                return objUserValue == null ? "No Logon Found" : objUserValue.ToString();
            }
        }
    }
}
