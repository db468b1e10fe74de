/*
 * Creates or edits a Microsoft Graph resource entry in a WPF dialog. The first constructor builds
 * a new resource from an identifier, display name, connection and datasource type. The second
 * works on a clone of an existing resource, so changes reach the original only when OK succeeds.
 * OnLoaded fills the name and identifier boxes and the authorization label from that working copy,
 * and the authorize and browse buttons open connection and selection dialogs that replace the
 * working connection and identifier. OK validates the name and rejects duplicates in the project
 * package, then either adopts the working copy as Resource or copies its fields onto the original.
 */
using System;
using System.Linq;
using System.Windows;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer;

public partial class EditMicrosoftGraphResourceDialog
{
    #region Localization

    private readonly string _authorizedText = ResourcesHelper.GetValue("_General_EditAuthorization");
    private readonly string _notAuthorizedText = ResourcesHelper.GetValue("_General_NotAuthorized");

    #endregion

    /// <summary>
    /// Set only by the constructor that receives an existing resource; OnLoaded uses it to decide
    /// whether the reload indicator also gets the original Resource.
    /// </summary>
    private bool _editing;

    internal MicrosoftGraphConnectionInfo InnerConnection;
    internal MicrosoftGraphResourceInfo InnerResource;
    /// <summary>
    /// Null for a new resource until OK succeeds, at which point it holds the working copy.
    /// </summary>
    internal MicrosoftGraphResourceInfo? Resource;

    internal EditMicrosoftGraphResourceDialog(string cloudResourceIdentifier, string displayName,
        MicrosoftGraphConnectionInfo connection, MicrosoftGraphDatasourceType datasourceType)
    {
        InitializeComponent();

        _editing = false;

        InnerConnection = connection;

        InnerResource = new MicrosoftGraphResourceInfo();
        InnerResource.DatasourceType = datasourceType;
        InnerResource.CloudResourceIndentifier = cloudResourceIdentifier;
        InnerResource.Name = displayName;

        InnerResource.Connection = InnerConnection;
    }

    internal EditMicrosoftGraphResourceDialog(MicrosoftGraphResourceInfo resource)
    {
        InitializeComponent();

        _editing = true;

        Resource = resource;

        // Edits go to this clone, so cancelling leaves the original resource unchanged.
        InnerResource = Resource.Clone() as MicrosoftGraphResourceInfo;
        InnerConnection = Resource.Connection;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            ReloadIndicator.InnerResource = InnerResource;

            if (_editing)
                ReloadIndicator.Resource = Resource;

            var validName = ConvertHelper.ConvertToValidName(InnerResource.Name);
            NameTextBox.Text = validName;
            FileIdentifierTextBox.Text = InnerResource.CloudResourceIndentifier;

            NameTextBox.Focus();

            // Run last so the label reflects the connection given to the constructor.
            UpdateOfficeAuthorizationText();
        });
    }

    private async void OnOkButtonClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Counts as changed when there is no original name (a new resource) or the text
            // differs ignoring case, e.g. original "Sales" and text "SALES" give false, so
            // validation is skipped and the name stays "Sales".
            var nameChanged = Resource?.Name == null ||
                              !NameTextBox.Text.Equals(Resource.Name, StringComparison.InvariantCultureIgnoreCase);

            // Default used when the name is unchanged; when it changed, the out parameter below
            // replaces it with the cleaned name.
            var name = Resource?.Name ?? string.Empty;
            if (NameTextBox.Text.Length == 0 ||
                (nameChanged && !ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out name)))
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_InvalidName_"));
            else if (nameChanged && ObdenixProject.Package.Resources.Any(r =>
                         r.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)))
            {
                // Reached when the cleaned name matches, ignoring case, a resource already in the
                // package; unchanged names skip this check, so an edited resource never matches
                // itself.
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("General_TheResourceNameIsAlreadyUsed"));
            }
            else
            {
                InnerResource.Name = name;
                InnerResource.Connection = InnerConnection;

                if (Resource == null)
                {
                    Resource = InnerResource;
                }
                else
                {
                    // Fields are copied onto the existing object instead of replacing it, so other
                    // references to it see the edits; DatasourceType is not copied.
                    Resource.Name = InnerResource.Name;
                    Resource.CloudResourceIndentifier = InnerResource.CloudResourceIndentifier;
                    Resource.Connection = InnerConnection;
                    Resource.ReloadInterval = InnerResource.ReloadInterval;
                    Resource.ReloadState = InnerResource.ReloadState;
                }

                // Closes the modal dialog with a true result; every failed check above leaves the
                // dialog open for correction.
                DialogResult = true;
            }
        }
        catch (Exception ex)
        {
            // Errors are reported and the dialog stays open.
            MessageBoxHelper.ShowError(this, ex);
        }
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private void UpdateOfficeAuthorizationText()
    {
        // With no connection, the label keeps whatever content it already has.
        if (InnerConnection is { } connectioninfo)
        {
            if (!connectioninfo.AuthToken.IsNullOrEmpty())
            {
                OfficeAuthorize.Content = _authorizedText;
            }
            else
            {
                OfficeAuthorize.Content = _notAuthorizedText;
            }
        }
    }

    private void OnOfficeAuthorizeButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            // Edits the current connection if there is one, otherwise starts a new one for the
            // resource's datasource type.
            MicrosoftGraphResourceConnectionDialog? connectionDlg = InnerConnection is { } connection
                ? new MicrosoftGraphResourceConnectionDialog(connection) { Owner = GetWindow(this) }
                : new MicrosoftGraphResourceConnectionDialog(InnerResource.DatasourceType) { Owner = GetWindow(this) };

            if (connectionDlg.ShowDialog() == true)
            {
                // The working connection is replaced only when the connection dialog is confirmed.
                InnerConnection = connectionDlg.InnerConnection as MicrosoftGraphConnectionInfo;

                UpdateOfficeAuthorizationText();
            }
        });
    }

    private void OnOfficeButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            if (InnerConnection is { } connection && !string.IsNullOrEmpty(connection.AuthToken))
            {
                // SharePoint library and OneDrive go straight to picking a resource; other types
                // reopen the connection dialog first and pick only if it returns a Graph
                // connection.
                if (connection.DatasourceType == MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary ||
                    connection.DatasourceType == MicrosoftGraphDatasourceType.MicrosoftOneDrive)
                {
                    OpenSelectMicrosoftGraphResourceDialog(connection);
                }
                else
                {
                    var dlg = new MicrosoftGraphResourceConnectionDialog(connection) { Owner = GetWindow(this) };

                    if (dlg.ShowDialog() == true)
                    {
                        if (dlg.InnerConnection as MicrosoftGraphConnectionInfo is { } conninfo)
                        {
                            OpenSelectMicrosoftGraphResourceDialog(conninfo);
                        }
                    }
                }
            }
            else
            {
                // Without a token, a new connection must be made before any resource can be
                // picked.
                var dlg = new MicrosoftGraphResourceConnectionDialog(InnerResource.DatasourceType)
                    { Owner = GetWindow(this) };

                if (dlg.ShowDialog() == true)
                {
                    if (dlg.InnerConnection as MicrosoftGraphConnectionInfo is { } conninfo)
                    {
                        OpenSelectMicrosoftGraphResourceDialog(conninfo);
                    }
                }
            }
        });
    }

    private void OpenSelectMicrosoftGraphResourceDialog(MicrosoftGraphConnectionInfo connectionInfo)
    {
        var dlg = new SelectMicrosoftGraphResourceDialog(connectionInfo, connectionInfo.DatasourceType,
            false, InnerResource.CloudResourceIndentifier)
            { Owner = GetWindow(this) };

        if (dlg.ShowDialog() == true)
        {
            // Picking overwrites the name box with the chosen item's display name, discarding any
            // typed name.
            FileIdentifierTextBox.Text = dlg.FileIdentifier;
            NameTextBox.Text = ConvertHelper.ConvertToValidName(dlg.DisplayName);

            InnerResource.CloudResourceIndentifier = dlg.FileIdentifier;

            // The working connection and identifier change only when a selection is confirmed.
            InnerConnection = connectionInfo;
            UpdateOfficeAuthorizationText();
        }
    }
}
