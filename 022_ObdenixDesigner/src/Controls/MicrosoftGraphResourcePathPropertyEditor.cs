/*
 * Edits a string holding a Microsoft Graph file identifier. The office button resolves
 * ConnectionId and opens SelectMicrosoftGraphPathDialog for DataSourceType, but only when the
 * result is a MicrosoftGraphConnectionInfo with a non-empty AuthToken. A confirmed dialog stores
 * its FileIdentifier in Value. The delete button sets Value to an empty string, and the update
 * button assigns the same value again.
 */
using Obdenix;
using Obdenix.BuildingBlocks;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

public partial class MicrosoftGraphResourcePathPropertyEditor : StringPropertyEditor
{
    public MicrosoftGraphResourcePathPropertyEditor() => InitializeComponent();

    public string ConnectionId { get => (string)GetValue(ConnectionIdProperty); set => SetValue(ConnectionIdProperty, value); }
    /// <summary>
    /// Defaults to an empty string, which passes the null check below and is left for the
    /// connection lookup to reject or accept.
    /// </summary>
    public static readonly DependencyProperty ConnectionIdProperty = DependencyProperty.Register("ConnectionId", typeof(string), typeof(MicrosoftGraphResourcePathPropertyEditor), new PropertyMetadata(string.Empty));

    public MicrosoftGraphDatasourceType DataSourceType { get => (MicrosoftGraphDatasourceType)GetValue(DataSourceTypeProperty); set => SetValue(DataSourceTypeProperty, value); }
    /// <summary>
    /// The default source type is a SharePoint library and is passed to the dialog unchanged.
    /// </summary>
    public static readonly DependencyProperty DataSourceTypeProperty = DependencyProperty.Register("DataSourceType", typeof(MicrosoftGraphDatasourceType), typeof(MicrosoftGraphResourcePathPropertyEditor), new PropertyMetadata(MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary));



    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Bind value changes
        this.ValueChanged += OnValueChanged;
    }

    private void OnDeleteButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this).TryRunWithDispatcher(() =>
        {
            Value = string.Empty;
        });
    }

    private void OnOfficeButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            // If there is a valid connection ID and the connection actually exists, we are able to open the document selector.
            MicrosoftGraphConnectionInfo officeConnectionInfo = null;

            // A null id, an unknown id, a connection of another type or an empty AuthToken all end
            // silently with no dialog.
            if (ConnectionId != null)
            {
                if (ConnectionHelper.GetConnectionById(ConnectionId) is MicrosoftGraphConnectionInfo connection)
                {
                    if (!string.IsNullOrEmpty(connection.AuthToken))
                    {
                        officeConnectionInfo = connection;
                    }
                }

            }
            if (officeConnectionInfo != null)
            {
                // Start the office selection dialog
                OpenSelectMicrosoftGraphResourceDialog(officeConnectionInfo);
            }
        });
    }






    private void OnUpdateValueButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this).TryRunWithDispatcher(() =>
        {
            // Reset the value and then set the value again.
            var tmp = Value;
            Value = string.Empty;
            Value = tmp;
        });
    }

    private void OnValueChanged(object sender, EventArgs args)
    {
    }

    private void OpenSelectMicrosoftGraphResourceDialog(MicrosoftGraphConnectionInfo connectionInfo)
    {
        // The dialog is owned by this editor's window rather than MainWindow.Current.
        var dlg = new SelectMicrosoftGraphPathDialog(connectionInfo, this.DataSourceType, true)
        {
            Owner = Window.GetWindow(this)
        };

        // Cancelling the dialog leaves Value unchanged.
        if (dlg.ShowDialog().GetValueOrDefault())
        {
            Value = dlg.FileIdentifier;
        }
    }
}
