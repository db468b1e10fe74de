/*
 * A WPF dialog that creates or edits an SAP list data source together with its direct RFC
 * connection. It works on copies: the editing constructor clones the given element into
 * _innerElement, and OnLoaded clones that element's connection into _innerConnection, so the
 * caller's objects are only changed when OK succeeds. FormToElement is where form values move into
 * the copies, and the OK and preview buttons both call it before using them; LoadConnection does
 * the reverse when editing. OK runs validation, name, credential and uniqueness checks, may ask
 * whether a changed shared connection should update its other data sources or become a new one,
 * and then either hands over the copy as Element or writes its values onto the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Core;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Obdenix.Localization;
using Microsoft.Win32;

namespace Obdenix.Designer;

/// <summary>
///     Interaktionslogik für EditSapDataDialog.xaml
/// </summary>
public partial class EditSapDataDialog : ObdenixWindow, ISharedConnectionDialog
{
    /// <summary>
    /// Working connection copy: a clone of the element's connection when editing, a new direct RFC
    /// connection otherwise, and replaced by FormToElement once its checks pass.
    /// </summary>
    private SapConnectionInfo? _innerConnection;
    /// <summary>
    /// Working element copy; the caller's Element keeps its old values until OK copies them across,
    /// so Cancel discards every edit.
    /// </summary>
    private SapListElementInfo? _innerElement;
    /// <summary>
    /// Created once in OnLoaded around _innerElement and shared with the columns grid; it also
    /// builds the preview table and fetches preview data.
    /// </summary>
    private SapListElementInfoHelper? _elementInfoHelper;

    internal EditSapDataDialog()
    {
        InitializeComponent();

        // Data packages get no reload indicator, so both the indicator and its separator are
        // hidden.
        if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
        {
            ReloadIndicator.Visibility = Visibility.Collapsed;
            ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
        }
    }

    #region ISharedConnectionDialog Members

    /// <summary>
    /// The setter casts to SapConnectionInfo, so assigning any other ConnectionInfo type throws
    /// InvalidCastException, while null passes through.
    /// </summary>
    public ConnectionInfo? InnerConnection
    {
        get => _innerConnection;
        set => _innerConnection = (SapConnectionInfo?)value;
    }

    #endregion

    /// <summary>
    /// Set only by the editing constructor with a non-null element; it decides whether OnLoaded
    /// fills and locks the form and whether OK copies values onto the original or checks the name
    /// for uniqueness.
    /// </summary>
    internal bool Editing { get; }
    /// <summary>
    /// The original passed in when editing; for a new data source it stays null until OK assigns
    /// the working copy.
    /// </summary>
    internal SapListElementInfo? Element { get; private set; }

    /// <summary>
    /// A null element behaves like the parameterless constructor: Editing stays false and the title
    /// is not switched to the edit text.
    /// </summary>
    internal EditSapDataDialog(SapListElementInfo element) : this()
    {
        if (element != null)
        {
            LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "EditSapDataDialog_EditSAPData");
            Editing = true;
            Element = element;
            // The clone is what the form edits, which keeps the original untouched if the dialog
            // is cancelled.
            _innerElement = (SapListElementInfo)Element.Clone();
        }
    }

    private void OnLoaded(object? sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
            {
                // The ??= assignments create a blank element for a new data source and keep the
                // helper from being rebuilt if Loaded runs again.
                _innerElement ??= new SapListElementInfo();
                _elementInfoHelper ??= new SapListElementInfoHelper(_innerElement);
                ListColumnsGrid.InfoHelper = _elementInfoHelper;
                ReloadIndicator.SetElement(_innerElement);
                if (Editing)
                {
                    try
                    {
                        // A failure to build the preview table is only reported; loading of the
                        // rest of the form continues.
                        _elementInfoHelper.InitDataTable();
                    }
                    catch (ArgumentException ex)
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_CouldNotLoadPreviewData_PleaseReloadYourDatasource_"), ex, false, false);
                    }

                    NameTextBox.Text = _innerElement.Name;
                    // The name cannot be changed while editing, which is why the duplicate-name
                    // check on OK only runs for new data sources.
                    NameTextBox.IsEnabled = false;
                    XqlStatementRfcTextBox.SetText(_innerElement.XqlStatement);

                    // Throwing here ends loading early, so LoadConnection never runs for an
                    // element without a connection.
                    if (_innerElement.Connection == null)
                    {
                        throw new MessageException(ResourcesHelper.GetValue("EditSapDataDialog_TheConnectionInformationForThisDataSourceCouldNotBeLoaded_"));
                    }

                    try
                    {
                        _innerConnection = _innerElement.Connection.CloneFromAccessType();
                    }
                    catch (InvalidOperationException)
                    {
                        // The InvalidOperationException from the clone is turned into a message
                        // that names the unsupported access type.
                        throw new MessageException(ResourcesHelper.GetValue("EditSapDataDialog_UnknownAccessType_0_", _innerElement.Connection.AccessType));
                    }

                    LoadConnection();
                }
                else
                {
                    NameTextBox.Focus();
                    // New data sources always start with a direct RFC connection, the only type
                    // FormToElement fills.
                    _innerConnection = SapConnectionInfo.CreateFromAccessType(SapAccessType.DirectRfc);
                }
            }
        );
    }

    private void OnOKButtonClick(object? sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
            {
                var results = new ValidationResultCollection();
                // The form is copied into the element first, so the values shown are the ones
                // validated.
                if (!FormToElement())
                {
                    return;
                }

                // Validation runs on the element after FormToElement, so it judges the values
                // currently in the form.
                _innerElement!.Validate(results);

                // Only entries in Errors block saving; they are listed one per line below a
                // heading in a single message.
                if (results.Errors.Count > 0)
                {
                    var sb = new StringBuilder();
                    sb.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                    sb.AppendLine();
                    foreach (var result in results.Errors)
                    {
                        sb.AppendLine(result.Message);
                    }

                    MessageBoxHelper.ShowError(this, sb.ToString());
                }
                else
                {
                    // The cleaned name is written back into the text box so that the second
                    // FormToElement call stores it in the element.
                    if (ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out var newName))
                    {
                        NameTextBox.Text = newName;
                    }
                    else
                    {
                        // Names shorter than two characters after trimming get their own message;
                        // any other rejection gets the invalid-characters message.
                        MessageBoxHelper.Show(this, NameTextBox.Text.Trim().Length < 2 ? ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas") : ResourcesHelper.GetValue("General_YouAreUsingAnInvalidDataSourceName_PleaseUseOnlyLettersAndNu"));
                        return;
                    }

                    // Check the values
                    if (UserNameTextBox.Text.IsNullOrEmpty())
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_EnterUsername_"));
                        return;
                    }

                    if (PasswordTextBox.Password.IsNullOrEmpty())
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_EnterPassword_"));
                        return;
                    }

                    if (LanguageTextBox.Text.IsNullOrEmpty())
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditSapDataDialog_EnterLanguage"));
                        return;
                    }

                    if (ClientTextBox.Text.IsNullOrEmpty())
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditSapDataDialog_EnterClient"));
                        return;
                    }

                    var project = ObdenixProject.Package.Data;
                    // The lookup is by name in the project's elements; a non-null hit means the
                    // name is taken.
                    if (!Editing && project.Elements[NameTextBox.Text] != null)
                    {
                        MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheDefinedObjectNameIsAlreadyDefined_"));
                        return;
                    }

                    // Called again so the element receives the cleaned name and the connection is
                    // rebuilt from the final form values.
                    if (!FormToElement())
                    {
                        return;
                    }

                    // Names of the data sources that reference this connection's Id.
                    var datasources = ConnectionManagerHelper.GetDatasourceReferences(_innerConnection!.Id);

                    // The stored connection with the same Id, or null when there is no main
                    // window, view model, package or matching entry.
                    var currentConnection = MainWindow.Current?.ViewModel?.Package?.Connections?[_innerConnection.Id!];

                    // The prompt is only possible when a stored connection exists and differs from
                    // the edited one; otherwise the connection is just renamed after the data
                    // source.
                    if (currentConnection != null && !currentConnection.Equals(_innerConnection))
                    {
                        // Precedence makes this (not contained and count > 0) or count > 1.
                        // Editing "A" with references [A]: false or false, no prompt. With [B]:
                        // true, prompt. With [A, B]: count 2 > 1, prompt.
                        if (!datasources.Contains(Element!.Name) && datasources.Count > 0 || datasources.Count > 1)
                        {
                            var dsList = "";
                            foreach (var item in datasources)
                            {
                                dsList += "\r\n" + item;
                            }

                            var result = MessageBoxHelper.Select(this,
                                ResourcesHelper.GetValue("_General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_") + dsList,
                                new Dictionary<string, int>
                                {
                                    { ResourcesHelper.GetValue("_General_UpdateAll"), 1 },
                                    { ResourcesHelper.GetValue("_General_CreateNew"), 2 },
                                    { ResourcesHelper.GetValue("_General_Cancel"), 0 }
                                });
                            // Cancel maps to 0, and any result of zero or less leaves the dialog
                            // open without saving.
                            if (result <= 0)
                            {
                                return;
                            }

                            // "Create new" renames the connection and clears its Id so it no
                            // longer matches the shared connection; "Update all" keeps both Id and
                            // name.
                            if (result == 2)
                            {
                                _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement!.Name!);
                                _innerConnection.Id = null;
                            }
                        }
                        else
                        {
                            // Only this data source uses the changed connection, so it is simply
                            // renamed after the data source.
                            _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement!.Name!);
                        }
                    }
                    else
                    {
                        // Also reached when no stored connection exists or nothing changed; the
                        // name is derived from the data source name.
                        _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement!.Name!);
                    }

                    // For a new data source the working copy itself becomes Element, carrying the
                    // final connection.
                    if (!Editing)
                    {
                        _innerElement.Connection = _innerConnection;
                        Element = _innerElement;

                        DialogResult = true;
                        return;
                    }

                    // Editing copies values field by field onto the original, so the caller's
                    // reference stays the same object with updated contents.
                    Element!.Name = _innerElement.Name;
                    Element.ReloadInterval = _innerElement.ReloadInterval;
                    Element.ReloadState = _innerElement.ReloadState;
                    Element.IsEnabled = _innerElement.IsEnabled;
                    Element.MaxItems = _innerElement.MaxItems;
                    Element.Connection = _innerConnection;
                    Element.XqlStatement = _innerElement.XqlStatement;
                    // Columns and items are cleared and refilled from the copy rather than
                    // replacing the collection objects.
                    Element.Columns.Clear();
                    Element.Columns.AddRange(_innerElement.Columns);
                    Element.Items.Clear();
                    Element.Items.AddRange(_innerElement.Items);
                    Element.Value = _innerElement.Value;
                    DialogResult = true;
                }
            }
        );
    }

    private void OnCancelButtonClick(object? sender, RoutedEventArgs e)
    {
        // Cancelling leaves Element and its connection as they were, because all edits went to the
        // copies.
        DialogResult = false;
    }

    /// <summary>
    /// Returns false after showing a message when required server fields or the XQL statement are
    /// missing. The element's name and XQL are written before the checks, but _innerConnection is
    /// only replaced once all of them pass.
    /// </summary>
    private bool FormToElement()
    {
        _innerElement!.Name = NameTextBox.Text;

        // An existing direct RFC connection is reused so its other settings, such as its Id, are
        // kept; any other type is swapped for a fresh direct RFC object.
        var connection = _innerConnection as SapDirectRfcConnectionInfo ?? new SapDirectRfcConnectionInfo();

        connection.UserName = UserNameTextBox.Text;
        connection.Password = PasswordTextBox.Password;
        _innerElement.XqlStatement = XqlStatementRfcTextBox.GetText();

        // Message server mode: the single-server fields are blanked so only one mode is stored,
        // and LoadConnection picks the mode from whether MessageServer is empty.
        if (RadMessageServer.IsChecked == true)
        {
            connection.MessageServer = AppServerMessageServerTextBox.Text;
            connection.LogonGroup = SystemNumberLogonGroupTextBox.Text;
            connection.Sid = SidTextBox.Text;
            connection.AppServer = string.Empty;
            connection.SystemNumber = string.Empty;

            if (connection.MessageServer.IsNullOrEmpty() ||
                connection.LogonGroup.IsNullOrEmpty() ||
                connection.Sid.IsNullOrEmpty())
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditSapDataDialog_ProvideMessageServer_LogonGroupAndSID"));
                return false;
            }
        }
        else
        {
            // Single application server mode: the message-server fields are blanked for the same
            // reason.
            connection.AppServer = AppSingleServerMessageServerTextBox.Text;
            connection.SystemNumber = SingleSystemNumberLogonGroupTextBox.Text;
            connection.MessageServer = string.Empty;
            connection.LogonGroup = string.Empty;
            connection.Sid = string.Empty;

            if (connection.AppServer.IsNullOrEmpty() ||
                connection.SystemNumber.IsNullOrEmpty())
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditSapDataDialog_ProvideAppServerAndSystemNumber"));
                return false;
            }
        }

        // A statement made only of whitespace counts as missing.
        if (_innerElement.XqlStatement.IsNullOrWhiteSpace())
        {
            MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditSapDataDialog_ToUseTheDirectRFC_ProvideAnXQLStatement_"));
            return false;
        }

        // Client and language are set on the connection in both modes, after it becomes the
        // working connection.
        _innerConnection = connection;

        _innerConnection.Client = ClientTextBox.Text;
        _innerConnection.Language = LanguageTextBox.Text;

        return true;
    }

    /// <summary>
    /// Preview first copies the form into the copies so the query runs with what is on screen, then
    /// fetches data in TaskRunner with a loading text and a cancellation token.
    /// ConfigureAwait(true) brings the result back to the UI thread for Handle.
    /// </summary>
    private async void OnXqlLoadDataButtonClick(object sender, RoutedEventArgs e)
    {
        await this.TryRunAsync(async () =>
                {
                    if (!FormToElement())
                    {
                        return;
                    }

                    var loadDataResult = await TaskRunner.RunAsync(this,
                        ResourcesHelper.GetValue("EditSapDataDialog_LoadingSAPData"),
                        async cancellationToken => { await _elementInfoHelper!.GetPreviewDataAsync(_innerConnection!, cancellationToken).ConfigureAwait(false); }).ConfigureAwait(true);
                    loadDataResult.Handle(() =>
                        {
                            // A completed fetch that left LastPreviewData null is reported as an
                            // empty result set.
                            if (_elementInfoHelper!.LastPreviewData == null)
                            {
                                throw new MessageException(ResourcesHelper.GetValue("_General_UnknownError_ResultsetEmpty_"));
                            }
                        }
                    );
                }
            )
            .ConfigureAwait(true);
    }

    /// <summary>
    /// Offers a list of sample XQL statements and puts the chosen entry's payload into the
    /// statement editor, replacing its text.
    /// </summary>
    private void OnXqlTemplateButtonClick(object sender, RoutedEventArgs e)
    {
        var entries = new SelectElementFromListDialog
        {
            Owner = this
        };

        entries.AddEntry("Table01", ResourcesHelper.GetValue("EditSapDataDialog_SimpleTableAccess"), "SELECT TOP 10 * FROM MAKT;");
        entries.AddEntry("Table02", ResourcesHelper.GetValue("EditSapDataDialog_SimpleTableAccessWithColumnSelection"), "SELECT TOP 10 MATNR, MAKTX FROM MAKT");
        entries.AddEntry("Table03", ResourcesHelper.GetValue("EditSapDataDialog_SimpleTableAccessWithWHEREClause"), "SELECT TOP 10 * FROM MAKT WHERE MATNR = '100-100'");
        entries.AddEntry("Table03", ResourcesHelper.GetValue("EditSapDataDialog_TableAccessWithManyColumns_MoreInfoOnHelp_obdenix_com_"), "SELECT * FROM MARA WITH-OPTIONS(CUSTOMFUNCTIONNAME = 'Z_XTRACT_IS_TABLE')");
        entries.AddEntry("Report01", ResourcesHelper.GetValue("EditSapDataDialog_ExecuteABAPReportWithVariant"), "EXECUTE REPORT 'RLT10010' USING 'VAR01'");
        entries.AddEntry("Report02", ResourcesHelper.GetValue("EditSapDataDialog_ExecuteABAPReportWithSimpleSelectionParameters"), "EXECUTE REPORT 'RLT10010' WHERE T1_LGNUM EQ '001'");
        entries.AddEntry("Report03", ResourcesHelper.GetValue("EditSapDataDialog_ExecuteABAPReportWithComplexSelectionParameters"), "EXECUTE REPORT 'RLT10010' WHERE T1_LGNUM IN ((I,EQ,'001'))");
        entries.AddEntry("Report04", ResourcesHelper.GetValue("EditSapDataDialog_ExecuteABAPReportWithCustomFunction"), "EXECUTE REPORT 'RQMELL10' USING 'OFFEN'\r\nWith-Options (CustomFunction = 'Z_XTRACT_IS_REMOTE_REPORT_NEU');");
        entries.AddEntry("Report05", ResourcesHelper.GetValue("EditSapDataDialog_ExecuteABAPReportInBackground"), "EXECUTE REPORT 'RQMELL10' USING 'OFFEN'\r\nWith-Options (SkipTopRows = '20', UseBatch = true);");
        entries.AddEntry("RFC01", ResourcesHelper.GetValue("EditSapDataDialog_CallASimpleFunctionModule"), "EXECUTE FUNCTION 'SD_RFC_CUSTOMER_GET'\r\n   EXPORTS\r\n      NAME1 = 'Th*'\r\n   TABLES\r\n      CUSTOMER_T INTO @RETVAL");
        entries.AddEntry("RFC02", ResourcesHelper.GetValue("EditSapDataDialog_CallAFunctionModuleWithImportParameter"), "EXECUTE FUNCTION 'GET_SYSTEM_TIME_REMOTE'\r\n   IMPORTS L_TIME INTO @RETVAL$local,\r\n   k_time into @retval$kernel,\r\n   l_date into @retval$date");
        entries.AddEntry("RFC03", ResourcesHelper.GetValue("EditSapDataDialog_CallAFunctionModuleWithComplexTableParameter"), "EXECUTE FUNCTION 'BAPI_USER_GETLIST'\r\n   TABLES\r\n      SELECTION_RANGE = ((PARAMETER, FIELD, SIGN, OPTION, LOW, HIGH),\r\n         ('LOGONDATA', 'USTYP', 'I', 'EQ', 'A', ''),\r\n         ('USERNAME','', 'I', 'BT', 'A', 'C')),\r\n      USERLIST INTO @RETVAL");
        entries.AddEntry("RFC04", ResourcesHelper.GetValue("EditSapDataDialog_CallAFunctionModuleWithComplexStructureParameter"), "EXECUTE FUNCTION 'Z_SD_RFC_CUSTOMER_GET'\r\n   EXPORTS\r\n      KUN_STR - NAME1 = 'Th*',\r\n      KUN_STR - KUNNR = '*80'\r\n   TABLES\r\n      CUSTOMER_T INTO @RETVAL");
        entries.AddEntry("RFC05", ResourcesHelper.GetValue("EditSapDataDialog_CallAFunctionModuleWithTableLikeParameter"), "EXECUTE FUNCTION 'Z_PB_NESTED01'\r\n   EXPORTS\r\n      MAT01 = '4711',\r\n      QUANTAB = ((MATNR, LFIMG),\r\n         ('HELLO', '1'),\r\n         ('WORLD', '2'))\r\n   IMPORTS\r\n      QUANTAB_OUT INTO @RETVAL");
        entries.AddEntry("RFC06", ResourcesHelper.GetValue("EditSapDataDialog_CallAFunctionModuleWithComplexTableStructureParameter"), "EXECUTE FUNCTION 'Z_PB_NESTED01'\r\n   EXPORTS\r\n      MAT01 = '4711',\r\n      DEEPSTR-TAB1 = ((MATNR, LFIMG),\r\n         ('HELLO', '1'),\r\n         ('WORLD', '2')),\r\n      DEEPSTR-TAB2 = ((MATNR, LFIMG),\r\n         ('NONO', '0')),\r\n      DEEPSTR-VBELN = '0123456'\r\n   IMPORTS\r\n      DEEPSTR_OUT-TAB1 INTO @RETVAL");
        entries.AddEntry("Query01", ResourcesHelper.GetValue("EditSapDataDialog_QueryWithVariant"), "SELECT * FROM QUERY 'G|/SAPQUERY/ME/|MEBESTWERTAN' USING 'PLANT1000'");
        entries.AddEntry("Query02", ResourcesHelper.GetValue("EditSapDataDialog_QueryWithSelectOptions"), "SELECT TOP 20 * FROM QUERY 'G|/SAPQUERY/ME/|MEBESTWERTAN'\r\n   WHERE\r\nS_WAERS EQ 'EUR', S_MATNR MP '100-4*'");
        entries.AddEntry("MDX01", ResourcesHelper.GetValue("EditSapDataDialog_ExecuteSimpleMDXToAccessABWCube"), "EXECUTE MDX |SELECT {[Measures].[0D_COST]} ON COLUMNS , NON EMPTY [0D_CO_CODE].[LEVEL01].MEMBERS ON ROWS FROM [$0D_DECU] |;");
        entries.AddEntry("MDX02", ResourcesHelper.GetValue("EditSapDataDialog_ExecuteCompexMDXWithBWQuery"), "EXECUTE MDX |SELECT {[Measures].[QUANTITY],[Measures].[COSTS]} ON COLUMNS , NON EMPTY CROSSJOIN([0D_CO_CODE].[LEVEL01].MEMBERS,[0D_SALE_ORG].[LEVEL01].MEMBERS)  DIMENSION PROPERTIES [0D_CO_CODE].[20D_CO_CODE], [0D_SALE_ORG].[20D_SALE_ORG] ON ROWS FROM [0D_DECU/VARDEMO01]  SAP VARIABLES [SALESORG]  INCLUDING [0D_SALE_ORG].[1000]:[0D_SALE_ORG].[4000] [CP_CALYV]  INCLUDING [0CALYEAR].[2004]|;");

        // The editor only changes when the picker is confirmed.
        if (entries.PopupDialog())
        {
            XqlStatementRfcTextBox.SetText(entries.ResultPayload.ToString());
        }
    }

    /// <summary>
    /// Can run while the XAML is still loading, before RadMessageServer is assigned, hence the null
    /// check.
    /// </summary>
    private void RadSingleAppServer_Checked(object sender, RoutedEventArgs e)
    {
        if (RadMessageServer == null)
        {
            return;
        }

        // Only the panel that belongs to the selected connection mode is enabled.
        if (RadMessageServer.IsChecked == true)
        {
            RadMessageServerPanel.IsEnabled = true;
            RadSingleAppServerPanel.IsEnabled = false;
        }
        else
        {
            RadMessageServerPanel.IsEnabled = false;
            RadSingleAppServerPanel.IsEnabled = true;
        }
    }

    /// <summary>
    /// The reverse of FormToElement: client and language are shown for any connection type,
    /// credentials and server fields only for direct RFC connections.
    /// </summary>
    public void LoadConnection()
    {
        ClientTextBox.Text = _innerConnection!.Client;
        LanguageTextBox.Text = _innerConnection.Language;

        var directRfcConnectionInfo = _innerConnection as SapDirectRfcConnectionInfo;

        if (directRfcConnectionInfo != null)
        {
            UserNameTextBox.Text = directRfcConnectionInfo.UserName;
            PasswordTextBox.Password = directRfcConnectionInfo.Password;

            // without a message server a single application server is used
            if (String.IsNullOrWhiteSpace(directRfcConnectionInfo.MessageServer))
            {
                AppSingleServerMessageServerTextBox.Text = directRfcConnectionInfo.AppServer;
                SingleSystemNumberLogonGroupTextBox.Text = directRfcConnectionInfo.SystemNumber;

                // Selecting the radio button here makes the panel state match the loaded mode.
                RadSingleAppServer.IsChecked = true;
            }
            else
            {
                AppServerMessageServerTextBox.Text = directRfcConnectionInfo.MessageServer;
                SystemNumberLogonGroupTextBox.Text = directRfcConnectionInfo.LogonGroup;
                SidTextBox.Text = directRfcConnectionInfo.Sid;

                // Message server mode is chosen whenever MessageServer holds text, whatever the
                // single-server fields contain.
                RadMessageServer.IsChecked = true;
            }
        }
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // The link target opens through ProcessHelper using its absolute URI, and marking the
        // event handled stops further navigation handling.
        ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
        e.Handled = true;
    }
}
