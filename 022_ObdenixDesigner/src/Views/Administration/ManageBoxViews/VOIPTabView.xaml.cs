/*
 * Shows and saves the VoIP settings of a device in a box settings tab. A cancellation source is
 * created when the tab is activated and again when the device returns to running. It is cancelled
 * when the device stops or the tab unloads, and both device reads and writes use its token.
 * Loading copies the device's settings into the view model. Saving writes a model built from the
 * view model and commits the view model only after that write succeeds. The grid is disabled while
 * the device is stopped and re-enabled with a fresh load when it runs again.
 */
using Obdenix.Common.Models;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.ViewModels.ManageBox;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Views.Administration.ManageBoxViews
{
    /// <summary>
    /// Interaction logic for VOIPTabView.xaml
    /// </summary>
    public partial class VOIPTabView : BoxSettingsTabView
    {
        private string _userName;
        private string _password;
        private string _voipProvider;
        private string _callerName;
        /// <summary>
        /// A default-constructed role whose CanSetProperties sets the grid's initial enabled state.
        /// </summary>
        private Obdenix.Designer.DataModels.Role _currentBoxUserRole;
        /// <summary>
        /// Created by OnTabActivated or by the device returning to running, and set to null when
        /// the device stops. LoadDataAsync and SaveDataAsync read its token, so it must exist when
        /// they run.
        /// </summary>
        private CancellationTokenSource _cts;

        public override bool IsSavableTab => true;

        internal VOIPTabViewModel ViewModel { get; }

        internal VOIPTabView()
        {
            this.InitializeComponent();
            ViewModel = new VOIPTabViewModel();
            DataContext = ViewModel;
            _currentBoxUserRole = new Obdenix.Designer.DataModels.Role();
            SetUIPermissions();
        }

        public override async Task LoadDataAsync()
        {
            (await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_LoadingData_"), async (progress, cancellationToken) =>
            {
                var voipSettingsModel = await DeviceHelper.ReadVoipSettingsAsync(Device, _cts.Token);

                ViewModel.UserName = voipSettingsModel.UserName;
                ViewModel.CallerName = voipSettingsModel.CallerName;
                ViewModel.STUNServer = voipSettingsModel.STUNServer;
                ViewModel.Password = voipSettingsModel.Password;
                ViewModel.VoipProvider = voipSettingsModel.VoipProvider;
            })).Handle();
        }

        public override async Task<bool> SaveDataAsync()
        {
            var voip = new VoipSettingsModel()
            {
                UserName = ViewModel.UserName,
                Password = ViewModel.Password,
                CallerName = ViewModel.CallerName,
                STUNServer = ViewModel.STUNServer,
                VoipProvider = ViewModel.VoipProvider
            };

            // Stays false unless the device write finishes, so a failed or cancelled save neither
            // commits the view model nor reports success.
            var saved = false;

            (await TaskRunner.RunAsync(ParentWindow, ResourcesHelper.GetValue("_General_LoadingData_"), async (progress, cancellationToken) =>
            {
                await DeviceHelper.SaveVoipSettingsAsync(Device, voip, _cts.Token);
                saved = true;
            })).Handle();

            // The view model is saved only once the device write has completed.
            if (saved)
            {
                ViewModel.Save();
            }

            return saved;
        }

        public override bool HasChanges()
        {
            return ViewModel.HasChanges();
        }

        public override void OnTabActivated()
        {
            _cts = new CancellationTokenSource();
        }

        /// <summary>
        /// The reload branch runs only when the grid is disabled, so repeated running notifications
        /// do not reload again. A new token source replaces the cancelled one before loading.
        /// </summary>
        public override async void OnDeviceStateChanged(bool isRunning)
        {
            if (!isRunning)
            {
                MainGrid.IsEnabled = false;
                if (_cts != null)
                {
                    _cts.Cancel();
                    _cts = null;
                }
            }
            else if(!MainGrid.IsEnabled)
            {
                _cts = new CancellationTokenSource();
                MainGrid.IsEnabled = true;
                // ConfigureAwait(false) lets anything after the load continue off the UI thread.
                await LoadDataAsync().ConfigureAwait(false);
            }
        }

        private void SetUIPermissions()
        {
            // Controls enabled or disabled by the role's CanSetProperties flag.
            MainGrid.IsEnabled = _currentBoxUserRole.CanSetProperties;
        }

        private void TabView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Cancelling stops any device read or write still in progress. TryRun wraps the call
            // through the parent window.
            ParentWindow.TryRun(() =>
            {
                _cts?.Cancel();
            });
        }
    }
}
