/*
 * Tracks the data-connection state of one edge device for its tab and opens or closes the live
 * connection to it. ConnectAsync creates an ObdenixEdgeConnection only when none exists. The
 * Connection setter moves the state-change subscription from the old connection to the new one.
 * Each connection state goes through SetDataConnectionState into a DeviceHealthState, whose setter
 * also picks the localized status text.
 */
using Obdenix.Common.Core.DataClients;
using Obdenix.Common.Core.DataClients.ObdenixEdge;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Views.Administration.ManageEdgeViews;
using System;
using System.Threading.Tasks;

namespace Obdenix.Designer.Views.ViewModels.ManageEdge
{
    internal class DataTabViewModel : ViewModelBase
    {
        private readonly DataTabView _view;
        private ObdenixEdgeDevice _device;
        private ObdenixEdgeConnection _connection;
        private DeviceHealthState _dataConnectionState;
        private string _dataConnectionStateText;
        private bool _boostEnabled;

        #region public properties

        public ObdenixEdgeDevice Device
        {
            get => _device;
            set => SetProperty(value, ref _device, nameof(Device));
        }

        /// <summary>
        /// Unsubscribes from the previous connection before subscribing to the new one, so a
        /// replaced connection can no longer update this view model. It copies the new connection's
        /// current state before storing it.
        /// </summary>
        public ObdenixEdgeConnection Connection
        {
            get => _connection;
            set
            {
                if (_connection != null)
                {
                    _connection.ConnectionStateChanged -= OnConnectionStateChanged;
                }

                if (value != null)
                {
                    value.ConnectionStateChanged += OnConnectionStateChanged;
                    SetDataConnectionState(value.ConnectionState);
                }

                SetProperty(value, ref _connection, nameof(Connection));
            }
        }

        /// <summary>
        /// Running shows the connected text, Failed the not-available text, and any other state an
        /// empty string; the text is updated before the state is stored.
        /// </summary>
        public DeviceHealthState DataConnectionState
        {
            get => _dataConnectionState;
            set
            {
                DataConnectionStateText = value switch
                {
                    DeviceHealthState.Running => _connectedText,
                    DeviceHealthState.Failed => _notAvailableText,
                    _ => "",
                };
                SetProperty(value, ref _dataConnectionState, nameof(DataConnectionState));
            }
        }

        public string DataConnectionStateText
        {
            get => _dataConnectionStateText;
            set => SetProperty(value, ref _dataConnectionStateText, nameof(DataConnectionStateText));
        }

        public bool BoostEnabled
        {
            get => _boostEnabled;
            set => SetProperty(value, ref _boostEnabled, nameof(BoostEnabled));
        }

        private string _notAvailableText;
        private string _connectedText;
        #endregion

        #region constructor

        /// <summary>
        /// The localized texts are loaded first because the DataConnectionState setter reads them.
        /// </summary>
        public DataTabViewModel(DataTabView view, ObdenixEdgeDevice device)
        {
            _notAvailableText = ResourcesHelper.GetValue("DeviceHealthyCheckTabView_NotAvailable");
            _connectedText = ResourcesHelper.GetValue("DeviceHealthyCheckTabView_Connected");

            DataConnectionState = DeviceHealthState.None;
            _view = view;
            this.Device = device;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Only EdgeAdc devices are accepted and others throw InvalidOperationException; while a
        /// connection already exists the call does nothing.
        /// </summary>
        public async Task ConnectAsync(ObdenixHubInfo hubInfo)
        {
            if (this.Device.EdgeType != ObdenixEdgeType.EdgeAdc)
            {
                throw new InvalidOperationException("Connecting is only possible for Obdenix Edge 2.");
            }

            if (this.Connection == null)
            {
                // Assigned before connecting, so state changes raised during ConnectAsync already
                // reach OnConnectionStateChanged.
                this.Connection = new ObdenixEdgeConnection(this.Device);
                // Because of ConfigureAwait(false), Run and the code after it may continue on a
                // thread-pool thread instead of the caller's.
                await this.Connection.ConnectAsync(hubInfo, false).ConfigureAwait(false);
                this.Connection.Run();
            }
        }

        /// <summary>
        /// Setting Connection to null also unsubscribes the handler through the setter, so a later
        /// ConnectAsync starts a fresh connection.
        /// </summary>
        public void Disconnect()
        {
            if (this.Connection != null)
            {
                this.Connection.Close();
                this.Connection = null;
            }
        }

        #endregion

        #region internal and private methods

        public void OnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs args)
        {
            SetDataConnectionState(args.NewConnectionState);
        }

        /// <summary>
        /// Connecting maps to Loading, Connected to Running, Disconnected to Failed and any other
        /// state to None. A disconnect therefore ends as Failed with the not-available text.
        /// </summary>
        private void SetDataConnectionState(ConnectionState connectionState)
        {
            DataConnectionState = connectionState switch
            {
                ConnectionState.Connecting => DeviceHealthState.Loading,
                ConnectionState.Connected => DeviceHealthState.Running,
                ConnectionState.Disconnected => DeviceHealthState.Failed,
                _ => DeviceHealthState.None,
            };
        }

        /// <summary>
        /// Always returns false; nothing on this tab counts as an unsaved change.
        /// </summary>
        internal bool HasChanges()
        {
            return false;
        }
        #endregion
    }
}
