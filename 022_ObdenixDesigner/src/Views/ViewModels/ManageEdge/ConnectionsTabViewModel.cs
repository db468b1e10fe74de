/*
 * Backs the connections tab of the edge management view. It holds the device's interface
 * configurations, the list of wireless networks and the chosen one, and derives display text from
 * that choice. RefreshConnectionsDataTable turns a list of interface configurations into a
 * transposed DataTable for the grid. HasChanges and GetChangedConnections compare Connections with
 * OldConnections by pairing entries by name, so OldConnections must hold the baseline before
 * either is called.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels.Network;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.Administration.ManageEdgeViews;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using static Obdenix.Designer.Helpers.EdgeHelper;
using System;

namespace Obdenix.Designer.Views.ViewModels.ManageEdge
{
    internal class ConnectionsTabViewModel : ViewModelBase
    {
        private readonly ConnectionsTabView _view;
        private List<WlanNetworkResponse.WlanNetwork> _wifiNetworks;
        private WlanNetworkResponse.WlanNetwork _selectedWifiNetwork;
        private string _ssid;
        private DataTable _connectionsDataTable;
        private string _wifiConnectionStateText;

        #region public properties

        /// <summary>
        /// True only for a selected network whose Security equals "Rsna" in any letter case; with
        /// no selection it is false.
        /// </summary>
        public bool IsSelectedWifiNetworkEnterprise
        {
            get
            {
                if (this.SelectedWifiNetwork != null && this.SelectedWifiNetwork.Security.Equals("Rsna", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
                return false;
            }
        }

        public List<WlanNetworkResponse.WlanNetwork> WifiNetworks
        {
            get => _wifiNetworks;
            set
            {
                _wifiNetworks = value;
                RaisePropertyChanged(nameof(WifiNetworks));
            }
        }

        /// <summary>
        /// Also announces IsSelectedWifiNetworkEnterprise, which is computed from the selection,
        /// and rebuilds WifiConnectionStateText. A connected network with Ssid "Lab" gives
        /// "Connected to Lab"; a null selection gives plain "Not connected".
        /// </summary>
        public WlanNetworkResponse.WlanNetwork SelectedWifiNetwork
        {
            get => _selectedWifiNetwork;
            set
            {
                _selectedWifiNetwork = value;
                RaisePropertyChanged(nameof(SelectedWifiNetwork));
                RaisePropertyChanged(nameof(IsSelectedWifiNetworkEnterprise));

                if (_selectedWifiNetwork != null)
                {
                    var text = _selectedWifiNetwork.Connected ? "Connected" : "Not connected";
                    text += $" to {_selectedWifiNetwork.Ssid}";
                    this.WifiConnectionStateText = text;
                }
                else
                {
                    this.WifiConnectionStateText = "Not connected";
                }
            }
        }

        public string Ssid
        {
            get => _ssid;
            set
            {
                _ssid = value;
                RaisePropertyChanged(nameof(Ssid));
            }
        }

        public DataTable ConnectionsDataTable
        {
            get => _connectionsDataTable;
            set
            {
                _connectionsDataTable = value;
                RaisePropertyChanged(nameof(ConnectionsDataTable));
            }
        }

        public string WifiConnectionStateText
        {
            get => _wifiConnectionStateText;
            set
            {
                _wifiConnectionStateText = value;
                RaisePropertyChanged(nameof(WifiConnectionStateText));
            }
        }

        public List<InterfaceConfiguration> Connections { get; set; }

        /// <summary>
        /// Baseline that edits in Connections are measured against; only code in this assembly can
        /// replace it.
        /// </summary>
        public List<InterfaceConfiguration> OldConnections { get; internal set; }

        #endregion

        #region constructor

        public ConnectionsTabViewModel(ConnectionsTabView view)
        {
            _view = view;
        }

        #endregion

        #region internal and private methods

        /// <summary>
        /// Reports true at the first connection that differs from the old entry with the same name,
        /// matched ignoring case; a null Connections list counts as no changes.
        /// </summary>
        internal bool HasChanges()
        {
            if (this.Connections == null)
            {
                return false;
            }

            foreach (var connection in this.Connections)
            {
                var oldConnection = this.OldConnections.FirstOrDefault(c => c.Name.Equals(connection.Name, StringComparison.OrdinalIgnoreCase));
                if (!CheckConnectionsEquality(connection, oldConnection))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the five address fields are compared, each ordinally and ignoring case, so a
        /// difference in any other property does not count as a change.
        /// </summary>
        private bool CheckConnectionsEquality(InterfaceConfiguration con1, InterfaceConfiguration con2)
        {
            if (!string.Equals(con1.Ipv4, con2.Ipv4, StringComparison.OrdinalIgnoreCase)) return false;
            if (!string.Equals(con1.Netmask, con2.Netmask, StringComparison.OrdinalIgnoreCase)) return false;
            if (!string.Equals(con1.Gateway, con2.Gateway, StringComparison.OrdinalIgnoreCase)) return false;
            if (!string.Equals(con1.DnsServer, con2.DnsServer, StringComparison.OrdinalIgnoreCase)) return false;
            if (!string.Equals(con1.AlternateDnsServer, con2.AlternateDnsServer, StringComparison.OrdinalIgnoreCase)) return false;
            return true;
        }

        /// <summary>
        /// Pairs and compares entries as HasChanges does but walks the whole list, returning every
        /// differing connection in Connections order; an empty list means nothing changed.
        /// </summary>
        public List<InterfaceConfiguration> GetChangedConnections()
        {
            var changedConnections = new List<InterfaceConfiguration>();

            foreach (var connection in this.Connections)
            {
                var oldConnection = this.OldConnections.FirstOrDefault(c => c.Name.Equals(connection.Name, StringComparison.OrdinalIgnoreCase));
                if (!CheckConnectionsEquality(connection, oldConnection))
                {
                    changedConnections.Add(connection);
                }
            }
            return changedConnections;
        }

        /// <summary>
        /// Builds the grid transposed. For connections "eth0" and "wlan0" the columns are Name,
        /// eth0 and wlan0, and the Ipv4 row reads "Ipv4" followed by each connection's Ipv4.
        /// </summary>
        public void RefreshConnectionsDataTable(List<InterfaceConfiguration> connections)
        {
            var data = new DataTable();

            var dataColumn = new DataColumn("Name", typeof(string));
            data.Columns.Add(dataColumn);

            foreach (var c in connections)
            {
                // Connection names become column names, so they must differ from each other and
                // from "Name", because a DataTable rejects duplicate column names.
                var dataColumnConnection = new DataColumn(c.Name, typeof(string));
                data.Columns.Add(dataColumnConnection);
            }

            // Rows come from the public properties of the first element's runtime type, so the
            // list must hold at least one connection.
            var properties = connections[0].GetType().GetProperties();

            foreach (var property in properties)
            {
                var row = data.NewRow();

                row[0] = property.Name;

                for (int i = 0; i < connections.Count; i++)
                {
                    var propertyValue = property.GetValue(connections[i]);
                    row[i + 1] = propertyValue;
                }
                data.Rows.Add(row);
            }

            // Swapping in a whole new table raises one change notification for the bound grid.
            this.ConnectionsDataTable = data;
        }
        #endregion
    }
}
