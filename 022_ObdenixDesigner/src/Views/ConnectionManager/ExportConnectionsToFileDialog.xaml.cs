/*
 * Lets the user pick stored connections in a grid, choose a target file and a password, and write
 * the chosen connections as JSON through CryptoHelper.EncryptAndSignTextToFile. On load, Refresh
 * fills a three-column DataTable (name, display type, ID), binds the grid to it and preselects the
 * given connection's row. The ID column later maps the selected rows back to connections. The
 * table is disposed when the window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Syncfusion.Windows.Tools.Controls;

namespace Obdenix.Designer.Views.ConnectionManager;

/// <summary>
///     Interaction logic for ExportConnectionsToFileDialog.xaml
/// </summary>
public partial class ExportConnectionsToFileDialog
{
    private readonly ConnectionInfo _preselectedCon;
    private string _filePath;
    private readonly List<ComboBoxAdv> _comboBoxes;
    private readonly DataTable _connectionsTable;
    private readonly ConnectionInfoCollection _connections;

    public ExportConnectionsToFileDialog(ConnectionInfoCollection connections, ConnectionInfo preSelected)
    {
        InitializeComponent();
        _preselectedCon = preSelected;
        _connections = connections;
        _filePath = string.Empty;

        _comboBoxes = new List<ComboBoxAdv>();
        _connectionsTable = new DataTable();
    }

    private void OnLoaded(object sender, RoutedEventArgs args)
    {
        try
        {
            // Without a collection, Refresh would fail in its loop, so an error is shown and the
            // grid stays empty.
            if (_connections is null)
            {
                MessageBoxHelper.ShowError(this,
                    ResourcesHelper.GetValue("ExportConnectionsToFileDialog_NoConnectionsAvailable_"));
                return;
            }

            Refresh();
        }
        catch (Exception e)
        {
            MessageBoxHelper.ShowError(this, e);
        }
    }

    private void OnClosed(object sender, EventArgs args)
    {
        _connectionsTable.Dispose();
    }

    private void OnExportButtonClick(object sender, RoutedEventArgs args)
    {
        try
        {
            if (!string.IsNullOrEmpty(_filePath))
            {
                var selectedConnections = GetSelectedConnections();
                // An empty selection is still exported, as an empty collection, if the user
                // confirms.
                if ((selectedConnections.Count <= 0) && !MessageBoxHelper.Confirm(this,
                        ResourcesHelper.GetValue(
                            "ExportConnectionsToFileDialog_YouDoNotHaveSelectedAnyConnections_AreYouSureYouWantToExport")))
                    return;
                // A false result keeps the dialog open so the user can fix or confirm the
                // password.
                if (!ValidateAndCleanPassword(out var password)) return;
                CryptoHelper.EncryptAndSignTextToFile(JsonConvert.SerializeObject(selectedConnections), _filePath,
                    password);
            }

            DialogResult = true;
        }
        catch (Exception e)
        {
            // Any failure from selection, serialization or encryption is reported, and the dialog
            // result is set to false.
            MessageBoxHelper.ShowError(this,
                ResourcesHelper.GetValue("ExportConnectionsToFileDialog_CouldNotExportConnectionsToFile_"), e, false);
            DialogResult = false;
        }
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs args)
    {
        DialogResult = false;
    }

    private void OnGetFileButtonClick(object sender, RoutedEventArgs args)
    {
        try
        {
            var sfd = new SaveFileDialog
            {
                Title = ResourcesHelper.GetValue("ExportConnectionsToFileDialog_ExportConnections"),
                AddExtension = true,
                DefaultExt = "pbcx",
                Filter = ResourcesHelper.GetValue("_General_ObdenixConnectionsFile") + " | *.pbcx"
            };

            if (sfd.ShowDialog(this).GetValueOrDefault())
                _filePath = sfd.FileName;

            FileTextBox.Text = _filePath;
            ExportButton.IsEnabled = true;
        }
        catch (Exception e)
        {
            MessageBoxHelper.ShowError(this, e);
        }
    }

    /// <summary>
    /// Maps each selected grid row back to its connection by the text of the ID column (index 2).
    /// An exception stops the loop and is logged, so the caller gets whatever connections were
    /// gathered before it.
    /// </summary>
    private ConnectionInfoCollection GetSelectedConnections()
    {
        var ret = new ConnectionInfoCollection();
        try
        {
            foreach (DataRowView connection in SelectionDataGrid.SelectedItems)
            {
                ret.Add(_connections[connection.Row[2].ToString()]);
            }
        }
        catch (Exception e)
        {
            LogHelper.Error(e);
        }

        return ret;
    }

    /// <summary>
    /// Both boxes are compared after trimming, so " abc " and "abc" match and "abc" becomes the
    /// password. A mismatch clears both boxes and returns false. An empty or whitespace-only
    /// password needs the user's confirmation, and the output is then an empty string.
    /// </summary>
    private bool ValidateAndCleanPassword(out string password)
    {
        password = string.Empty;
        if (!PasswordBox.Password.Trim()
                .Equals(ConfirmPasswordBox.Password.Trim(), StringComparison.InvariantCulture))
        {
            MessageBoxHelper.ShowWarning(this,
                ResourcesHelper.GetValue("_General_TheConfirmationPasswordMustMatchTheNewPassword_"));
            PasswordBox.Password = string.Empty;
            ConfirmPasswordBox.Password = string.Empty;
            return false;
        }

        if (string.IsNullOrWhiteSpace(PasswordBox.Password) && !MessageBoxHelper.Confirm(this,
                ResourcesHelper.GetValue(
                    "ExportConnectionsToFileDialog_AreYouSureToExportYourConnectionsUnencrypted_ThisPosesASecur")))
            return false;

        password = PasswordBox.Password.Trim();
        return true;
    }

    /// <summary>
    /// Columns are added only on the first call, so later calls just replace the rows.
    /// </summary>
    private void Refresh()
    {
        if (_connectionsTable.Columns.Count.Equals(0))
        {
            _connectionsTable.Columns.Add(new DataColumn { ColumnName = "Name", Caption = "Name" });
            _connectionsTable.Columns.Add(new DataColumn { ColumnName = "Type", Caption = "Type" });
            _connectionsTable.Columns.Add(new DataColumn { ColumnName = "ID", Caption = "ID" });
        }

        _connectionsTable.Rows.Clear();
        // A value of -1 means the preselected connection was not found, and the grid's selection
        // is then left alone.
        var index = -1;
        foreach (var connectionInfo in _connections)
        {
            var row = _connectionsTable.Rows.Add();
            row[0] = connectionInfo.Name;
            // The type column uses the DisplayName attribute of the connection's runtime class,
            // including inherited ones, or an empty string when it has none.
            row[1] = (connectionInfo?.GetType()
                .GetCustomAttributes(typeof(DisplayNameAttribute), true)
                ?.FirstOrDefault() as DisplayNameAttribute)?.DisplayName ?? string.Empty;
            row[2] = connectionInfo.Id;

            if (connectionInfo.Equals(_preselectedCon))
            {
                // This index is the position of the row just added: for the third connection Count
                // is 3, so the index is 2. If several rows equal the preselected connection, the
                // last one wins.
                index = _connectionsTable.Rows.Count - 1;
            }
        }

        SelectionDataGrid.ItemsSource = _connectionsTable;
        if (index is not -1)
        {
            SelectionDataGrid.SelectedIndex = index;
        }
    }
}
