/*
 * Holds the editable state of a connections tab: IPv4 settings per connection, a Wi-Fi network
 * choice, a proxy snapshot and certificate alternative names. HasChanges and GetChangedConnections
 * pair each entry of Connections with the entry of OldConnections that has the same Id. HasChanges
 * also compares the proxy snapshot against controls on the held view, and the certificate values
 * against their Old counterparts. RefreshConnectionsDataTable turns a connection list into a
 * transposed table and publishes it through a notifying property. OldConnections must be assigned
 * whenever Connections is, because both comparison methods search it for every connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Controls.Primitives;
using Obdenix.Common.Types;
using Obdenix.Designer.Core;
using static Obdenix.Designer.DataModels.Network.WlanNetworkResponse;
using Obdenix.Designer.Views.Administration.ManageBoxViews;

namespace Obdenix.Designer.Views.ViewModels.ManageBox;

internal class ConnectionsTabViewModel : ViewModelBase
{
    /// <summary>
    /// HasChanges reads the proxy controls straight from this view instead of from bound
    /// properties.
    /// </summary>
    readonly ConnectionsTabView _view;

    private List<WlanNetwork> _wifiNetworks;
    private WlanNetwork _selectedWifiNetwork;
    private string _ssid;
    private DataTable _connectionsDataTable;
    private string _certificateAlternativeType;
    private string _certificateAlternativeNames;
    /// <summary>
    /// This is the proxy baseline that HasChanges compares against the view's controls. When it is
    /// null, the proxy comparison is skipped.
    /// </summary>
    public ProxyChangesState ProxyChangesState { get; set; }

    /// <summary>
    /// HasChanges sets this flag and CertificateHasChanges to show which stage found the
    /// difference.
    /// </summary>
    public bool ProxyHasChanges { get; set; }

    public bool CertificateHasChanges { get; set; }

    public bool IsSelectedWifiNetworkEnterprise
    {
        get
        {
            // This is true only when a network is selected and its Security is "Rsna" in any
            // letter case. A null selection gives false.
            if (SelectedWifiNetwork != null && SelectedWifiNetwork.Security.Equals("Rsna", StringComparison.InvariantCultureIgnoreCase))
                return true;
            else
                return false;
        }
    }

    public List<WlanNetwork> WifiNetworks
    {
        get { return _wifiNetworks; }
        set
        {
            _wifiNetworks = value;
            RaisePropertyChanged("WifiNetworks");
        }
    }

    public WlanNetwork SelectedWifiNetwork
    {
        get { return _selectedWifiNetwork; }
        set
        {
            _selectedWifiNetwork = value;
            RaisePropertyChanged("SelectedWifiNetwork");
        }
    }

    public string Ssid
    {
        get { return _ssid; }
        set
        {
            _ssid = value;
            RaisePropertyChanged("Ssid");
        }
    }

    public DataTable ConnectionsDataTable
    {
        get { return _connectionsDataTable; }
        set
        {
            _connectionsDataTable = value;
            RaisePropertyChanged("ConnectionsDataTable");
        }
    }

    public List<IPv4Connection> Connections { get; set; }

    /// <summary>
    /// This is the baseline list that Connections is compared against, matched by Id.
    /// </summary>
    public List<IPv4Connection> OldConnections { get; internal set; }

    public IList<string> CertificateAlternativeTypes
    {
        // Each read builds a new two-entry array, which holds the choices offered for
        // CertificateAlternativeType.
        get { return new string[] { "IpAddress", "DnsName" }; }
    }

    /// <summary>
    /// This value and CertificateAlternativeNamesOld are the certificate baseline for HasChanges.
    /// </summary>
    public string CertificateAlternativeTypeOld { get; set; }

    public string CertificateAlternativeNamesOld { get; set; }

    public string CertificateAlternativeType
    {
        get { return this._certificateAlternativeType; }
        set
        {
            this._certificateAlternativeType = value;
            RaisePropertyChanged("CertificateAlternativeType");
        }
    }

    public string CertificateAlternativeNames
    {
        get { return this._certificateAlternativeNames; }
        set
        {
            this._certificateAlternativeNames = value;
            RaisePropertyChanged("CertificateAlternativeNames");
        }
    }

    public ConnectionsTabViewModel(ConnectionsTabView view)
    {
        _view = view;
    }

    /// <summary>
    /// Returns true at the first difference, checking connections first, then the proxy, then the
    /// certificate. It returns false at once when Connections is null, and in that case neither
    /// flag is touched.
    /// </summary>
    internal bool HasChanges()
    {
        if (Connections == null)
            return false;

        // A differing connection returns before the two flags are reset, so the flags keep the
        // values from an earlier call.
        foreach (var connection in Connections)
        {
            // Ids are matched ignoring case, so "ETH0" pairs with "eth0".
            var connection1 = OldConnections.FirstOrDefault(c => c.Id.Equals(connection.Id, StringComparison.OrdinalIgnoreCase));
            // The variable is true when the pair is equal, so a false value means this connection
            // changed.
            var changes = CheckConnectionsEquality(connection, connection1);

            if (!changes)
                return true;
        }

        ProxyHasChanges = false;
        if (ProxyChangesState != null && _view.AddressTextBox != null)
        {
            // IsChecked is a bool?, so a null check state never equals the stored bool and counts
            // as a change.
            if (string.Equals(ProxyChangesState.Address, _view.AddressTextBox.Text, StringComparison.Ordinal)
                && string.Equals(ProxyChangesState.BypassList, _view.BypassListTextBox.Text, StringComparison.Ordinal)
                && ProxyChangesState.BypassProxyOnLocalCheckEnabled == _view.BypassProxyOnLocalCheckBox.IsEnabled
                && ProxyChangesState.ProxyChecked == _view.EnableCheckBox.IsChecked)
            {
                // there are no changes
            }
            else
            {
                ProxyHasChanges = true;
                return ProxyHasChanges;
            }
        }

        CertificateHasChanges = false;
        // The comparison is ordinal and case-sensitive. Two nulls are equal, but null and ""
        // differ, and so do "IpAddress" and "ipaddress".
        if (!string.Equals(CertificateAlternativeTypeOld, CertificateAlternativeType, StringComparison.Ordinal)
            || !string.Equals(CertificateAlternativeNamesOld, CertificateAlternativeNames, StringComparison.Ordinal))
        {
            CertificateHasChanges = true;
            return CertificateHasChanges;
        }

        return false;
    }


    private bool CheckConnectionsEquality(IPv4Connection con1, IPv4Connection con2)
    {
        if (!string.Equals(con1.IpAddress, con2.IpAddress, StringComparison.OrdinalIgnoreCase))
            return false;

        if (!string.Equals(con1.SubnetMask, con2.SubnetMask, StringComparison.OrdinalIgnoreCase))
            return false;

        if (!string.Equals(con1.GatewayAddress, con2.GatewayAddress, StringComparison.OrdinalIgnoreCase))
            return false;

        if (!string.Equals(con1.PreferredDnsAddress, con2.PreferredDnsAddress, StringComparison.OrdinalIgnoreCase))
            return false;

        if (!string.Equals(con1.AlternateDnsAddress, con2.AlternateDnsAddress, StringComparison.OrdinalIgnoreCase))
            return false;

        if (con1.IsDnsStatic != con2.IsDnsStatic || con1.IsDhcpEnabled != con2.IsDhcpEnabled)
            return false;

        return true;
    }



    /// <summary>
    /// Uses the same pairing as HasChanges but collects every connection that differs, ignoring the
    /// proxy and certificate. The list is empty when nothing differs.
    /// </summary>
    public List<IPv4Connection> GetChangedConnections()
    {
        var list = new List<IPv4Connection>();
        foreach (var connection in Connections)
        {
            var connection1 = OldConnections.FirstOrDefault(c => c.Id.Equals(connection.Id, StringComparison.OrdinalIgnoreCase));
            var changes = CheckConnectionsEquality(connection, connection1);

            if (!changes)
                list.Add(connection);
        }
        return list;
    }

    public void RefreshConnectionsDataTable(List<IPv4Connection> connections)
    {
        var dt = new DataTable();
        var lblCol = new DataColumn("Name", typeof(string));
        dt.Columns.Add(lblCol);
        foreach (var c in connections)
        {
            // Each connection's Name becomes a column. Two connections with the same Name, or one
            // named "Name", clash with an existing column and make Add throw.
            var col = new DataColumn(c.Name, typeof(string));
            dt.Columns.Add(col);
        }

        //Get all properties from connections
        var properties = connections[0].GetType().GetProperties();
        foreach (PropertyInfo prop in properties)
        {
            // These three properties get no row.
            if (prop.Name.Equals("IsDhcpEnabled") || prop.Name.Equals("IsDnsStatic") || prop.Name.Equals("UpdateStatus"))
                continue;

            var row = dt.NewRow();
            row[0] = prop.Name;
            for (int i = 0; i < connections.Count; i++)
            {
                var value = prop.GetValue(connections[i]);
                row[i + 1] = value;
            }
            dt.Rows.Add(row);
        }

        // Assigning through the property raises the change notification, so a bound grid picks up
        // the new table.
        ConnectionsDataTable = dt;
    }
}

/// <summary>
/// Stores the proxy values that HasChanges compares field by field against the view's address box,
/// bypass box and two check boxes.
/// </summary>
public class ProxyChangesState
{
    public bool ProxyChecked { get; set; }

    public string Address { get; set; }

    public bool BypassProxyOnLocalCheckEnabled { get; set; }

    public string BypassList { get; set; }
}
