/*
 * Lists IPv4 connections for a device and lets the user open SetIPv4AddressDialog for the selected
 * one. When that dialog is accepted, the list is rebuilt from what the list box currently shows:
 * the updated connection goes first, then the other entries in their existing order. The updated
 * entry takes the display fields of the entry it replaces. The OK button closes the dialog with a
 * true result, and each handler runs its work through TryRun.
 */
namespace Obdenix.Designer
{
  using Obdenix.Common.Types;
  using Obdenix.Designer.Core;
  using System;
  using System.Collections.Generic;
  using System.Windows;
  using System.Windows.Controls;

  public partial class SelectIPv4ConnectionDialog
  {
    /// <summary>
    /// Passed on to SetIPv4AddressDialog. GetOrThrowIfNull in the constructor keeps it from being
    /// null.
    /// </summary>
    private readonly ObdenixDevice _device;

    internal SelectIPv4ConnectionDialog(ObdenixDevice device, List<IPv4Connection> ipv4Connections)
    {
      this.InitializeComponent();

      _device = device.GetOrThrowIfNull(nameof(device));
      // After an edit, ItemsSource is replaced with a new list, so the caller's list is never
      // added to or removed from here.
      this.IPv4ConnectionsListBox.ItemsSource = ipv4Connections;
    }

    private async void OnOKButtonClick(object sender, RoutedEventArgs e)
    {
      this.TryRun(delegate { DialogResult = true; });
    }

    private void OnConnectionsListBoxIPConfigurationButtonClick(object sender, RoutedEventArgs e)
    {
      this.TryRun(delegate
      {
        // SelectedIndex is -1 when nothing is selected, so no dialog opens.
        if (IPv4ConnectionsListBox.SelectedIndex < 0)
        {
          return;
        }

        IPv4Connection selectedConnection = IPv4ConnectionsListBox.SelectedItem as IPv4Connection;
        SetIPv4AddressDialog dialog = new SetIPv4AddressDialog(_device, selectedConnection) { Owner = this };

        if (dialog.ShowDialog() != true)
        {
          return;
        }

        IPv4Connection updatedConnection = dialog.UpdatedConfiguration;
        // Example: shown [A, B, C] with B edited gives [B', A, C].
        List<IPv4Connection> filteredConnections = new List<IPv4Connection>() { updatedConnection };

        foreach (object item in this.IPv4ConnectionsListBox.ItemsSource)
        {
          if (item is IPv4Connection connection)
          {
            // Ids are compared case-sensitively. On a match, the old entry's Description, Name,
            // Type and PhysicalAddress are copied onto the updated object and the old entry is
            // dropped.
            if (connection.Id.Equals(updatedConnection.Id, StringComparison.InvariantCulture))
            {
              updatedConnection.Description = connection.Description;
              updatedConnection.Name = connection.Name;
              updatedConnection.Type = connection.Type;
              updatedConnection.PhysicalAddress = connection.PhysicalAddress;
            }
            else
            {
              filteredConnections.Add(connection);
            }
          }
        }

        // Assigning a new list makes the list box show the rebuilt order.
        this.IPv4ConnectionsListBox.ItemsSource = filteredConnections;
      });
    }
  }
}
