/*
 * Hosts the data tab for managing an edge device, combining a boost switch with four port
 * sub-tabs. Loading reads the boost flag from the device and then loads each port tab in turn, all
 * inside one progress runner; saving runs the four port saves at the same time. A socket failure
 * while loading marks the device as failed, shows a message and selects the device's tab.
 * Activation connects the view model to the hub, and unloading the port tab control disconnects
 * it. When the device stops, the grid is disabled; when it runs again, the grid is re-enabled and
 * the data is reloaded.
 */
using Obdenix.Common;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.ViewModels.ManageEdge;
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Obdenix.Designer.Views.Administration.ManageEdgeViews
{
    public partial class DataTabView
    {
        #region Fields

        /// <summary>
        /// Replaced on activation and on a restart, cancelled and cleared when the device stops,
        /// and cancelled when the view unloads.
        /// </summary>
        private CancellationTokenSource _cts;

        #endregion

        #region Properties

        public override bool IsSavableTab => true;

        internal ViewModels.ManageEdge.DataTabViewModel ViewModel { get; private set; }

        public ObdenixEdgeConnection Connection => ViewModel?.Connection;

        #endregion

        #region Constructor

        internal DataTabView() : base()
        {
            InitializeComponent();

            Unloaded += OnDataTabViewUnloaded;
            // The view model is built after InitializeComponent and is given Device as it stands
            // at construction; the port tabs receive Device again in LoadDataAsync.
            ViewModel = new ViewModels.ManageEdge.DataTabViewModel(this, Device);
            DataContext = ViewModel;

            SetUIPermissions();
        }

        #endregion

        #region Methods

        public override bool HasChanges()
        {
            // Short-circuits: the first of the view model and the four port tabs that reports
            // changes ends the check, so later ones are not asked.
            return ViewModel.HasChanges()
                   || Port1TabView.HasChanges()
                   || Port2TabView.HasChanges()
                   || Port3TabView.HasChanges()
                   || Port4TabView.HasChanges();
        }

        #endregion

        #region Event Handler

        private async void OnBoostEnabledCheckBoxClicked(object sender, RoutedEventArgs args)
        {
            await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_LoadingData_"),
                async (progress, cancellationToken) =>
                {
                    // Sends the current BoostEnabled value to the device and stores what comes
                    // back; a null reply leaves the value unchanged.
                    ViewModel.BoostEnabled = await EdgeHelper.SetBoostEnabledAsync(ViewModel.BoostEnabled, Device, cancellationToken)
                        .ConfigureAwait(false) ?? ViewModel.BoostEnabled;
                });
        }

        #endregion

        #region Load & Save

        public override async Task LoadDataAsync()
        {
            var result = await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_LoadingData_"),
                async (progress, cancellationToken) =>
                {
                    // A null answer keeps the current BoostEnabled value instead of clearing it.
                    ViewModel.BoostEnabled = await EdgeHelper.GetBoostEnabledAsync(Device, cancellationToken).ConfigureAwait(false) ?? ViewModel.BoostEnabled;

                    Port1TabView.Device = Device;
                    Port2TabView.Device = Device;
                    Port3TabView.Device = Device;
                    Port4TabView.Device = Device;

                    // The ports load one after another, each awaited before the next starts, all
                    // with the runner's cancellation token.
                    await Port1TabView.LoadDataAsync(cancellationToken).ConfigureAwait(false);
                    await Port2TabView.LoadDataAsync(cancellationToken).ConfigureAwait(false);
                    await Port3TabView.LoadDataAsync(cancellationToken).ConfigureAwait(false);
                    await Port4TabView.LoadDataAsync(cancellationToken).ConfigureAwait(false);
                }).ConfigureAwait(true);

            // The runner's await resumes on the caller's context (ConfigureAwait(true)), so the
            // handling below, which sets device state, shows a message box and selects a tab, runs
            // there.
            if (!result.HandleError((SocketException e) =>
            {
                // Socket error code 10065 is shown with the localized not-reachable text; any
                // other socket error shows the exception's own message.
                var message = e.ErrorCode == 10065
                    ? ResourcesHelper.GetValue("ObdenixEdgeManageDialog_ObdenixEdgeIsNotReachable")
                    : e.Message;

                // The device is marked Failed with that message before the dialog appears, and its
                // tab is selected after the dialog.
                Device.State = ObdenixDeviceStates.Failed;
                Device.Message = message;

                MessageBoxHelper.ShowError(ParentWindow, message);

                ParentWindow.TabsView.SelectTab(Device);
            }))
            {
                // Reached when HandleError returns false; the result then goes through the general
                // Handle path instead.
                result.Handle();
            }
        }

        public override async Task<bool> SaveDataAsync()
        {
            return (await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_Saving_"),
                async cancellationToken =>
                {
                    // All four port saves start before any is awaited, so they run concurrently
                    // against the same device and token; WhenAll waits for every one and faults if
                    // any of them faults.
                    var portVms1Task = Port1TabView.SaveDataAsync(Device, cancellationToken);
                    var portVms2Task = Port2TabView.SaveDataAsync(Device, cancellationToken);
                    var portVms3Task = Port3TabView.SaveDataAsync(Device, cancellationToken);
                    var portVms4Task = Port4TabView.SaveDataAsync(Device, cancellationToken);

                    await Task.WhenAll(portVms1Task, portVms2Task, portVms3Task, portVms4Task).ConfigureAwait(true);
                }).ConfigureAwait(true)).Handle(() =>
                {
                });
        }

        #endregion

        #region TabView members

        public override async void OnTabActivated()
        {
            _cts = new CancellationTokenSource();

            // The hub info is read once here and passed to ConnectAsync.
            var hubInfo = MainWindow.Current.ViewModel.ObdenixHubInfo;

            await this.TryRunAsync(async () =>
            {
                if (ViewModel != null)
                {
                    await ViewModel.ConnectAsync(hubInfo).ConfigureAwait(false);
                }
            });
        }

        public override async void OnDeviceStateChanged(bool isRunning)
        {
            // The disabled grid also marks that a reload is due: on a later start, only a disabled
            // grid triggers re-enabling and LoadDataAsync, so repeated running notifications load
            // once.
            if (!isRunning)
            {
                MainGrid.IsEnabled = false;
                if (_cts != null)
                {
                    // Cancelled and then dropped, so the unload handler's null check skips it.
                    _cts.Cancel();
                    _cts = null;
                }
            }
            else if (!MainGrid.IsEnabled)
            {
                _cts = new CancellationTokenSource();
                MainGrid.IsEnabled = true;
                await LoadDataAsync().ConfigureAwait(false);
            }
        }

        #endregion

        #region Private methods

        private void SetUIPermissions()
        {
        }

        private void CloseAllWindows()
        {
            ParentWindow.TryRun(() =>
            {
                // Walks the window list backwards so that closing one does not shift the indexes
                // still to be visited; index 0 is never closed.
                for (var i = Application.Current.Windows.Count - 1; i > 0; i--)
                {
                    Application.Current.Windows[i].Close();
                }
            });
        }

        private void PortTabControlUnloaded(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                if (ViewModel != null)
                {
                    // Runs when the port tab control unloads, ending the connection made in
                    // OnTabActivated.
                    ViewModel.Disconnect();
                }
            });
        }

        #endregion

        private void OnDataTabViewUnloaded(object sender, RoutedEventArgs e)
        {
            ParentWindow.TryRun(() =>
            {
                // Only cancels; the source is left in place and is not replaced.
                _cts?.Cancel();
            });
        }

        private void OnPortTabControlPreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs args)
        {
            // A positive delta scrolls DialogScrollViewer one line up, and zero or negative
            // scrolls it one line down, so wheel input over the port tabs moves the outer viewer;
            // Handled is not set, so the event keeps routing.
            if (args.Delta > 0)
            {
                ScrollBar.LineUpCommand.Execute(null, DialogScrollViewer);
            }
            else
            {
                ScrollBar.LineDownCommand.Execute(null, DialogScrollViewer);
            }
        }
    }
}
