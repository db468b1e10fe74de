/*
 * Shows the health of an edge device as per-component states and texts, and can export them to a
 * CSV file. A load first checks the device connection; if that fails, every state becomes
 * can't-check. Otherwise it queries health info, rates the edge service version against 1.5.0.0.0,
 * and derives the overall edge state from the management server, data server and OS states. One
 * cancellation source, shared by the load, the health query and the designer-version call, is
 * replaced per load, cancelled on unload, and cancelled and cleared when the device stops. The
 * text for each state comes from three localized strings read once in the constructor.
 */
using Obdenix.Common.Core.Versioning;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.ViewModels.ManageEdge;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Obdenix.Designer.Views.Administration.ManageEdgeViews
{
    public partial class DeviceHealthyCheckEdge1TabView
    {
        #region Fields

        /// <summary>
        /// Read through _cts.Token by GetDeviceHealthInfo and the designer-version call; LoadData
        /// creates a new one before either runs.
        /// </summary>
        private CancellationTokenSource _cts;

        private string _cantCheckText;
        private string _notAvailableText;
        private string _connectedText;

        /// <summary>
        /// Starts true so the first running notification does not reload; it is set false on stop
        /// so the next start reloads once.
        /// </summary>
        private bool _isLoaded = true;
        #endregion

        #region Properties

        public override bool IsSavableTab => false;

        internal DeviceHealthyCheckEdge1TabViewModel ViewModel { get; private set; }

        #endregion

        #region Constructor

        internal DeviceHealthyCheckEdge1TabView()
        {
            InitializeComponent();

            Unloaded += TabView_Unloaded;

            ViewModel = new DeviceHealthyCheckEdge1TabViewModel(this);
            DataContext = ViewModel;

            // Looked up once; GetTextForState and the failure path reuse these strings.
            _cantCheckText = ResourcesHelper.GetValue("DeviceHealthyCheckTabView_Can_tCheck_");
            _notAvailableText = ResourcesHelper.GetValue("DeviceHealthyCheckTabView_NotAvailable");
            _connectedText = ResourcesHelper.GetValue("DeviceHealthyCheckTabView_Connected");
        }

        #endregion

        #region Methods

        public override async Task LoadDataAsync()
        {
            await LoadData().ConfigureAwait(false);
        }

        private async Task LoadData()
        {
            // Cancels any earlier load still holding the old source before a new one is made for
            // this load.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();

            // Edge shows Loading while the version text shows the device's reported edge service
            // version straight away.
            ViewModel.EdgeState = DeviceHealthState.Loading;
            ViewModel.VersionEdgeStateText = Device.EdgeServiceVersion;

            var deviceState = await EdgeHelper.CheckDeviceConnection(Device).ConfigureAwait(false);
            // When the connection check reports Failed, SetState and SetStateText overwrite the
            // two Edge assignments below, so every state ends as CanNotCheck with the can't-check
            // text, and no health or version query is made.
            if (deviceState == DeviceHealthState.Failed)
            {
                ViewModel.EdgeState = DeviceHealthState.Failed;
                ViewModel.EdgeStateText = _notAvailableText;
                SetState(DeviceHealthState.CanNotCheck);
                SetStateText(_cantCheckText);
                return;
            }

            // Fills the server and OS states, which the overall Edge state below is derived from.
            var deviceHealthTask = GetDeviceHealthInfo();
            await Task.WhenAll(deviceHealthTask);

            // A parsed version at or above 1.5.0.0.0 rates Running, and one below it, such as
            // 1.4.9.0.0, rates Failed; a version that does not parse gives CanNotCheck.
            if (ProductVersion.TryParse(Device?.EdgeServiceVersion, out ProductVersion edgeSnapshotVersion))
            {
                ViewModel.VersionEdgeState = edgeSnapshotVersion >= new ProductVersion(1, 5, 0, 0, 0)
                    ? DeviceHealthState.Running
                    : DeviceHealthState.Failed;
            }
            else
            {
                ViewModel.VersionEdgeState = DeviceHealthState.CanNotCheck;
            }

            // A device stop cancels and clears _cts, and the load then ends here with EdgeState
            // still at Loading.
            if (_cts == null || _cts.IsCancellationRequested)
            {
                return;
            }

            var (_, versionIssueMessage) = await EdgeHelper.GetRequiredDesignerVersionAsync(Device, _cts.Token).ConfigureAwait(true);

            // Edge is Running only when both servers are Running; otherwise it is CanNotCheck when
            // the OS could not be checked, else Failed. For example, management Running, data
            // CanNotCheck and OS Running gives Failed.
            if (ViewModel.ManagementServerState == DeviceHealthState.Running &&
                ViewModel.DataServerState == DeviceHealthState.Running)
            {
                ViewModel.EdgeState = DeviceHealthState.Running;
            }
            else if (ViewModel.OsState == DeviceHealthState.CanNotCheck)
            {
                ViewModel.EdgeState = DeviceHealthState.CanNotCheck;
            }
            else
            {
                ViewModel.EdgeState = DeviceHealthState.Failed;
            }

            // Needed because SetStateText ran while Edge was still Loading, which maps to null and
            // kept the old Edge text.
            ViewModel.EdgeStateText = GetTextForState(ViewModel.EdgeState);
        }

        private async Task GetDeviceHealthInfo()
        {
            EdgeHelper.EdgeHealthInfoResponse deviceHealthInfo;
            try
            {
                // Uses the current _cts token and the parent window's user hub info.
                deviceHealthInfo = await EdgeHelper.GetDeviceHealthInfoAsync(Device, ParentWindow.UserHubInfo, _cts.Token).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                // A cancelled query returns without touching the states, so they keep their
                // earlier values.
                return;
            }
            catch
            {
                // The texts follow the new states; the final Edge text is set again by LoadData.
                ViewModel.OsState = await EdgeHelper.CheckDeviceConnection(Device, _cts.Token).ConfigureAwait(false);
                // On any other failure, the OS state comes from a fresh connection check and both
                // servers become CanNotCheck.
                ViewModel.ManagementServerState = ViewModel.DataServerState = DeviceHealthState.CanNotCheck;
                SetStateText();
                return;
            }

            // A false flag maps to CanNotCheck, never to Failed; the OS state is taken as
            // reported.
            ViewModel.ManagementServerState = deviceHealthInfo.EdgeServiceRunning ? DeviceHealthState.Running : DeviceHealthState.CanNotCheck;
            ViewModel.DataServerState = deviceHealthInfo.DataServerRunning ? DeviceHealthState.Running : DeviceHealthState.CanNotCheck;
            ViewModel.OsState = deviceHealthInfo.OsState;
            SetStateText();

            // Goes through the dispatcher because the awaits above used ConfigureAwait(false) and
            // may have left the UI thread; it makes WPF re-query CanExecute for commands after the
            // states change.
            Dispatcher.Invoke(() => { CommandManager.InvalidateRequerySuggested(); });
        }

        private void SetState(DeviceHealthState healthState)
        {
            // One chained assignment gives all five states, Edge included, the same value.
            ViewModel.EdgeState = ViewModel.ManagementServerState = ViewModel.DataServerState = ViewModel.OsState
                = ViewModel.VersionEdgeState = healthState;
        }

        private void SetStateText()
        {
            // A null text, for Loading or any unmapped state, keeps the previous text rather than
            // clearing it; the version text is not touched.
            ViewModel.EdgeStateText = GetTextForState(ViewModel.EdgeState) ?? ViewModel.EdgeStateText;
            ViewModel.ManagementServerStateText = GetTextForState(ViewModel.ManagementServerState) ?? ViewModel.ManagementServerStateText;
            ViewModel.DataServerStateText = GetTextForState(ViewModel.DataServerState) ?? ViewModel.DataServerStateText;
            ViewModel.OsStateText = GetTextForState(ViewModel.OsState) ?? ViewModel.OsStateText;
        }

        private void SetStateText(string stateText)
        {
            // Sets the four component texts and leaves the version text as it is.
            ViewModel.EdgeStateText = ViewModel.ManagementServerStateText = ViewModel.DataServerStateText = ViewModel.OsStateText = stateText;
        }

        private string GetTextForState(DeviceHealthState state)
        {
            return state switch
            {
                DeviceHealthState.CanNotCheck => _cantCheckText,
                DeviceHealthState.Failed => _notAvailableText,
                DeviceHealthState.Running => _connectedText,
                _ => null,
            };
        }

        #endregion

        #region TabView members

        public override void OnTabActivated()
        {
            // Gives each activation a fresh source; LoadData replaces it again when it runs.
            _cts = new CancellationTokenSource();
        }

        public override async void OnDeviceStateChanged(bool isRunning)
        {
            // A stop cancels and clears the source and marks the tab as not loaded; only the first
            // running notification after that reloads.
            if (!isRunning)
            {
                _isLoaded = false;
                if (_cts != null)
                {
                    _cts.Cancel();
                    _cts = null;
                }
            }
            else if(!_isLoaded)
            {
                _cts = new CancellationTokenSource();
                _isLoaded = true;
                await LoadDataAsync().ConfigureAwait(false);
            }
        }

        #endregion

        private void TabView_Unloaded(object sender, RoutedEventArgs e)
        {
            ParentWindow.TryRun(() =>
            {
                // Cancels without clearing, so a running load stops at its next token check.
                _cts?.Cancel();
            });
        }

        private void OnExportButtonClick(object sender, RoutedEventArgs e)
        {
            // Builds comma-separated lines of a label and the current state text; the texts go in
            // unchanged.
            var builder = new System.Text.StringBuilder();
            builder.AppendLine("System:");
            builder.AppendLine("Management server," + ViewModel.ManagementServerStateText);
            builder.AppendLine("Data server," + ViewModel.DataServerStateText);
            builder.AppendLine("Operating system," + ViewModel.OsStateText);

            builder.AppendLine("Software Version:");
            builder.AppendLine("Version Edge," + ViewModel.VersionEdgeStateText);

            // The file goes to the Downloads folder, named from the device name and an
            // invariant-culture timestamp with a 12-hour clock, fractional seconds and an AM/PM
            // marker; WriteAllText replaces any file of the same name.
            var filePath = KnownFoldersHelper.GetPath(KnownFolder.Downloads) + "\\" + Device.Name + "_Health State_" + DateTime.Now.ToString("MM-dd-yyyy hh-mm-ss.ffff tt", CultureInfo.InvariantCulture) + ".csv";
            File.WriteAllText(filePath, builder.ToString());
            // Explorer's /select argument opens the folder with the new file highlighted.
            var argument = "/select, \"" + filePath + "\"";
            Process.Start("explorer.exe", argument);
        }
    }
}
