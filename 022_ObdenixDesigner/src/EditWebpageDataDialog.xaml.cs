/*
 * A WPF dialog that creates or edits a list data source whose rows come from an HTML table on a
 * web page. In edit mode the given element is cloned, and all input goes to that clone and to a
 * copy of its URL connection; the original Element changes only when OK succeeds. OnLoaded builds
 * the WebpageElementInfoHelper over the clone and the connection, and shares it with the columns
 * grid. Loading tables copies the form into the clone, fetches the page through the helper and
 * fills the table list, and loading data then reads the chosen table. OK validates the input and
 * resolves shared-connection naming, then either returns the clone as Element or copies its fields
 * onto the existing element and rebuilds that element's sample items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;
using Obdenix.Common.Helpers;
using Obdenix.Designer.DataModels;
using Obdenix.Localization;

namespace Obdenix.Designer
{
    public partial class EditWebpageDataDialog : ObdenixWindow, ISharedConnectionDialog
    {
        /// <summary>
        /// Shared setup for both modes: in a Data package the reload indicator and its separator
        /// are collapsed.
        /// </summary>
        internal EditWebpageDataDialog()
        {
            InitializeComponent();
#pragma warning disable CS0252, CS0253
            if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                ReloadIndicator.Visibility = Visibility.Collapsed;
                ReloadIndicatorSeparator.Visibility = Visibility.Collapsed;
            }
#pragma warning restore CS0252, CS0253

        }

        /// <summary>
        /// A null element leaves the dialog in create mode with its default title. Otherwise the
        /// element is cloned, so Cancel leaves it unchanged.
        /// </summary>
        internal EditWebpageDataDialog(WebpageListElementInfo element) : this()
        {
            if (element != null)
            {
                LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "EditWebpageDataDialog_EditWebpageData");
                Editing = true;
                Element = element;
                _innerElement = (WebpageListElementInfo)Element.Clone();
            }
        }

        /// <summary>
        /// Working copy that every form change writes to. In edit mode it is the clone; in create
        /// mode OnLoaded creates it.
        /// </summary>
        private WebpageListElementInfo _innerElement;
        private UrlResourceConnectionInfo _innerConnection;
        /// <summary>
        /// Created lazily by OnLoaded or LoadConnection, whichever runs first. It is bound to the
        /// same element and connection instances this dialog edits.
        /// </summary>
        private WebpageElementInfoHelper _elementInfoHelper;

        private string _html;
        private bool _isInternalChange;
        /// <summary>
        /// In edit mode the table combo first holds one placeholder entry at index 0, so its
        /// SelectedIndex must not overwrite TableNumber until real tables are loaded. Example: an
        /// element with TableNumber 3 shows "Table 3" at index 0, and without this flag TableNumber
        /// would become 0.
        /// </summary>
        private bool _tablesLoaded;

        /// <summary>
        /// The setter casts, so a connection that is not a UrlResourceConnectionInfo throws
        /// InvalidCastException.
        /// </summary>
        public ConnectionInfo InnerConnection
        {
            get => _innerConnection;
            set => _innerConnection = (UrlResourceConnectionInfo)value;
        }

        /// <summary>
        /// Gets a value indicating whether the dialog edits an existing web page data source.
        /// </summary>
        internal bool Editing { get; }

        /// <summary>
        /// In create mode it stays null until OK succeeds and then holds the new element. In edit
        /// mode it is the caller's instance, updated in place.
        /// </summary>
        internal WebpageListElementInfo Element { get; set; }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (_innerElement == null)
                {
                    _innerElement = new WebpageListElementInfo();
                }

                // If the element has no connection, or its clone is not a URL connection, a new
                // empty connection is used.
                _innerConnection = _innerElement?.Connection?.Clone() as UrlResourceConnectionInfo ?? new UrlResourceConnectionInfo();

                if (_elementInfoHelper == null)
                {
                    _elementInfoHelper = new WebpageElementInfoHelper(_innerElement, _innerConnection);
                }

                // The grid shares this helper, so column edits in the grid land on _innerElement.
                ColumnsGrid.InfoHelper = _elementInfoHelper;

                ReloadIndicator.SetElement(_innerElement);

                if (Editing)
                {
                    Authenticator.WebAuthToForm(_innerConnection.Authentication);


                    NameTextBox.Text = _innerElement.Name;
                    NameTextBox.IsEnabled = false;
                    UriTextBox.Text = _innerElement.Uri;

                    // A single placeholder showing the stored table number; the real list only
                    // appears after tables are loaded.
                    TableNumberCombo.Items.Add("Table " + _innerElement.TableNumber);
                    TableNumberCombo.SelectedIndex = 0;

                    FirstRowAsHeader.IsChecked = _innerElement.FirstRowAsHeader;
                    // MaxItems is stored as text; a non-numeric value leaves the row limit control
                    // at its default.
                    if (Int32.TryParse(_innerElement.MaxItems, out int maxOut))
                    {
                        MaxRowsTextBox.MaxRows = maxOut;
                    }

                    _elementInfoHelper.InitDataTable();
                }
                else
                {
                    NameTextBox.Focus();
                }
            });
        }

        /// <summary>
        /// FormToElement(true) skips the column check, because the columns are produced by this
        /// load. The combo index is passed as the table number to read.
        /// </summary>
        private async void LoadDataButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (FormToElement(true))
                {
                    _elementInfoHelper.GetSpecificTableFromHtml(TableNumberCombo.SelectedIndex);
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out string cleanedName))
                {
                    NameTextBox.Text = cleanedName;
                }
                else
                {
                    // The message depends on the trimmed length: for example "a " trims to 1
                    // character and gets the two-character message, while "a-b" gets the
                    // letters-and-numbers message.
                    MessageBoxHelper.Show(this, NameTextBox.Text.Trim().Length < 2
                            ? ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas")
                            : ResourcesHelper.GetValue("General_YouAreUsingAnInvalidDataSourceName_PleaseUseOnlyLettersAndNu"));
                    return;
                }

                var data = ObdenixProject.Package.Data;

                // Duplicate names are only checked in create mode; while editing, the name box is
                // disabled.
                if (!Editing && data.Elements[NameTextBox.Text] != null)
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheDefinedObjectNameIsAlreadyDefined_"));
                    return;
                }

                // Here a list without at least one column is rejected.
                if (!FormToElement(false))
                {
                    return;
                }

                // handle shared connection name & id
                var ids = ConnectionManagerHelper.GetDatasourceReferences(InnerConnection.Id);
                // A stored connection with the same id that differs from the edited copy means the
                // user changed a connection that may be shared.
                var currentConnection = MainWindow.Current?.ViewModel?.Package?.Connections?[InnerConnection.Id];
                if (currentConnection != null && !currentConnection.Equals(InnerConnection))
                {
                    // && binds tighter than ||, so the user is asked when another data source uses
                    // the connection and this one doesn't, or when more than one uses it. Example:
                    // ids {"Orders"} while editing "Orders" gives no prompt, just a rename. In
                    // create mode Element is null, so any reference triggers the prompt.
                    if (!ids.Contains(Element?.Name) && ids.Count > 0 || ids.Count > 1)
                    {
                        // Builds the list of affected data source names, each on its own line, to
                        // append to the question.
                        var ii = "";
                        foreach (var i in ids)
                        {
                            ii = ii + "\r\n" + i;
                        }
                        // The answers map to 1 for update all, 2 for create new and 0 for cancel.
                        // A result of 0 or less aborts without closing the dialog.
                        var dc = new Dictionary<string, int>
                            {{ ResourcesHelper.GetValue("_General_UpdateAll"), 1 }, { ResourcesHelper.GetValue("_General_CreateNew"), 2 }, {
                                ResourcesHelper.GetValue("_General_Cancel"), 0 }}; ;
                        var n = MessageBoxHelper.Select(this, ResourcesHelper.GetValue("_General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_") + ii, dc);
                        if (n <= 0) return;
                        if (n == 2)
                        {
                            // Create new gives the connection a name derived from the element and
                            // clears its Id, so it no longer carries the shared connection's id.
                            // Update all keeps both the name and the Id.
                            InnerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                            InnerConnection.Id = null;
                        }
                    }
                    else
                    {
                        // Only this data source uses the connection, so it is simply renamed after
                        // the element.
                        _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                    }
                }
                else
                {
                    _innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(_innerElement.Name);
                }


                // Create mode hands the working copy, with its connection attached, back through
                // Element.
                if (!Editing)
                {
                    _innerElement.Connection = _innerConnection;
                    Element = _innerElement;

                    DialogResult = true;
                }
                else
                {
                    // It does not allow us to simply clone the element or copy a property of it, since
                    // the object (=the element) is used in other places.

                    Element.Columns.Clear();
                    // The list is cleared before AddRange, so the columns are replaced rather than
                    // appended.
                    Element.Columns.AddRange(_innerElement.Columns);
                    Element.Name = _innerElement.Name;
                    Element.ReloadInterval = _innerElement.ReloadInterval;
                    Element.ReloadState = _innerElement.ReloadState;
                    Element.IsEnabled = _innerElement.IsEnabled;
                    Element.MaxItems = _innerElement.MaxItems;
                    Element.Uri = _innerElement.Uri;
                    Element.TableNumber = _innerElement.TableNumber;
                    Element.FirstRowAsHeader = _innerElement.FirstRowAsHeader;
                    Element.Connection = _innerConnection;

                    // Refresh the items, since the user might change the columns in the preview control
                    if (_elementInfoHelper.LastPreviewData.DataTable == null)
                    {
                        // Without a loaded preview, existing items are kept. Only an empty list
                        // gets five sample rows built from the "{0} #{1}" pattern, with the column
                        // name and the row number 1 to 5 for each column.
                        if (Element.Items.Count == 0)
                        {
                            for (int i = 1; i <= 5; i++)
                            {
                                var item = new ObjectElementInfo();
                                foreach (var column in Element.Columns)
                                {
                                    item.AddOrIgnore(new StringElementInfo(column.Name,
                                        "{0} #{1}".ReplaceWith(column.Name, i.ToString())));
                                }

                                Element.Items.Add(item);
                            }
                        }
                    }
                    else
                    {
                        Element.Items.Clear();
                        // The row count is the smaller of the preview rows and the configured
                        // preview count. Example: 120 rows and a setting of 50 give 50, while 10
                        // rows give 10.
                        var previewLenth =
                            _elementInfoHelper.LastPreviewData.DataTable.Rows.Count >= SettingsHelper.ReadPreviewDataCount()
                                ? SettingsHelper.ReadPreviewDataCount()
                                : _elementInfoHelper.LastPreviewData.DataTable.Rows.Count;

                        for (int i = 0; i < previewLenth; i++)
                        {
                            var item = new ObjectElementInfo();
                            var row = _elementInfoHelper.LastPreviewData.DataTable.Rows[i];
                            foreach (var column in Element.Columns)
                            {
                                // Each column name must exist in the preview table, or the DataRow
                                // indexer throws. DBNull values become an empty string.
                                item.AddOrIgnore(new StringElementInfo(column.Name, Convert.ToString(row[column.Name])));
                            }

                            Element.Items.Add(item);
                        }
                    }

                    // Run after Items is rebuilt, so controls bound to the element see the new
                    // list.
                    Element.UpdateWithNewItemsListForControlBinding();

                    DialogResult = true;
                }
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Edits went only to the clone and the copied connection, so Element is left as it
            // was.
            DialogResult = false;
        }

        /// <summary>
        /// Copies the form into the working element and connection like FormToElement(true), but
        /// reports exceptions itself and returns false. Used before fetching the page's tables.
        /// </summary>
        private bool UpdateElementInfo()
        {
            try
            {
                if (!UriHelper.ValidateUri(this, UriTextBox.Text))
                {
                    return false;
                }
                // A URI containing script code is kept whole as the connection host; otherwise
                // only the path part from SplitIntoPathAndName is used.
                var path = ScriptHelper.ContainsCode(UriTextBox.Text)
                                       ? UriTextBox.Text
                                       : UriHelper.SplitIntoPathAndName(UriTextBox.Text).path;
                _innerElement.Name = NameTextBox.Text;
                _innerElement.Uri = UriTextBox.Text;
                if (!Editing || _tablesLoaded)
                {
                    _innerElement.TableNumber = TableNumberCombo.SelectedIndex;
                }
                _innerElement.FirstRowAsHeader = FirstRowAsHeader.IsChecked.Value;
                _innerElement.MaxItems = MaxRowsTextBox.MaxRows.ToString();

                _innerConnection.Authentication = Authenticator.FormToWebAuth();
                _innerConnection.Host = path;

                return true;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex.Message);
            }

            return false;
        }

        /// <summary>
        /// This method assigns the definition made by the user in this dialog to the given element,
        /// which is an instance of the WebLIst element. It also sets the information back to the connection object.
        /// </summary>
        /// <param name="loadColumns">A flag indicating if this method is called from the <see cref="LoadDataButton_Click"/> method.</param>
        private bool FormToElement(bool loadColumns)
        {
            // Unlike UpdateElementInfo it does not catch exceptions, so they reach the caller's
            // handler.
            if (!UriHelper.ValidateUri(this, UriTextBox.Text))
            {
                return false;
            }

            // The column check applies only when committing with OK.
            if (!loadColumns)
            {
                if (_innerElement.Columns.Count == 0)
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_YouNeedToDefineAtLeastOneColumnForTheListDataType_"));
                    return false;
                }
            }
            var path = ScriptHelper.ContainsCode(UriTextBox.Text)
                                       ? UriTextBox.Text
                                       : UriHelper.SplitIntoPathAndName(UriTextBox.Text).path;

            _innerElement.Name = NameTextBox.Text;
            _innerElement.Uri = UriTextBox.Text;
            if (!Editing || _tablesLoaded)
            {
                _innerElement.TableNumber = TableNumberCombo.SelectedIndex;
            }
            _innerElement.FirstRowAsHeader = FirstRowAsHeader.IsChecked.Value;
            _innerElement.MaxItems = MaxRowsTextBox.MaxRows.ToString();

            _innerConnection.Authentication = Authenticator.FormToWebAuth();
            _innerConnection.Host = path;
            return true;
        }


        /// <summary>
        /// Keeps TableNumber in step with the combo, except for the edit-mode placeholder before
        /// tables are loaded.
        /// </summary>
        private void TableNumberCombo_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!Editing || _tablesLoaded)
            {
                _innerElement.TableNumber = TableNumberCombo.SelectedIndex;
            }
        }

        /// <summary>
        /// The form is copied into the working objects first, because the helper reads the URI and
        /// authentication from them. The fetch runs through TaskRunner with a cancellation token,
        /// and the UI update runs inside Handle.
        /// </summary>
        private async void LoadTablesButtonAsync(object sender, RoutedEventArgs e)
        {
            if (!UpdateElementInfo())
            {
                return;
            }

            var getHtmlResult = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("EditWebpageDataDialog_LoadingWebData_"),
                                                          async (cancellationToken) =>
                                                          {
                                                              await _elementInfoHelper.GetPreviewDataAsync(cancellationToken).ConfigureAwait(false);
                                                          });
            getHtmlResult.Handle(() =>
            {
                if (_elementInfoHelper.Html == null)
                {
                    MessageBoxHelper.ShowError(MainWindow.Current, ResourcesHelper.GetValue("_General_CannotConnectTo_0_PleaseCheckTheURI_",
                                                   UriTextBox.Text));
                }

                var numberOfTables = (int)_elementInfoHelper.NumberOfTables;
                if (numberOfTables <= 0)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditWebpageDataDialog_Sorry_WeWereNotAbleToFindTheTableInThisWebPage_"));
                }

                TableNumberCombo.Items.Clear();
                // Set before SelectedIndex is reset below, so the SelectionChanged handler that
                // fires then writes the new TableNumber, also in edit mode.
                _tablesLoaded = true;
                for (int i = 0; i < numberOfTables; i++)
                {
                    // The labels are zero-based, so a combo index equals the stored TableNumber.
                    TableNumberCombo.Items.Add("Table " + i);
                }

                TableNumberCombo.SelectedIndex = 0;

                // Any columns defined for the previous table are discarded.
                ColumnsGrid.Clear();
            });


        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
            // Marking it handled stops the window from navigating itself; the link opens through
            // ProcessHelper.
            e.Handled = true;
        }

        /// <summary>
        /// Pushes the current _innerConnection into the form and into the helper, creating the
        /// helper if needed. _innerConnection must already be set, for example through
        /// InnerConnection.
        /// </summary>
        public void LoadConnection()
        {
            UriTextBox.Text = _innerConnection.Host;
            if (_elementInfoHelper == null)
            {
                _elementInfoHelper = new WebpageElementInfoHelper(_innerElement, _innerConnection);
            }
            else
            {
                _elementInfoHelper.Connection = _innerConnection;
            }

            Authenticator.WebAuthToForm(_innerConnection.Authentication);
        }
    }
}
