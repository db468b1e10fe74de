/*
 * Shows the live inputs, outputs and text of an Edge 1 device, and lets the user switch its
 * outputs and play sounds on it. Activating the tab opens one ObdenixEdgeConnection, whose data
 * events fill the view model and whose state events drive the connection indicator. Checkbox
 * changes and the sound button write back over that same connection. Unloading the tab disconnects
 * and cancels the token source. Stopping the device disables the grid, and running it again
 * re-enables the grid.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Core.DataClients;
using Obdenix.Common.Core.DataClients.ObdenixEdge;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Edge;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.ViewModels.ManageEdgeViewModels;

namespace Obdenix.Designer.Views.Administration.ManageEdgeViews
{
    /// <summary>
    /// Interaktionslogik für Edge1PortSettingsTabView.xaml
    /// </summary>
    public partial class Edge1PortSettingsTabView : EdgeSettingsTabView
    {
        /// <summary>
        /// Created on each tab activation or restart of the device, then cancelled when the tab
        /// unloads or the device stops.
        /// </summary>
        private CancellationTokenSource _cts;
        private Edge1PortSettingsTabViewViewModel _viewModel;
        /// <summary>
        /// Null means there is no open connection; ConnectAsync sets it and Disconnect clears it.
        /// </summary>
        private ObdenixEdgeConnection _connection;

        public Edge1PortSettingsTabView()
        {
            InitializeComponent();
            _viewModel = new Edge1PortSettingsTabViewViewModel("<name>");
            (this.Content as FrameworkElement).DataContext = _viewModel;
        }

        public bool HasChanges()
        {
            // Delegates to the view model. This method is declared with new rather than override,
            // so a call through the base type returns the base result.
            return _viewModel.HasChanges();
        }

        #region methods
        internal async Task LoadDataAsync(CancellationToken ct)
        {
        }

        internal async Task<bool> SaveDataAsync(ObdenixEdgeDevice device, CancellationToken ct)
        {

            return true;
        }                   

        #endregion

        #region override methods

        public override async void OnTabActivated()
        {
            // A fresh source is made on every activation, replacing any earlier one.
            _cts = new CancellationTokenSource();
            await ParentWindow.TryRunAsync
            (
                async () =>
                {
                    // Any exception from connecting, including the wrong device type, surfaces
                    // inside TryRunAsync.
                    await ConnectAsync().ConfigureAwait(false);
                }
            );
        }
        #endregion

        private void OnDataTabViewUnloaded(object sender, RoutedEventArgs e)
        {
            ParentWindow.TryRun
            (
                () =>
                {
                    Disconnect();
                    _cts?.Cancel();
                }
            );
        }

        #region Connection

        /// <summary>
        /// Establishes the connection to the currently selected device.
        /// </summary>
        public async Task ConnectAsync()
        {
            // Only Edge 1 devices are accepted. Any other type throws before any connection object
            // is created.
            if (this.Device.EdgeType != ObdenixEdgeType.Edge1)
            {
                throw new InvalidOperationException("Connection is only possible for Obdenix Edge 1");
            }

            // A second call while a connection exists does nothing, so repeated activations never
            // open parallel connections.
            if (_connection == null)
            {
                _connection = new ObdenixEdgeConnection(this.Device);

                // Handlers are attached before ConnectAsync so state changes raised while
                // connecting already reach the indicator.
                _connection.NewEdgeData += OnNewEdgeDataReceived;
                _connection.ConnectionStateChanged += OnConnectionStateChanged;

                              
                try
                {
                    await _connection.ConnectAsync(this.ParentWindow.UserHubInfo, false)
                                     .ConfigureAwait(false);
                }
                catch
                {
                    // On failure the half-built connection is closed, unhooked and nulled, so the
                    // next ConnectAsync call starts over from scratch.
                    Disconnect();
                    throw;
                }
                // Run is reached only after a successful connect. Because of
                // ConfigureAwait(false), it may execute off the UI thread.
                _connection.Run();
            }
        }

        /// <summary>
        /// Terminates the connection to the device.
        /// </summary>

        public void Disconnect()
        {
            // Does nothing when there is no connection, so it can be called any number of times.
            if (_connection != null)
            {
                _connection.Close();
                _connection.NewEdgeData -= OnNewEdgeDataReceived;
                _connection.ConnectionStateChanged -= OnConnectionStateChanged;
                // Clearing the field lets the next ConnectAsync build a new connection.
                _connection = null;
            }
        }

        /// <summary>
        /// Callback function that is called when the connection state is changed.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="args">The arguments to this event.</param>
        public void OnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs args)
        {
            SetDataConnectionState(args.NewConnectionState);
        }
        #endregion

        /// <summary>
        /// The grid's IsEnabled flag doubles as the "was stopped" marker. Only a
        /// stopped-then-running transition creates a new token source and reloads, so repeated
        /// running notifications do nothing.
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
            else
            {
                if (!MainGrid.IsEnabled)
                {
                    _cts = new CancellationTokenSource();
                    MainGrid.IsEnabled = true;
                    // With no argument this calls the virtual LoadDataAsync from the base type,
                    // not the internal overload taking a token.
                    await LoadDataAsync().ConfigureAwait(false);
                }
            }
        }

        private void SetDataConnectionState(ConnectionState connectionState)
        {
            // Maps the connection state to the health indicator: Connecting to Loading, Connected
            // to Running, Disconnected to Failed, and any other value to None.
            _viewModel.DataConnectionState = connectionState switch
            {
                ConnectionState.Connecting => DeviceHealthState.Loading,
                ConnectionState.Connected => DeviceHealthState.Running,
                ConnectionState.Disconnected => DeviceHealthState.Failed,
                _ => DeviceHealthState.None
            };
        }

        private void OnNewEdgeDataReceived(object sender, NewEdgeDataEventArgs args)
        {
            this.ParentWindow.TryRun
            (
                () =>
                {
                    var jsonDataObject = args.DataJson;
                    // Each token is read as a string and passed to bool.Parse, which accepts
                    // "true" or "True". A missing or non-boolean token throws here inside TryRun,
                    // so the fields after it keep their old values for that message.
                    _viewModel.In0IsChecked = bool.Parse((string)jsonDataObject.SelectToken("In.IN0"));
                    _viewModel.In1IsChecked = bool.Parse((string)jsonDataObject.SelectToken("In.IN1"));
                    _viewModel.In2IsChecked = bool.Parse((string)jsonDataObject.SelectToken("In.IN2"));
                    _viewModel.In3IsChecked = bool.Parse((string)jsonDataObject.SelectToken("In.IN3"));
                    _viewModel.Out0IsChecked = bool.Parse((string)jsonDataObject.SelectToken("Out.OUT0"));
                    _viewModel.Out1IsChecked = bool.Parse((string)jsonDataObject.SelectToken("Out.OUT1"));
                    _viewModel.Out2IsChecked = bool.Parse((string)jsonDataObject.SelectToken("Out.OUT2"));
                    _viewModel.Out3IsChecked = bool.Parse((string)jsonDataObject.SelectToken("Out.OUT3"));
                    // Unlike the flags, Text is assigned without parsing.
                    _viewModel.Text = (string) jsonDataObject.SelectToken("Text");
                }
            );
        }


        private async void OnOutValueChanged(object sender, RoutedEventArgs args)
        {
            await ParentWindow.TryRunAsync(async () =>
            {
                var cb = sender as CheckBox;
                if (cb != null)
                {
                    var name = cb.Name;

                    OutValues output = new OutValues();
                    string rawData = string.Empty;

                    // The checkbox name is upper-cased and tested in the order OUT0 to OUT3, and
                    // the first match decides. A box named "out2Check" sends {"OUT2": true} when
                    // checked, with the bool lower-cased to form valid JSON.
                    if (name.ToUpperInvariant().Contains("OUT0"))
                    {
                        output.Out0 = cb.IsChecked;
                        rawData = "{ \"OUT0\": " +cb.IsChecked.Value.ToString().ToLowerInvariant() + "}";
                    }
                    else if (name.ToUpperInvariant().Contains("OUT1"))
                    {
                        output.Out1 = cb.IsChecked;
                        rawData = "{ \"OUT1\": " + cb.IsChecked.Value.ToString().ToLowerInvariant() + "}";
                    }
                    else if (name.ToUpperInvariant().Contains("OUT2"))
                    {
                        output.Out2 = cb.IsChecked;
                        rawData = "{ \"OUT2\": " + cb.IsChecked.Value.ToString().ToLowerInvariant() + "}";
                    }
                    else if (name.ToUpperInvariant().Contains("OUT3"))
                    {
                        output.Out3 = cb.IsChecked;
                        rawData = "{ \"OUT3\": " + cb.IsChecked.Value.ToString().ToLowerInvariant() + "}";
                    }

                    // The write is skipped while no connection exists, so the checkbox state then
                    // changes only locally.
                    if (_connection != null)
                    {
                        await _connection.WriteDataAsync(rawData)
                                 .ConfigureAwait(false);
                    }
                }
            });
        }

        private void OnVolumeInput(object sender, TextCompositionEventArgs e)
        {
            ParentWindow.TryRun(() =>
            {
                // Builds the text as it would look after the keystroke by removing the selection
                // and inserting the typed text at the caret. With "50" and the caret at the end,
                // typing "0" gives "500", which is above 100 and is rejected.
                if (!int.TryParse(this.VolumeTextBox.Text.Remove(this.VolumeTextBox.SelectionStart, this.VolumeTextBox.SelectionLength).Insert(this.VolumeTextBox.CaretIndex, e.Text), out int result))
                {
                    // If the candidate is not a number but the current text is, the keystroke is
                    // blocked. If the current text is not a number either, the box is cleared and
                    // the keystroke is not marked handled.
                    if (!int.TryParse(VolumeTextBox.Text, out int intValueNeu))
                    {
                        VolumeTextBox.Text = "";
                    }
                    else
                    {
                        e.Handled = true;
                    }
                }
                else
                {
                    // Numeric input is limited to 0..100 inclusive, so "-" followed by "5" gives
                    // -5 and is blocked.
                    if (result < 0 || result > 100)
                    {
                        e.Handled = true;
                    }
                }
            });
        }

        private async void OnPlaySoundButtonClick(object sender, RoutedEventArgs args)
        {
            try
            {
                // An empty, non-numeric or out-of-range volume falls back to 100. For example,
                // both "abc" and "150" play at 100.
                if (!int.TryParse(this.VolumeTextBox.Text, out int result) || result < 0 || result > 100)
                {
                    result = 100;
                }
                // When no connection exists, _connection is null and this call throws
                // NullReferenceException, which gets its own message below.
                await _connection.PlaySoundAsync((EdgeSoundEfxEnum)SoundComboBox.SelectedItem, result)
                                 .ConfigureAwait(false);
            }
            catch (NullReferenceException)
            {
                MessageBoxHelper.ShowError(this.ParentWindow, ResourcesHelper.GetValue("EdgeCheckConnectionDialog_TheSoundCannotBePlayed_BecauseAConnectionToTheObdenixEdgeC"));
            }
            catch (Exception e)
            {
                MessageBoxHelper.ShowError(this.ParentWindow, ResourcesHelper.GetValue("EdgeCheckConnectionDialog_CouldNotPlaySound_"),e);

            }
        }

        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs args)
        {
            ObdenixEdgeManageDialog.Current.TryRun(() =>
            {
                // While a combo box list is open, the wheel is left to the list so it scrolls its
                // own items.
                if (sender is ComboBox cb && cb.IsDropDownOpen)
                {
                    return;
                }

                // A positive Delta means the wheel moved away from the user, so it scrolls the
                // dialog up one line per event.
                if (args.Delta > 0)
                {
                    ScrollBar.LineUpCommand.Execute(null, DialogScrollViewer);
                }
                else
                {
                    ScrollBar.LineDownCommand.Execute(null, DialogScrollViewer);
                }
                // Marks the event handled so inner controls don't scroll as well as the dialog.
                args.Handled = true;
            });
        }

        async Task WriteCurrentValuesAsync()
        {
            // Builds the output values from the view model's four input flags.
            var outputValues = new OutValues()
            {
                Out0 = _viewModel.In0IsChecked,
                Out1 = _viewModel.In1IsChecked,
                Out2 = _viewModel.In2IsChecked,
                Out3 = _viewModel.In3IsChecked,
            };

            // JObject.ToString produces indented JSON. Removing "\r\n" sends it as a single line.
            await _connection.WriteDataAsync(JObject.FromObject(outputValues).ToString().Replace("\r\n", string.Empty))
                             .ConfigureAwait(false);
                             
        }

        /// <summary>
        /// Nullable flags, so an output that was never set stays null instead of defaulting to
        /// false.
        /// </summary>
        private class OutValues
        {
            public bool? Out0 { get; set; }
            public bool? Out1 { get; set; }
            public bool? Out2 { get; set; }
            public bool? Out3 { get; set; }
        }
    }
}
