/*
 * Shows a device's visualization descriptions in a grid and lets the user start, stop or delete
 * each one on the device, keeping each row's buttons in step with which one is the device's
 * default. The constructor wraps every description in a binding object and makes that collection
 * the grid's item source. As the grid loads each row, the row whose ID matches Device.DefaultId is
 * switched to its running state. Start, stop and delete each run their device call through
 * TaskRunner, then apply their DefaultId and row changes in the callback passed to result.Handle.
 * OK and Close only set DialogResult.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer
{
    public partial class ObdenixVisualizationDialog : Window
    {
        /// <summary>
        /// Wraps one description with start and stop button visibility; both setters route through
        /// SetProperty with the property's own name.
        /// </summary>
        internal class ObdenixDescriptionBinding : NotifyableObject
        {
            private Visibility _startButtonVisibility;
            private Visibility _stopButtonVisibility;

            public ObdenixDescription Obdenix { get; }

            public Visibility StartButtonVisibility
            {
                get { return _startButtonVisibility; }
                set { SetProperty(value, ref _startButtonVisibility, nameof(StartButtonVisibility)); }
            }

            public Visibility StopButtonVisibility
            {
                // For the one hard-coded ID the stop button is always collapsed, whatever the
                // field holds; every other row returns the stored field. The comparison is
                // culture-invariant and case-sensitive.
                get { return Obdenix.ID.Equals("b8dbaa27-6044-4569-8902-e621cd9c99ac", StringComparison.InvariantCulture) == true ? Visibility.Collapsed : _stopButtonVisibility; }
                set { SetProperty(value, ref _stopButtonVisibility, nameof(StopButtonVisibility)); }
            }

            public Visibility DeleteButtonVisibility
            {
                // The same hard-coded ID hides the delete button with Hidden rather than
                // Collapsed, so it keeps its layout space; there is no setter, so the value is
                // fixed for each row.
                get { return Obdenix.ID.Equals("b8dbaa27-6044-4569-8902-e621cd9c99ac", StringComparison.InvariantCulture) == true ? Visibility.Hidden : Visibility.Visible; }
            }

            public ObdenixDescriptionBinding(ObdenixDescription obdeNix)
            {
                Obdenix = obdeNix;
                // Every row starts in the not-running state; OnObdenixsGridLoadingRow later flips
                // the row that matches the device default.
                StopButtonVisibility = Visibility.Collapsed;
                StartButtonVisibility = Visibility.Visible;
            }
        }

        internal ObdenixDevice Device { get; set; }

        internal ObservableCollection<ObdenixDescriptionBinding> Obdenixs { get; set; }

        internal ObdenixVisualizationDialog(ObdenixDevice device)
        {
            this.TryRun(() =>
            {
                InitializeComponent();

                Device = device.GetOrThrowIfNull(nameof(device));
                Obdenixs = new ObservableCollection<ObdenixDescriptionBinding>(Device.Obdenixs.Select<ObdenixDescription, ObdenixDescriptionBinding>((pb) =>
                {
                    return new ObdenixDescriptionBinding(pb);
                }));
                // Device.DefaultId is not read here; the running state is applied row by row as
                // the grid loads them.
                ObdenixBoxesGrid.ItemsSource = Obdenixs;
            });
        }

        private void OnObdenixsGridLoadingRow(object sender, DataGridRowEventArgs e)
        {
            this.TryRun(() =>
            {
                var row = e.Row.Item as ObdenixDescriptionBinding;
                // Matches case-insensitively, unlike the invariant check on the hard-coded ID, so
                // a DefaultId of "ABC" marks a row with ID "abc". With a null or empty DefaultId
                // no row is changed.
                if (Device.DefaultId.IsNullOrEmpty() == false && row.Obdenix.ID.Equals(Device.DefaultId, StringComparison.OrdinalIgnoreCase))
                {
                    row.StopButtonVisibility = Visibility.Visible;
                    row.StartButtonVisibility = Visibility.Collapsed;
                }
            });
        }

        private async void OnObdenixStartButtonClick(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                var selectedObdenix = ObdenixBoxesGrid.SelectedItem as ObdenixDescriptionBinding;
                if (selectedObdenix != null)
                {
                    // ConfigureAwait(true) resumes on the UI thread, so Handle can change Device
                    // and the bound properties; the inner device call uses false because it
                    // updates no UI.
                    var result = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_StartingObdenixBox_"), async (cancellationToken) =>
                    {
                        await DeviceHelper.ActivateObdenixAsync(Device, selectedObdenix.Obdenix.ID, cancellationToken).ConfigureAwait(false);
                    }).ConfigureAwait(true);

                    result.Handle(() =>
                    {
                        Device.DefaultId = selectedObdenix.Obdenix.ID;
                        selectedObdenix.StopButtonVisibility = Visibility.Visible;
                        selectedObdenix.StartButtonVisibility = Visibility.Collapsed;

                        // The device keeps a single DefaultId, so every other row is reset to show
                        // start and hide stop.
                        var buttonDataItems = ObdenixBoxesGrid.Items.Cast<ObdenixDescriptionBinding>();
                        foreach (var buttonData in buttonDataItems.Where((pb) => pb != selectedObdenix))
                        {
                            buttonData.StartButtonVisibility = Visibility.Visible;
                            buttonData.StopButtonVisibility = Visibility.Collapsed;
                        }
                    });
                }
            }).ConfigureAwait(true);
        }

        private async void OnObdenixStopButtonClick(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                var selectedObdenix = ObdenixBoxesGrid.SelectedItem as ObdenixDescriptionBinding;
                if (selectedObdenix == null)
                    return;

                var result = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_ApplicationIsBeingClosed_"), async (cancellationToken) =>
                {
                    await DeviceHelper.DeactivateObdenixAsync(Device, selectedObdenix.Obdenix.ID, cancellationToken).ConfigureAwait(false);
                }).ConfigureAwait(true);

                result.Handle(() =>
                {
                    // Clearing the default means reloaded rows start out not running; the other
                    // rows are left alone.
                    Device.DefaultId = null;
                    selectedObdenix.StartButtonVisibility = Visibility.Visible;
                    selectedObdenix.StopButtonVisibility = Visibility.Collapsed;
                });
            }).ConfigureAwait(true);
        }

        private async void OnObdenixDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                var selectedObdenix = ObdenixBoxesGrid.SelectedItem as ObdenixDescriptionBinding;
                if (selectedObdenix == null)
                    return;

                // The prompt includes the title, and declining returns before any device call is
                // made.
                if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("_General_DoYouReallyWantToDeleteTheVisualization_0_", selectedObdenix.Obdenix.Title)) == false)
                {
                    return;
                }

                var result = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_DeletingVisualization_"), async (cancellationToken) =>
                {
                    await DeviceHelper.DeleteObdenixAsync(Device, selectedObdenix.Obdenix.ID, cancellationToken).ConfigureAwait(false);
                }).ConfigureAwait(true);

                result.Handle(() =>
                {
                    // The row is removed only after the device confirmed deletion;
                    // Device.Obdenixs itself is not changed here, since the grid works on its own
                    // copied collection.
                    Obdenixs.Remove(selectedObdenix);
                });
            }).ConfigureAwait(true);
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // In WPF, setting DialogResult closes a window shown with ShowDialog and returns
                // the value to the caller; true marks OK, while OnCloseButtonClick sets false.
                DialogResult = true;
            });
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                DialogResult = false;
            });
        }
    }
}
