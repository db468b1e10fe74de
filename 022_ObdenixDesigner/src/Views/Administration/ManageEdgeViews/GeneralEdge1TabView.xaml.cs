/*
 * Displays and edits the general settings of an Edge 1 device: its name, restarting it, an update
 * menu and reading logs. Saving validates the name as a non-empty hostname, then sends a rename to
 * the device only when the name really differs. A token source, created when the tab is activated
 * or the device starts running again, is cancelled when the device stops or the tab unloads, and
 * restart requests use its token.
 */
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.ViewModels.ManageEdge;

namespace Obdenix.Designer.Views.Administration.ManageEdgeViews
{
    /// <summary>
    /// Administration tab view for the Obdenix Edge settings dialog.
    /// </summary>
    public partial class GeneralEdge1TabView : EdgeSettingsTabView
    {
        /// <summary>
        /// Used by the restart request. It is null before activation and after the device stops.
        /// </summary>
        private CancellationTokenSource _cts;

        internal GeneralEdge1TabViewModel ViewModel
        {
            get; private set;
        }

        public override bool IsSavableTab => true;

        internal GeneralEdge1TabView()
        {
            this.InitializeComponent();

            this.Unloaded += this.GeneralTabView_Unloaded;

            // The view model is bound to the device selected at construction time.
            this.ViewModel = new GeneralEdge1TabViewModel(this, this.Device);

            this.DataContext = this.ViewModel;

            // Called after the DataContext is set, at the end of construction.
            SetUIPermissions();
        }

        public override bool HasChanges()
        {
            return ViewModel.HasChanges();
        }

        public override async Task LoadDataAsync()
        {
            // Copies only the device name into the view model.
            ViewModel.EdgeName = Device.Name;
        }

        public override void OnTabActivated()
        {
            // Replaces any earlier source on each activation.
            _cts = new CancellationTokenSource();            
        }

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
            else
            {
                // A disabled grid marks a previous stop. Only then is a new token created and the
                // name reloaded, so repeated running notifications are ignored.
                if (!MainGrid.IsEnabled)
                {
                    _cts = new CancellationTokenSource();
                    MainGrid.IsEnabled = true;
                    await LoadDataAsync().ConfigureAwait(false);
                }
            }
        }

        private void SetUIPermissions()
        {
        }

        private void CloseAllWindows()
        {
            ParentWindow.TryRun(()=>
            {
                // Walks backwards from the last window down to index 1, leaving the window at
                // index 0 open. Closing removes a window from the collection, so counting down
                // keeps the indexes valid. With three windows, indexes 2 and 1 are closed.
                for (int i = Application.Current.Windows.Count - 1; i > 0; i--)
                {
                    Application.Current.Windows[i].Close();
                }
            });
        }
        /// <summary>
        /// Checks if the content is valid and saves it to the device if it is.
        /// </summary>
        public override async Task<bool> SaveDataAsync()
        {
            // The checks run in order: empty or whitespace first, then hostname syntax. Each
            // failure shows a message, focuses the box and returns false without contacting the
            // device.
            if(EdgeName.Text.IsNullOrWhiteSpace())
            {
                MessageBoxHelper.ShowError(this.ParentWindow, ResourcesHelper.GetValue("Edge_GeneralTabView_TheEdgeNameMustNotBeEmpty"));
                EdgeName.Focus();
                return false;
            }

            if(!NetworkIdentifierHelper.IsValidHostname(EdgeName.Text))
            {
                MessageBoxHelper.ShowError(this.ParentWindow, ResourcesHelper.GetValue("Edge_GeneralTabView_TheEdgeNameIsNotAValidHostname"));
                EdgeName.Focus();
                return false;
            }

            // ConfigureAwait(true) keeps the continuation on the captured context, where the
            // callback given to Handle unchecks the name edit toggle.
            return (
                await TaskRunner.RunAsync(
                    ParentWindow,
                    ResourcesHelper.GetValue("_General_Saving_"),
                    async cancellationToken =>
                    {
                        // The comparison ignores case, so renaming "Edge-A" to "edge-a" counts as
                        // unchanged and nothing is sent.
                        if(!string.Equals(Device.Name, ViewModel.EdgeName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            string newName = this.ViewModel.EdgeName;
                            await EdgeHelper.SetDeviceNameAsync(this.Device, newName, cancellationToken).ConfigureAwait(false);
                            // The local name is updated only after the device call returns without
                            // throwing.
                            Device.Name = newName;
                        }

                }).ConfigureAwait(true)).Handle
                (
                    () =>
                    {
                         this.edgeNameEditToggleBtn.IsChecked = false;
                    }
                );

           
        }

        private void GeneralTabView_Unloaded(object sender, RoutedEventArgs e)
        {
            ParentWindow.TryRun
            (
                () =>
                {
                    // Cancels a running restart request when the tab leaves the visual tree.
                    _cts?.Cancel();
                }
            );
        }

        #region event handler


        private async void OnRestartButtonClickAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBoxHelper.Confirm(this.ParentWindow, ResourcesHelper.GetValue("Edge_GeneralTabView_DoYouReallyWantToRestartTheEdge")))
                {
                    // Uses the tab's token, so a stop or an unload cancels the request. The
                    // resulting TaskCanceledException is swallowed without any message.
                    await Helpers.EdgeHelper.RestartDeviceAsync(this.Device, this._cts.Token).ConfigureAwait(false);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch(Exception ex)
            {
                // Because of ConfigureAwait(false), this catch may run off the UI thread, so the
                // error box is shown through the dispatcher.
                ParentWindow.TryRunWithDispatcher
                (
                    () =>
                    {
                        MessageBoxHelper.ShowError(this.ParentWindow, ex);
                    }
                );
            }
        }

        private void OnUpdateButtonClick(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;

            // Opens the button's context menu directly below it on a left click.
            var menu = btn.ContextMenu;
            menu.PlacementTarget = btn;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menu.IsOpen = true;
        }

        private async void OnGetLogsButtonClick(object sender, RoutedEventArgs args)
        {
            // Wrapped in the tab's own TryRunAsync. TaskRunner supplies a progress object to the
            // callback and shows the reading-logs caption.
            await this.TryRunAsync(async () =>
            {
                (
                    await TaskRunner.RunAsync(
                        ParentWindow,
                        ResourcesHelper.GetValue("GeneralEdge1TabView_ReadingLogs"),
                        async (TaskRunnerProgress progress) =>
                        {
                        }).ConfigureAwait(true)).Handle(null);
            });
        }

        #endregion
    }
}
