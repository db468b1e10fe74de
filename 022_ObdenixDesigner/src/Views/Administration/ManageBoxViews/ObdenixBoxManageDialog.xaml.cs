using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels.ManageBox;

namespace Obdenix.Designer.Views.Administration.ManageBoxViews
{
    /// <summary>
    /// The dialog that manages the boxes: the saved boxes on the left, the settings tabs of the
    /// selected box on the right. The box list is saved when the dialog closes.
    /// </summary>
    public partial class ObdenixBoxManageDialog : ObdenixWindow
    {
        public static ObdenixBoxManageDialog Current { get; private set; }

        internal ObdenixBoxManageDialogViewModel ViewModel { get; private set; }

        public TabsView TabsView { get; private set; }

        public ObdenixHubInfo UserHubInfo { get; }

        /// <summary>One token source per box; restart and shutdown calls of a box use its token.</summary>
        private readonly Dictionary<ObdenixDeviceViewModel, CancellationTokenSource> _cts = new Dictionary<ObdenixDeviceViewModel, CancellationTokenSource>();

        private readonly Timer _updateDevicesTimer;

        private bool _selectionChanged;

        public ObdenixBoxManageDialog()
        {
            Current = this;
            UserHubInfo = MainWindow.Current.ViewModel.ObdenixHubInfo;

            InitializeComponent();

            ViewModel = new ObdenixBoxManageDialogViewModel(this, _cts);
            foreach (var device in ViewModel.Devices)
            {
                _cts[device] = new CancellationTokenSource();
            }

            ViewModel.Devices.CollectionChanged += OnDevicesCollectionChanged;
            DataContext = ViewModel;

            // The boxes' state is polled every 5000 ms, first after 100 ms, until the dialog closes.
            _updateDevicesTimer = new Timer(OnUpdateDevicesTimerTick, null, 100, 5000);
        }

        private void OnDevicesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var device in e.OldItems?.OfType<ObdenixDeviceViewModel>() ?? Enumerable.Empty<ObdenixDeviceViewModel>())
            {
                if (_cts.Remove(device, out var source))
                {
                    source.Cancel();
                }
            }

            foreach (var device in e.NewItems?.OfType<ObdenixDeviceViewModel>() ?? Enumerable.Empty<ObdenixDeviceViewModel>())
            {
                _cts[device] = new CancellationTokenSource();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            ViewModel.CreateGroupsMenuItems();
        }

        /// <summary>
        /// Runs on a thread-pool thread. Exceptions from enumerating the devices while the UI thread
        /// changes them are swallowed; the next tick tries again.
        /// </summary>
        private void OnUpdateDevicesTimerTick(object state)
        {
            try
            {
                foreach (var pair in _cts.ToArray())
                {
                    _ = pair.Key.StartRetrieveRuntimeInfoAsync(UserHubInfo, pair.Value.Token);
                }
            }
            catch
            {
                //Nothing to do here
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.TryRun(() =>
            {
                // A programmatic change to SelectedDevice re-enters this handler; the flag
                // swallows exactly that one re-entrant call.
                if (_selectionChanged)
                {
                    _selectionChanged = false;
                    return;
                }

                if (e.AddedItems.Count == 0)
                    return;

                if (ViewModel.ViewMode == ManageBoxViewMode.SelectBoxesMode)
                {
                    // In select mode clicking a row toggles its selection mark and does not open
                    // the box, so the previous selection comes back.
                    _selectionChanged = true;
                    ViewModel.SelectedDevice = e.RemovedItems.Count > 0 ? e.RemovedItems[0] as ObdenixDevice : null;
                }
                else
                {
                    // A fresh TabsView per box switch carries no tab state over from the box shown
                    // before.
                    ViewModel.SelectedTab = null;
                    TabsView = new TabsView(0);
                    mainContent.Content = TabsView;
                }
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// SelectDeviceDialog connects to the box and hands it back only when the connection
        /// succeeded; the box then joins the default group.
        /// </summary>
        private void OnAddBoxButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                var dialog = new SelectDeviceDialog { Owner = this };
                if (dialog.ShowDialog() == true && dialog.Device != null)
                {
                    ViewModel.AddDevice(dialog.Device);
                    ViewModel.GroupedDevices.Refresh();
                    ViewModel.CreateGroupsMenuItems();
                }
            });
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            this.TryRun(() =>
            {
                _updateDevicesTimer.Dispose();
                ViewModel.SelectedDevice = null;

                var deviceCollection = new ObdenixDeviceCollection();
                foreach (var device in ViewModel.Devices)
                {
                    deviceCollection.Add(device);
                }

                deviceCollection.Save();

                foreach (var source in _cts.Values)
                {
                    source.Cancel();
                }
            });
        }
    }
}
