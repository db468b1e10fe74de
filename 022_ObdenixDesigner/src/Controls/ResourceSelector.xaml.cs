/*
 * WPF user control that edits where a resource's data comes from: a URL request with method,
 * headers, body and authentication, a network share file with credentials, a project file, a
 * Microsoft Graph (Office 365) file or a hub path. The source-type combo decides which panel is
 * visible and which connection object InnerConnection holds. ResourceToForm and LoadConnection
 * fill the controls from a resource and its connection, and FormToResource builds a new resource
 * back from them. The headers grid is bound to a DataTable in which automatically handled headers
 * sit in front of user headers. Text and selection changes recompute DataLoadable and raise
 * ValueChanged for the hosting form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Common.Core.Versioning;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Shared;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for ResourceSelector.xaml
    /// </summary>
    public partial class ResourceSelector : UserControl
    {
        /// <summary>
        /// Owner window for message boxes and dialogs. It is found in OnLoaded, so errors raised
        /// before the control is loaded (for example during InitializeTemplate) are shown with a
        /// null owner.
        /// </summary>
        private Window _parentWindow;

        private const string DefaultScheme = @"http://";

        /// <summary>
        /// Re-entrancy flag. It is set while OnResourceTypeComboBoxSelectionChanged calls
        /// LoadConnection, because LoadConnection assigns SourceTypeCombo.SelectedItem; any
        /// selection-changed call made while the flag is set does nothing.
        /// </summary>
        private bool _sourceTypeSemaphore;
        /// <summary>
        /// Backing store of the headers grid with columns Key (unique), Value and IsEnabled (a
        /// UserEditableHeader). Because Key is unique, a header is always removed before it is
        /// added again.
        /// </summary>
        private readonly DataTable _headersTable;
        /// <summary>
        /// Maps each selectable source type to the panel shown for it.
        /// OnResourceTypeComboBoxSelectionChanged collapses every other entry and shows the
        /// selected one.
        /// </summary>
        private readonly Dictionary<FileSourceType, StackPanel> _mapping = new Dictionary<FileSourceType, StackPanel>();
        /// <summary>
        /// Template rows for the automatic headers, looked up by name ignoring case. The rows are
        /// created with NewRow but never added to the table. AddOrUpdateAutoHeader copies their
        /// values into a fresh row each time, so one template can be inserted again and again.
        /// </summary>
        private readonly Dictionary<string, DataRow> _autoAuthHeaders = new Dictionary<string, DataRow>(StringComparer.InvariantCultureIgnoreCase);

        private string _basePath;
        /// <summary>
        /// False only while the network share source has an empty user name;
        /// UpdateDataLoadableStatus combines it with the base path check.
        /// </summary>
        private bool _authenticated = true;

        private ConnectionInfo _innerConnection;
        /// <summary>
        /// Remembers the network share connection with the credentials typed into the boxes, so
        /// leaving that source type and coming back restores the same object instead of creating a
        /// blank one.
        /// </summary>
        private NetworkShareFileDirectResourceConnectionInfo _cachedNetworkShareConnection;

        /// <summary>
        /// Text of whichever path box belongs to the active source. The setter raises ValueChanged,
        /// but only when all three boxes report IsBindingSet; the HasFile flag comes from
        /// GetIsFileSelected.
        /// </summary>
        private string BasePath
        {
            get => _basePath;
            set
            {
                _basePath = value;
                FileSourceType resourceType = (FileSourceType)SourceTypeCombo?.SelectedItem;

                if (BaseUrlTextBox.IsBindingSet && NetworkShareFilePathTextBox.IsBindingSet && PathTextBox.IsBindingSet)
                {
                    ValueChanged?.Invoke(this, new ResourceSelectorEventArgs(resourceType, GetIsFileSelected()));
                }
            }
        }

        /// <summary>
        /// Identifier of the chosen cloud file. Unlike BasePath, its setter always raises
        /// ValueChanged, which lets GetIsFileSelected report a file for the cloud source types once
        /// this is non-empty.
        /// </summary>
        private string CloudResourceIdentifier
        {
            get => _cloudResourceIdentifier;
            set
            {
                _cloudResourceIdentifier = value;

                FileSourceType resourceType = (FileSourceType)SourceTypeCombo?.SelectedItem;
                ValueChanged?.Invoke(this, new ResourceSelectorEventArgs(resourceType, GetIsFileSelected()));
            }
        }

        private string _authToken;
        private string _cloudResourceIdentifier;
        /// <summary>
        /// Labels for the Office authorize button, chosen by UpdateOfficeAuthorizationText
        /// according to whether the Graph connection has a token.
        /// </summary>
        private readonly string _authorizedText = ResourcesHelper.GetValue("_General_EditAuthorization");
        private readonly string _notAuthorizedText = ResourcesHelper.GetValue("_General_NotAuthorized");

        /// <summary>
        /// Value for the Accept header. ResourceToForm captures it from a loaded resource, and
        /// OnEditHeadersBodyButtonClick uses it to re-insert the header.
        /// </summary>
        private string _acceptHeader;

        public string AcceptHeader
        {
            get => _acceptHeader;
            set => _acceptHeader = value;
        }
        /// <summary>
        /// Registered dependency property with a default of true. The private setter means only
        /// UpdateDataLoadableStatus and UpdateNetworkPathDataLoadableStatus change it, while
        /// bindings can still observe it.
        /// </summary>
        public static readonly DependencyProperty DataLoadableProperty =
            DependencyProperty.Register(nameof(DataLoadable), typeof(bool), typeof(ResourceSelector), new FrameworkPropertyMetadata(true));

        public bool DataLoadable
        {
            get { return (bool)GetValue(DataLoadableProperty); }
            private set { SetValue(DataLoadableProperty, value); }
        }

        /// <summary>
        /// Connection object for the current source type. The selection handler replaces it when
        /// the type changes (keeping its Id), and FormToResource writes host and credentials into
        /// it.
        /// </summary>
        public ConnectionInfo InnerConnection
        {
            get => _innerConnection;
            set => _innerConnection = value;
        }

        /// <summary>
        /// Filter handed to the file selection dialog; the constructor sets it to All.
        /// </summary>
        public ResourceInfoTypes ResourceTypes { get; set; }
        private readonly List<FileSourceType> _sourceTypes = new List<FileSourceType>();

        private Helpers.ICloudHelper _cloudHelper;

        /// <summary>
        /// Payload of ValueChanged: the selected source type and whether GetIsFileSelected judged
        /// that something usable is chosen.
        /// </summary>
        internal class ResourceSelectorEventArgs : EventArgs
        {
            internal ResourceSelectorEventArgs(FileSourceType resourceInfoType, bool hasFile)
            {
                ResourceInfoType = resourceInfoType;
                HasFile = hasFile;
            }
            internal FileSourceType ResourceInfoType { get; set; }
            public bool HasFile { get; set; }
        }

        internal delegate void ResourceSelectorEventHandler(object sender, ResourceSelectorEventArgs e);

        internal event ResourceSelectorEventHandler ValueChanged;

        /// <summary>
        /// ResourceTypes is set before InitializeComponent, and the headers table is created before
        /// InitializeTemplate because the template fills it.
        /// </summary>
        public ResourceSelector()
        {
            ResourceTypes = ResourceInfoTypes.All;

            InitializeComponent();
            this._headersTable = new DataTable();

            this.InitializeTemplate();
        }

        /// <summary>
        /// Initialize all elements for components form.
        /// </summary>
        protected void InitializeTemplate()
        {
            try
            {
                // Data packages cannot pick a project file, so File gets neither a panel entry nor
                // a combo entry, and its panel is collapsed.
                var isDataPackage = ObdenixProject.Package.Type.Equals(PackageInfoTypes.Data);

                this._mapping.Add(FileSourceType.URL, this.BaseUrlPanel);
                this._mapping.Add(FileSourceType.NetworkShareFileDirect, this.NetworkShareGrid);

                if (!isDataPackage)
                {
                    this._mapping.Add(FileSourceType.File, this.FilePanel);
                }

                this._mapping.Add(FileSourceType.Office365, this.OfficePanel);
                this._mapping.Add(FileSourceType.Hub, this.HubPanel);

                if (isDataPackage)
                {
                    _sourceTypes.AddRange(new[]
                    {
                        FileSourceType.URL,
                        FileSourceType.NetworkShareFileDirect,
                        FileSourceType.Office365,
                        FileSourceType.Hub
                    });

                    FilePanel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    _sourceTypes.AddRange(new[]
                    {
                        FileSourceType.URL,
                        FileSourceType.NetworkShareFileDirect,
                        FileSourceType.File,
                        FileSourceType.Office365,
                        FileSourceType.Hub
                    });
                }

                // IsEnabled defaults to Full, so a row added with only key and value, as
                // ResourceToForm does, counts as a user header that can be edited and deleted.
                _headersTable.Columns.Add(new System.Data.DataColumn("Key", typeof(string)) { Unique = true});
                _headersTable.Columns.Add(new System.Data.DataColumn("Value", typeof(string)));
                _headersTable.Columns.Add(new System.Data.DataColumn("IsEnabled", typeof(UserEditableHeader)) { DefaultValue = UserEditableHeader.Full });
                // These four are automatic and fully locked (mode None), and their value cell
                // shows the localized "handled automatically" text.
                var headers = new[] { "Authorization", "Content-Length", "Host", "Connection" };
                foreach (var header in headers)
                {
                    this._autoAuthHeaders.Add(header, this._headersTable.NewRow());
                    this._autoAuthHeaders[header].ItemArray = new object[]
                    {
                        header,
                        $"<{ResourcesHelper.GetValue("ResourceSelector_HandledAutomatically")}>",
                        UserEditableHeader.None
                    };

                    // Authorization and Content-Length depend on the authentication choice and the
                    // HTTP method, so OnAuthenticationSelectionChanged and OnHttpMethodChanged
                    // insert them later. Host and Connection are inserted now: Host goes to index
                    // 0 of the empty table, and Connection goes to index 1 because Host is the
                    // only None row before it.
                    if (!header.Equals("Authorization", StringComparison.InvariantCulture)
                        && !header.Equals("Content-Length", StringComparison.InvariantCulture))
                        this.AddOrUpdateAutoHeader(header, "");
                }

                // Content-Type uses mode Value. OnHeaderCellActivating blocks editing of its value
                // cell but not of its IsEnabled cell, and OnHttpMethodChanged adds it with
                // text/plain.
                var autoContentHeaders = new Dictionary<string, string>()
                {
                    { "Content-Type", "text/plain" }
                };

                foreach (KeyValuePair<string, string> pair in autoContentHeaders)
                {
                    this._autoAuthHeaders.Add(pair.Key, this._headersTable.NewRow());
                    this._autoAuthHeaders[pair.Key].ItemArray = new object[]
                    {
                        pair.Key,
                        pair.Value,
                        UserEditableHeader.Value
                    };
                }

                // Accept is registered as fully editable with the current _acceptHeader. It is not
                // inserted here; OnEditHeadersBodyButtonClick or AddOrUpdateAutoHeader insert it
                // later.
                this._autoAuthHeaders.Add("Accept", this._headersTable.NewRow());
                this._autoAuthHeaders[@"Accept"].ItemArray = new object[]
                {
                    "Accept",
                    this._acceptHeader,
                    UserEditableHeader.Full
                };

                
                // Default headers are appended after the automatic rows as user (Full) rows.
                // ShowHeadersBodyEdit later compares a loaded resource against the same defaults.
                var defaultHeaders = UrlResourceInfo.DefaultHeaders;
                foreach (KeyValuePair<string, string> pair in defaultHeaders)
                {
                    this._headersTable.Rows.Add(new object[]
                    {
                        pair.Key,
                        pair.Value,
                        UserEditableHeader.Full,
                    });
                }

                foreach (FileSourceType type in _sourceTypes)
                {
                    SourceTypeCombo.Items.Add(type);
                }


                // Selecting the first entry (always URL, as both lists start with it) puts the
                // control into an initial source state.
                if (SourceTypeCombo.Items.Count > 0)
                {
                    SourceTypeCombo.SelectedIndex = 0;
                }

                this.HeadersDataGrid.ItemsSource = this._headersTable;
                // PATCH has no static HttpMethod member, so it is constructed. HttpMethod equality
                // compares the method name, so a resource whose method is PATCH still matches this
                // entry.
                this.MethodComboBox.ItemsSource = new List<HttpMethod> { HttpMethod.Get, HttpMethod.Post, HttpMethod.Put, HttpMethod.Delete, new HttpMethod("PATCH") };
                this.MethodComboBox.SelectedItem = HttpMethod.Get;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(_parentWindow, ex);
            }
        }

        /// <summary>
        /// Subscribes to the authenticator's combo here rather than in the constructor. It restores
        /// "/" to an empty path box and resolves the owner window used by every later message box.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            this.Authenticator.AuthenticationTypeComboBox.SelectionChanged += this.OnAuthenticationSelectionChanged;

            this.PathTextBox.Text = string.IsNullOrEmpty(this.PathTextBox.Text) ? @"/" : this.PathTextBox.Text;

            _parentWindow = this.GetParentOfTypeOrBaseType<Window>();
        }

        private void UpdateDataLoadableStatus()
        {
            var hasBasePath = 
                        !string.IsNullOrEmpty(this.BasePath)
                        && !this.BasePath.Equals(DefaultScheme, System.StringComparison.InvariantCultureIgnoreCase)
                        && !this.BasePath.Equals("https://", System.StringComparison.InvariantCultureIgnoreCase);

            this.DataLoadable = hasBasePath && _authenticated;
        }

        /// <summary>
        /// Network share rule: any non-empty path counts. Credentials are not checked here, because
        /// OnUsernameChanged and the selection handler track them through _authenticated.
        /// </summary>
        private void UpdateNetworkPathDataLoadableStatus()
        {
            var hasBasePath =
                        !string.IsNullOrEmpty(this.BasePath);

            this.DataLoadable = hasBasePath;
        }


        /// <summary>
        /// Changes the selection only when the type is actually offered. For a data package, asking
        /// for File is silently ignored.
        /// </summary>
        internal void SetSelectedValue(FileSourceType sourceType)
        {
            if (SourceTypeCombo != null && SourceTypeCombo.Items.Contains(sourceType))
            {
                SourceTypeCombo.SelectedValue = sourceType;
            }
        }


        /// <summary>
        /// Decides HasFile per source type. Cloud types need a cloud identifier, URL reuses
        /// DataLoadable, and File and network share need a non-empty BasePath. Any other type, such
        /// as Hub, gives false.
        /// </summary>
        private bool GetIsFileSelected()
        {
            FileSourceType resourceType = (FileSourceType)SourceTypeCombo?.SelectedItem;
            var isFileSelected = false;
            switch (resourceType)
            {
                case FileSourceType.Office365:
                case FileSourceType.Dropbox:
                case FileSourceType.GoogleDrive:
                    isFileSelected = !CloudResourceIdentifier.IsNullOrEmpty();
                    break;
                case FileSourceType.URL:
                    isFileSelected = this.DataLoadable;
                    break;
                case FileSourceType.File:
                case FileSourceType.NetworkShareFileDirect:
                    isFileSelected = !this.BasePath.IsNullOrEmpty();
                    break;
                default:
                    break;
            }

            return isFileSelected;
        }

        /// <summary>
        /// Set enabled state if there is data in the url field.
        /// No check if really source/web url.
        /// http:// -> is default so should not be considered as real url.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnUrlTextBoxTextChanged(object sender, TextChangedEventArgs args)
        {
            try
            {
                if (sender is TextBox)
                {
                    this.BasePath = ((TextBox)sender).Text;
                    this.UpdateDataLoadableStatus();
                }
                else if (sender is CodeTextBox codeTextBox)
                {
                    if (codeTextBox.Equals(BaseUrlTextBox))
                    {
                        this.BasePath = codeTextBox.Text;
                        this.UpdateDataLoadableStatus();
                    }
                    else if (codeTextBox.Equals(NetworkShareFilePathTextBox))
                    {
                        this.BasePath = codeTextBox.Text;
                        this.UpdateNetworkPathDataLoadableStatus();
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBoxHelper.ShowError(_parentWindow, ex);
            }
        }

        /// <summary>
        /// Path edits matter only for URL resources, where they are part of the address. They
        /// notify listeners without changing BasePath, which holds only the base URL.
        /// </summary>
        private void OnPathTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            FileSourceType resourceType = (FileSourceType)SourceTypeCombo?.SelectedItem;
            if (resourceType == FileSourceType.URL)
            {
                ValueChanged?.Invoke(this, new ResourceSelectorEventArgs(resourceType, GetIsFileSelected()));
            }
        }

        /// <summary>
        /// Split the "urlTextBox" (input fiel for web url) after leaving the input field.
        /// Show the first part of the url (Scheme, Host, Ip, Port ...) (base url) in the first input field (urlTextBox)
        /// Show the last part of the url (Path, Params ...) in the second input field (pathTextBox)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnUrlLostFocus(object sender, RoutedEventArgs args)
        {
            try
            {
                // Leaving the path box forces the path to be appended while splitting. Leaving the
                // base box appends it only when the base has no path of its own (see SplitUrl).
                var isPathTextBox = (sender == this.PathTextBox);

                var splitUrl = this.SplitUrl(isPathTextBox);
                if (splitUrl != null)
                {
                    var appendPathNoSlash = this.BaseUrlTextBox.Text.Last().Equals('/') && !string.IsNullOrEmpty(splitUrl[1]);

                    // Boxes that are disabled keep their text. When both scheme and host are
                    // empty, the base box falls back to the default scheme.
                    if (this.BaseUrlTextBox.IsEnabled)
                    {
                        this.BaseUrlTextBox.Text = (string.IsNullOrEmpty(splitUrl[0])
                            && string.IsNullOrEmpty(splitUrl[1])) ? DefaultScheme : splitUrl[0] + splitUrl[1];
                    }

                    if (this.PathTextBox.IsEnabled)
                    {
                        this.PathTextBox.Text = splitUrl[2];
                    }
                }
                else
                {
                    // The split failed or both parts are script code: only the empty boxes get
                    // their placeholders back, and any other text is left as typed.
                    this.BaseUrlTextBox.Text = string.IsNullOrEmpty(this.BaseUrlTextBox.Text) ? DefaultScheme : this.BaseUrlTextBox.Text;
                    this.PathTextBox.Text = string.IsNullOrEmpty(this.PathTextBox.Text) ? @"/" : this.PathTextBox.Text;
                }
            }
            catch (System.Exception ex)
            {
                MessageBoxHelper.ShowError(_parentWindow, ex);
            }
        }

        private void OnBaseUrlGotFocus(object sender, RoutedEventArgs args)
        {
            try
            {
                this.BaseUrlTextBox.Text = this.BaseUrlTextBox.Text.Equals(DefaultScheme, System.StringComparison.InvariantCulture)
                    ? string.Empty : this.BaseUrlTextBox.Text;

                if (sender is CodeTextBox textbox)
                {
                    textbox.SelectionStart = textbox.Text.Length;
                }
            }
            catch (System.Exception ex)
            {
                MessageBoxHelper.ShowError(_parentWindow, ex);
            }
        }

        private void OnPathUrlGotFocus(object sender, RoutedEventArgs args)
        {
            try
            {
                // Same placeholder handling for the path box and its "/" default. Any exception
                // here is swallowed without a message.
                this.PathTextBox.Text = this.PathTextBox.Text.Equals(@"/", System.StringComparison.InvariantCulture) ? string.Empty : this.PathTextBox.Text;
            }
            catch
            {
            }
        }

        private void OnResourceTypeComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Some properties have to be set, so I have to do this explicitly.
                if (!this._sourceTypeSemaphore)
                {
                    // The new type is read before anything changes so that every step below refers
                    // to the same choice.
                    FileSourceType resourceType = (FileSourceType)this.SourceTypeCombo.SelectedItem;
                    var targetPath = string.Empty;

                    // Every registered panel except the selected one is hidden. The extra panels
                    // below are hidden as well and then re-shown by the matching case.
                    foreach (var box in this._mapping.Where(k => k.Key != (FileSourceType)SourceTypeCombo.SelectedItem))
                    {
                        box.Value.Visibility = Visibility.Collapsed;
                    }

                    this.Authenticator.Visibility = Visibility.Collapsed;
                    this.NetworkSharePanel.Visibility = Visibility.Collapsed;
                    RequestPanel.Visibility = Visibility.Collapsed;
                    CloudAuthorizationButtonPanel.Visibility = Visibility.Collapsed;

                    // The Id of the previous connection carries over to whichever connection type
                    // replaces it.
                    var id = this._innerConnection?.Id;

                    // Credentials typed into the network share boxes are saved into the outgoing
                    // connection and cached before switching, so a later switch back restores them
                    // through _cachedNetworkShareConnection.
                    if (_innerConnection is NetworkShareFileDirectResourceConnectionInfo conn)
                    {
                        conn.UserName = this.NetworkShareUserNameTextBox.Text;
                        conn.Password = this.NetworkSharePasswordTextBox.Password;
                        _cachedNetworkShareConnection = conn;
                    }

                    switch (resourceType)
                    {
                        case FileSourceType.URL:
                            this.Authenticator.Visibility = Visibility.Visible;
                            RequestPanel.Visibility = Visibility.Visible;
                            targetPath = this.BaseUrlTextBox.Text;

                            // A new URL connection is created only when the current one has
                            // another type. The flag keeps LoadConnection's own selection change
                            // from running this handler again.
                            if (this._innerConnection is not UrlResourceConnectionInfo)
                            {
                                this._innerConnection = new UrlResourceConnectionInfo { Id = id };

                                this._sourceTypeSemaphore = true;
                                this.LoadConnection();
                                this._sourceTypeSemaphore = false;
                            }
                            break;
                        case FileSourceType.NetworkShareFileDirect:
                            this.NetworkSharePanel.Visibility = Visibility.Visible;
                            targetPath = this.NetworkShareFilePathTextBox.Text;

                            if (this._innerConnection is not NetworkShareFileDirectResourceConnectionInfo)
                            {
                                // The cached connection is reused if there is one, and it receives
                                // the current Id. LoadConnection then copies its user name and
                                // password back into the boxes.
                                this._innerConnection = _cachedNetworkShareConnection ?? new NetworkShareFileDirectResourceConnectionInfo();
                                this._innerConnection.Id = id;

                                this._sourceTypeSemaphore = true;
                                this.LoadConnection();
                                this._sourceTypeSemaphore = false;
                            }

                            break;
                        case FileSourceType.File:
                            targetPath = this.FilePathTextBox.Text;
                            // A project file needs no connection. FormToResource returns
                            // _globalFileResource for this type.
                            _innerConnection = null;
                            break;
                        case FileSourceType.Office365:
                            CloudAuthorizationButtonPanel.Visibility = Visibility.Visible;
                            targetPath = this.OfficePathTextBox.Text;

                            if (this._innerConnection is not MicrosoftGraphConnectionInfo)
                            {
                                this._innerConnection = new MicrosoftGraphConnectionInfo { Id = id };

                                this._sourceTypeSemaphore = true;
                                this.LoadConnection();
                                this._sourceTypeSemaphore = false;
                            }
                            break;
                        // Hub and any other type keep the current connection unchanged.
                        default:
                            break;
                    }

                    // The indexer throws for a type that has no panel. The combo only offers
                    // registered types, so this does not happen for values from
                    // InitializeTemplate.
                    this._mapping[resourceType].Visibility = Visibility.Visible;

                    // A network share whose connection has no user name blocks loading. Every
                    // other source type resets the flag to true.
                    if (resourceType == FileSourceType.NetworkShareFileDirect)
                    {
                        if (string.IsNullOrEmpty(((NetworkShareFileDirectResourceConnectionInfo)_innerConnection)?.UserName))
                        {
                            _authenticated = false;
                        }
                    }
                    else
                    {
                        _authenticated = true;
                    }

                    // BasePath is set to the path of the newly shown panel, which raises
                    // ValueChanged when the boxes are bound; DataLoadable is then recomputed.
                    this.BasePath = targetPath;
                    this.UpdateDataLoadableStatus();
                }
            }
            catch (System.Exception ex)
            {
                MessageBoxHelper.ShowError(_parentWindow, ex);
            }
        }

        private void OnAuthenticationSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            try
            {
                // The Authorization row is always removed and then re-inserted as an automatic
                // header unless the new choice is None. Errors here are written to the log instead
                // of shown in a message box.
                var value = args.AddedItems[0] as Authentication?;
                this.RemoveHeader("Authorization");

                if (value.Value != Authentication.None)
                {
                    if (this._headersTable.Rows.Cast<System.Data.DataRow>().ToList().FirstOrDefault(r => r.ItemArray[0].Equals("Authorization")) == null)
                    {
                        this.AddOrUpdateAutoHeader("Authorization", "");
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        private void OnHttpMethodChanged(object sender, SelectionChangedEventArgs args)
        {
            try
            {
                // GET and DELETE send no body, so both content headers are removed and the Body
                // tab is disabled. For any other method both headers are (re)inserted and the tab
                // is enabled.
                if (args.AddedItems.Contains(HttpMethod.Get) || args.AddedItems.Contains(HttpMethod.Delete))
                {
                    // remove content lenght header
                    this.RemoveHeader("Content-Length");
                    this.RemoveHeader("Content-Type");

                    this.BodyTab.IsEnabled = false;
                }
                else
                {
                    this.BodyTab.IsEnabled = true;

                    // enable checkbox for content lenght header
                    this.AddOrUpdateAutoHeader("Content-Length", "");
                    // The explicit "text/plain" wins over any existing value, so every change to a
                    // body method resets Content-Type to text/plain.
                    this.AddOrUpdateAutoHeader("Content-Type", "text/plain");
                }
            }
            catch (System.Exception ex)
            {
                MessageBoxHelper.ShowError(_parentWindow, ex);
            }
        }

        private void OnHeaderCellActivating(object sender, CurrentCellActivatingEventArgs args)
        {
            try
            {
                // Grid row indices are one higher than table indices here: grid row 1 maps to
                // table row 0. Rows past the table's end, such as the add-new row, are left
                // editable.
                var notExisting = args.CurrentRowColumnIndex.RowIndex > this._headersTable.Rows.Count;
                if (notExisting)
                {
                    return;
                }

                var userEditable = UserEditableHeader.Full;
                try
                {
                    // If the mode cannot be read, the row keeps the Full default and stays
                    // editable.
                    userEditable = (UserEditableHeader)this._headersTable.Rows[args.CurrentRowColumnIndex.RowIndex - 1].ItemArray[2];
                }
                catch
                {
                }

                // It's not editable anyway, cancel it.
                if (args.CurrentRowColumnIndex.ColumnIndex == 1 && userEditable != UserEditableHeader.Full)
                {
                    args.Cancel = true;
                    return;
                }

                if (args.CurrentRowColumnIndex.ColumnIndex == 2 && userEditable == UserEditableHeader.None)
                {
                    args.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(_parentWindow, ex);
            }
        }

        private void OnHeaderCellEndEdit(object sender, CurrentCellEndEditEventArgs args)
        {
            try
            {
                // When the last table row has no key after editing, the pending new row is
                // cancelled and the selection cleared, so keyless headers do not remain.
                var lastRow = this._headersTable.Rows[this._headersTable.Rows.Count - 1]?.ItemArray;
                if (lastRow == null || string.IsNullOrWhiteSpace(lastRow[0] as string))
                {
                    HeadersDataGrid.GetAddNewRowController().CancelAddNew();
                    HeadersDataGrid.ClearSelections(false);
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(_parentWindow, ex);
            }
        }

        private void OnHeadersGridLostFocus(object sender, RoutedEventArgs args)
        {
            try
            {
                if (!(sender is SfDataGrid grid))
                {
                    return;
                }

                // Runs only when focus has left the grid and its children entirely. It commits an
                // ordinary edit first, then finishes the cell editor and commits a pending new
                // row, so values typed just before clicking elsewhere reach the table.
                if (!grid.IsKeyboardFocusWithin)
                {
                    //commit editing
                    if (grid.View != null && grid.View.CurrentEditItem != null && !grid.View.IsAddingNew)
                    {
                        grid.View.CommitEdit();
                    }

                    //commit new row
                    if (grid.View != null && grid.View.IsAddingNew)
                    {
                        if (grid.SelectionController.CurrentCellManager.CurrentCell.IsEditing)
                        {
                            grid.SelectionController.CurrentCellManager.EndEdit();
                        }

                        grid.GetAddNewRowController().CommitAddNew();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(_parentWindow, ex);
            }
        }

        private void OnDeletingHeader(object sender, RecordDeletingEventArgs args)
        {
            try
            {
                // The grid's deletion list is replaced by a filtered copy that holds only rows in
                // Full mode. Selecting Host together with a user header therefore deletes only the
                // user header.
                var rows = ((List<object>)args.Items).Cast<DataRowView>();

                var itemsToRemove = new List<object>();

                foreach (var row in rows)
                {
                    var userEditable = UserEditableHeader.Full;

                    if (row.Row.ItemArray[2] != null)
                    {
                        userEditable = (UserEditableHeader)row.Row.ItemArray[2];
                    }

                    // Only fully user editable headers can be deleted.
                    if (userEditable == UserEditableHeader.Full)
                    {
                        itemsToRemove.Add(row);
                    }
                }

                args.Items = itemsToRemove;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(_parentWindow, ex);
            }
        }

        private void OnHeaderCellValidating(object sender, CurrentCellValidatingEventArgs args)
        {
            try
            {
                // Builds the list of non-empty keys first; the checks below use it only when the
                // Key column is edited.
                var newKeyValue = args.NewValue as string;
                var oldKeyValue = args.OldValue as string;

                var headerKeys = new List<string>();
                foreach (var row in this._headersTable.Rows.Cast<System.Data.DataRow>())
                {
                    var key = row.ItemArray[0] as string;
                    if (!string.IsNullOrEmpty(key))
                    {
                        headerKeys.Add(key);
                    }
                }

                if (!args.Column.MappingName.Equals("Key", StringComparison.InvariantCulture))
                {
                    args.IsValid = true;
                }
                else if (!string.IsNullOrWhiteSpace(oldKeyValue) && newKeyValue.Equals(oldKeyValue, StringComparison.InvariantCulture))
                {
                    args.IsValid = true;
                }
                else if (headerKeys.Contains(newKeyValue))
                {
                    MessageBoxHelper.ShowWarning(_parentWindow, ResourcesHelper.GetValue("ResourceSelector_ThisHeaderNameIsAlreadySpecified_"));
                    args.IsValid = false;
                }
                // Check if there is a Content header set up but request has method GET.
                // Content headers will only be written, if they are allowed - this only happens if the method is NOT GET or DELETE
                else if (headerKeys.FirstOrDefault(k => k.ToUpperInvariant().Contains("CONTENT-")) != null
                    && (HttpMethod)this.MethodComboBox.SelectedItem == HttpMethod.Get)
                {
                    MessageBoxHelper.ShowWarning(
                        _parentWindow, ResourcesHelper.GetValue("ResourceSelector_ContentHeadersWillOnlyBeSent_IfContentIsAllowed_ThisIsNotTru")
                    );
                    args.IsValid = true;
                }
                else
                {
                    args.IsValid = true;
                }
            }
            catch (Exception ex)
            {
                // An exception during validation rejects the value as well as reporting the error.
                MessageBoxHelper.ShowError(_parentWindow, ex);
                args.IsValid = false;
            }
        }

        /// <summary>
        /// A new row is kept only when its key cell holds a non-empty string. Otherwise the open
        /// cell edit is ended and the add-new operation cancelled, so an empty header line never
        /// enters the table.
        /// </summary>
        private void HeadersDataGrid_OnRowValidating(object sender, RowValidatingEventArgs args)
        {
            if (this.HeadersDataGrid.IsAddNewIndex(args.RowIndex))
            {
                var header = (args.RowData as System.Data.DataRowView)?.Row.ItemArray[0];
                if (header != null && !string.IsNullOrEmpty(header as string))
                {
                    return;
                }

                if (HeadersDataGrid.SelectionController.CurrentCellManager.CurrentCell.IsEditing)
                {
                    HeadersDataGrid.SelectionController.CurrentCellManager.EndEdit(true);
                }

                this.HeadersDataGrid.GetGridModel().AddNewRowController.CancelAddNew();
            }
        }


        /// <summary>
        /// _authenticated is false only when the network share source is active and the user name
        /// is empty. Any other source type, or any non-empty name, sets it to true. The URL rule is
        /// then recomputed, which also requires more than a bare scheme in BasePath.
        /// </summary>
        private void OnUsernameChanged(object sender, TextChangedEventArgs args)
        {
            if (sender is TextBox textbox)
            {
                if (SourceTypeCombo.SelectedItem is FileSourceType type)
                {
                    if (type == FileSourceType.NetworkShareFileDirect && string.IsNullOrEmpty(textbox.Text))
                    {
                        _authenticated = false;
                    }
                    else
                    {
                        _authenticated = true;
                    }
                }
                else
                {
                    _authenticated = true;
                }
            }

            this.UpdateDataLoadableStatus();
        }

        /// <summary>
        /// Set the field contents from resource object.
        /// </summary>
        /// <param name="resource"></param>
        public void ResourceToForm(ResourceInfo resource)
        {
            try
            {
                switch (resource)
                {
                    case UrlResourceInfo urlResource:
                        this.SourceTypeCombo.SelectedItem = FileSourceType.URL;

                        this.PathTextBox.Text = urlResource.UrlPath;
                        this.MethodComboBox.SelectedItem = urlResource.HttpMethod;
                        this.BodySyntaxEditor.SetText(urlResource.Body);

                        foreach (var (key, (headerValue, editableMode)) in urlResource.Headers)
                        {
                            // Headers can be auto or user specified
                            if (editableMode == UserEditableHeader.Full)
                            {
                                // Removing first avoids the unique-key constraint on Key. A row
                                // added with two values gets IsEnabled from the column default
                                // Full.
                                this.RemoveHeader(key);
                                this._headersTable.Rows.Add(key, headerValue);
                            }
                            else
                            {
                                this.AddOrUpdateAutoHeader(key, headerValue);
                            }

                            // The Accept value is captured so that OnEditHeadersBodyButtonClick
                            // can re-insert it later.
                            if (key == "Accept")
                            {
                                _acceptHeader = headerValue;
                            }
                        }
                        // The headers and body tabs open straight away only when the resource
                        // differs from the plain defaults (see ShowHeadersBodyEdit); otherwise the
                        // edit button stays.
                        if (this.ShowHeadersBodyEdit(urlResource))
                        {
                            EditHeaderBodyButton.Visibility = Visibility.Hidden;
                            this.RequestTabs.Visibility = Visibility.Visible;
                        }
                        break;
                    case NetworkShareFileDirectResourceInfo networkShareDirect:
                        this.SourceTypeCombo.SelectedItem = FileSourceType.NetworkShareFileDirect;
                        this.NetworkShareFilePathTextBox.Text = networkShareDirect.FilePath;
                        break;
                    case FileResourceInfo file:
                        this.SourceTypeCombo.SelectedItem = FileSourceType.File;
                        this.FilePathTextBox.Text = file.Path;
                        // The loaded file resource is kept as is, because FormToResource returns
                        // that same object for the File type.
                        this._globalFileResource = file;
                        break;
                    case HubResourceInfo obdenixHubResource:
                        this.SourceTypeCombo.SelectedItem = FileSourceType.Hub;
                        this.HubPathTextBox.Text = obdenixHubResource.FullPath;
                        break;
                    case MicrosoftGraphResourceInfo office:
                        this.SourceTypeCombo.SelectedItem = FileSourceType.Office365;
                        this.CloudResourceIdentifier = office.CloudResourceIndentifier;
                        this.OfficePathTextBox.Text = office.FileName;
                        break;
                    case SharePointResourceInfo sharePoint:
                        this.SourceTypeCombo.SelectedItem = FileSourceType.Office365;
                        this.CloudResourceIdentifier = sharePoint.CloudResourceIndentifier;
                        this.OfficePathTextBox.Text = sharePoint.FileName;
                        break;
                    case OneDriveResourceInfo oneDrive:
                        this.SourceTypeCombo.SelectedItem = FileSourceType.Office365;
                        this.CloudResourceIdentifier = oneDrive.CloudResourceIndentifier;
                        this.OfficePathTextBox.Text = oneDrive.FileName;
                        break;
                    default:
                        break;
                }
            }
            catch (System.Exception ex)
            {
                MessageBoxHelper.ShowError(_parentWindow, ex);
            }
        }

        /// <summary>
        /// Get the create the resource object from all fields.
        /// </summary>
        /// <returns></returns>
        public ResourceInfo FormToResource()
        {
            FileSourceType resourceType = (FileSourceType)this.SourceTypeCombo.SelectedItem;

            switch (resourceType)
            {
                case FileSourceType.URL:
                    var baseUrl = this.BaseUrlTextBox?.Text ?? string.Empty;
                    var path = this.PathTextBox?.Text ?? string.Empty;
                    var body = this.BodySyntaxEditor?.Code ?? string.Empty;
                    // Falls back to GET only when the combo is missing or has no selection.
                    var method = (HttpMethod)this.MethodComboBox?.SelectedItem ?? HttpMethod.Get;

                    // Keys are compared ignoring case, so two rows whose keys differ only in case
                    // make Add throw.
                    var headersDict = new Dictionary<string, Tuple<string, UserEditableHeader>>(StringComparer.InvariantCultureIgnoreCase);
                    foreach (DataRow row in this._headersTable.Rows)
                    {
                        try
                        {
                            // Rows with a blank key are skipped. A throw here, such as a duplicate
                            // key or an IsEnabled cell that cannot be cast, shows one error and
                            // ends the loop, so that row and every later row are left out of the
                            // resource.
                            if (!string.IsNullOrWhiteSpace((string)row.ItemArray[0]))
                            {
                                headersDict.Add((string)row.ItemArray[0], new Tuple<string, UserEditableHeader>(row.ItemArray[1] as string ?? string.Empty, (UserEditableHeader)row.ItemArray[2]));
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBoxHelper.ShowError(_parentWindow, ResourcesHelper.GetValue("ResourceSelector_CouldNotAddHeaders_"), ex);
                            break;
                        }
                    }

                    var webAuth = this.Authenticator.FormToWebAuth();
                    // The existing URL connection is reused so that its Id and other settings
                    // survive. Host and authentication are overwritten from the form.
                    if (InnerConnection is not UrlResourceConnectionInfo)
                    {
                        InnerConnection = new UrlResourceConnectionInfo();
                    }

                    var innerConnection = (UrlResourceConnectionInfo)InnerConnection;
                    innerConnection.Host = baseUrl;
                    innerConnection.Authentication = webAuth;

                    return new UrlResourceInfo()
                    {
                        ID = string.Empty,
                        UrlPath = path,
                        HttpMethod = method,
                        Headers = headersDict,
                        Body = body,
                        Connection = innerConnection
                    };

                case FileSourceType.NetworkShareFileDirect:
                    var networkSharePath = this.NetworkShareFilePathTextBox.Text;
                    var username = this.NetworkShareUserNameTextBox.Text;
                    var password = this.NetworkSharePasswordTextBox.Password;
                    // InnerConnection must already be a network share connection, which the
                    // selection handler ensures when the type is chosen. The credentials are
                    // stored even when the user-name check below then returns null.
                    var networkConnection = (NetworkShareFileDirectResourceConnectionInfo)InnerConnection;

                    networkConnection.UserName = username;
                    networkConnection.Password = password;

                    if (username.IsNullOrWhiteSpace())
                    {
                        MessageBoxHelper.ShowError(_parentWindow, ResourcesHelper.GetValue("ResourceSelector_UsernameIsRequiredToConnectToANetworkShareFile_"));
                        return null;
                    }

                    return new NetworkShareFileDirectResourceInfo()
                    {
                        ID = string.Empty,
                        FilePath = networkSharePath,
                        Connection = networkConnection
                    };

                case FileSourceType.File:
                    return _globalFileResource;

                case FileSourceType.Office365:
                    // Any non-Graph connection is replaced by an empty Graph connection. Path
                    // takes the displayed file name and CloudResourceIndentifier the stored
                    // identifier.
                    if (InnerConnection is not MicrosoftGraphConnectionInfo)
                    {
                        InnerConnection = new MicrosoftGraphConnectionInfo();
                    }

                    var officeConnection = (MicrosoftGraphConnectionInfo)InnerConnection;
                    var singleFilePath = this.OfficePathTextBox.Text;
                    return new MicrosoftGraphResourceInfo()
                    {
                        ID = string.Empty,
                        Path = singleFilePath,
                        CloudResourceIndentifier = CloudResourceIdentifier,
                        Connection = officeConnection
                    };

                // Hub resources carry only the path and no connection.
                case FileSourceType.Hub:
                    return new HubResourceInfo()
                    {
                        ID = string.Empty,
                        FullPath = this.HubPathTextBox.Text
                    };

                default:
                    return null;
            }
        }

        private FileResourceInfo _globalFileResource;

        private void OnFileButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // The dialog is filtered by ResourceTypes and the file resource type. A cancelled
                // dialog leaves everything unchanged, and a non-file result is reported as an
                // error.
                var dialog = new SelectResourceDialog(this.ResourceTypes, typeof(FileResourceInfo))
                {
                    Owner = _parentWindow,

                };

                var result = dialog.ShowDialog();

                if (!result.GetValueOrDefault())
                {
                    return;
                }


                if (dialog.Resource is FileResourceInfo fileResource)
                {
                    _globalFileResource = fileResource;
                    FilePathTextBox.Text = _globalFileResource.Path;
                    // Setting BasePath lets listeners see that a file is now chosen, because
                    // GetIsFileSelected checks BasePath for File.
                    BasePath = _globalFileResource.Path;
                }
                else
                {
                    MessageBoxHelper.ShowError(_parentWindow, "Only file resources can be selected.");
                }
            });
        }

        private void OnHubButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // A hub URL must be configured first.
                if (MainWindow.Current.ViewModel.Package.ObdenixHubInfo.HubUrl.IsNullOrEmpty())
                {
                    MessageBoxHelper.ShowError(MainWindow.Current, string.Format(ResourcesHelper.GetValue("_General_NoHubConnectionSet"), "1.22.0.0"));
                    return;
                }

                //hack for old projects
                if (MainWindow.Current.ViewModel.Package.ObdenixHubInfo.Version == new ProductVersion(1,0,0,0,0))
                {
                    MainWindow.Current.ViewModel.Package.ObdenixHubInfo.Version = new ProductVersion(
                        ObdenixHUBHelper.GetHubVersionAsync(MainWindow.Current.ViewModel.Package.ObdenixHubInfo.HubUrl,
                            MainWindow.Current.ViewModel.Package.ObdenixHubInfo.UserGroupKey, CancellationToken.None).Result);
                }

                // The hub browsing dialog opens only for hub versions above 1.21.3.0.0; older hubs
                // get a version error instead. On OK with a resource, only the path box is
                // updated.
                if (MainWindow.Current.ViewModel.Package.ObdenixHubInfo.Version.GreaterThan(new ProductVersion(1, 21, 3, 0, 0)))
                {
                    var dlg = new ObdenixHubResourceDialog(true, false, null, false)
                    {
                        Owner = _parentWindow
                    };

                    var res = dlg.ShowDialog();

                    if (res.GetValueOrDefault() && dlg.Resource != null)
                    {
                        HubPathTextBox.Text = dlg.Resource.FullPath;
                    }
                }
                else
                {
                    MessageBoxHelper.ShowError(MainWindow.Current, string.Format(ResourcesHelper.GetValue("_General_ObdenixHubVersion"), "1.22.0.0"));
                }
            });
        }

        /// <summary>
        /// Shows the MS graph config dialog, to safe the current access token
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOfficeAuthorizeButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                MicrosoftGraphResourceConnectionDialog resourceConnectionDialog;

                if (this.InnerConnection != null && this.InnerConnection is MicrosoftGraphConnectionInfo info)
                {
                    resourceConnectionDialog = new MicrosoftGraphResourceConnectionDialog(info) { Owner = Window.GetWindow(this) };
                }
                else if (this.InnerConnection != null && this.InnerConnection is SharePointResourceConnectionInfo)
                {
                    resourceConnectionDialog = new MicrosoftGraphResourceConnectionDialog(MicrosoftGraphDatasourceType.MicrosoftSharepointLists)
                    { Owner = Window.GetWindow(this) };
                }
                else if (this.InnerConnection != null && this.InnerConnection is OneDriveResourceConnectionInfo)
                {
                    resourceConnectionDialog = new MicrosoftGraphResourceConnectionDialog(MicrosoftGraphDatasourceType.MicrosoftOneDrive)
                    { Owner = Window.GetWindow(this) };
                }
                else
                {
                    resourceConnectionDialog = new MicrosoftGraphResourceConnectionDialog() { Owner = Window.GetWindow(this) };
                }

                if (resourceConnectionDialog.ShowDialog().GetValueOrDefault())
                {
                    var newConnectionInfo = resourceConnectionDialog.InnerConnection as MicrosoftGraphConnectionInfo;
                    this.InnerConnection = newConnectionInfo;

                    this.UpdateOfficeAuthorizationText();
                }
            });
        }

        /// <summary>
        /// Shows the select resource dialog, if there is already a MS Graph access token saved the dialog will already be loaded with files, else the config dialog is shown first
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOfficeButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (this.InnerConnection is MicrosoftGraphConnectionInfo connectionInfo
                    && !string.IsNullOrEmpty(connectionInfo.AuthToken))
                {
                    //if the ms graph connection url have been set, the select resource dialog opens dirctly
                    if (connectionInfo.DatasourceType is MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary or MicrosoftGraphDatasourceType.MicrosoftOneDrive)
                    {
                        this.OpenSelectMicrosoftGraphResourceDialog(connectionInfo);
                    }
                    //if the connection url has not been set yer, the ms graph connection dialog shows up first, to configure it
                    else
                    {
                        //show up the ms graph connection dialog, so the user can select a specific user
                        var selectMicrosoftResourceDatasetConnectionDialog = new MicrosoftGraphResourceConnectionDialog(connectionInfo)
                        { Owner = Window.GetWindow(this) };

                        if (selectMicrosoftResourceDatasetConnectionDialog.ShowDialog().GetValueOrDefault())
                        {
                            connectionInfo = selectMicrosoftResourceDatasetConnectionDialog.InnerConnection as MicrosoftGraphConnectionInfo;

                            if (connectionInfo != null)
                            {
                                //then show the select resource dialog
                                this.OpenSelectMicrosoftGraphResourceDialog(connectionInfo);
                            }
                        }
                    }
                }
                else
                {
                    //show the ms graph connection dialog first, to let the user configure a microsoft account 
                    var type = InnerConnection switch
                    {
                        SharePointResourceConnectionInfo => (MicrosoftGraphDatasourceType?)MicrosoftGraphDatasourceType.MicrosoftSharepointLists,
                        OneDriveResourceConnectionInfo => MicrosoftGraphDatasourceType.MicrosoftOneDrive,
                        _ => null
                    };
                    var dlg = type == null ? new MicrosoftGraphResourceConnectionDialog()
                        { Owner = Window.GetWindow(this) } : new MicrosoftGraphResourceConnectionDialog(type.Value)
                        {Owner = Window.GetWindow(this)};
                    if (dlg.ShowDialog().GetValueOrDefault())
                    {
                        //then show the select resource dialog
                        connectionInfo = dlg.InnerConnection as MicrosoftGraphConnectionInfo;
                        if (connectionInfo != null)
                        {
                            this.OpenSelectMicrosoftGraphResourceDialog(connectionInfo);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Opens the file selector for the connection's datasource type. On OK it stores the
        /// display name and identifier (which raises ValueChanged), makes this connection the
        /// current one and refreshes the authorize label; on cancel nothing changes.
        /// </summary>
        private void OpenSelectMicrosoftGraphResourceDialog(MicrosoftGraphConnectionInfo connectionInfo)
        {
            var selectMicrosoftGraphResourceDatasetDialog = new SelectMicrosoftGraphResourceDialog(connectionInfo, connectionInfo.DatasourceType,
                false, null)
            { Owner = Window.GetWindow(this) };

            if (selectMicrosoftGraphResourceDatasetDialog.ShowDialog().GetValueOrDefault())
            {
                this.OfficePathTextBox.Text = selectMicrosoftGraphResourceDatasetDialog.DisplayName;
                this.CloudResourceIdentifier = selectMicrosoftGraphResourceDatasetDialog.FileIdentifier;
                this.InnerConnection = connectionInfo;

                this.UpdateOfficeAuthorizationText();
            }
        }

        /// <summary>
        /// Passes wheel scrolling to the parent so that the outer view scrolls. For the headers
        /// grid this happens only while the table has fewer than 4 rows; for the script editor it
        /// always happens. The original event is marked handled, and a copy with the same device,
        /// time and delta is raised on the parent, found as the Panel parent and otherwise as the
        /// Control parent. For example a grid with 3 rows forwards the wheel, and one with 4 rows
        /// scrolls itself.
        /// </summary>
        private void HandoverMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            try
            {
                if (!e.Handled &&
                    ((sender is SfDataGrid && _headersTable.Rows.Count < 4) || sender is SfSyntaxScriptEditor))
                {
                    e.Handled = true;

                    var eventArg = new System.Windows.Input.MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                    eventArg.RoutedEvent = UIElement.MouseWheelEvent;
                    eventArg.Source = sender;

                    var parent = ((FrameworkElement)((sender as Panel))?.Parent) as UIElement ?? ((FrameworkElement)((sender as Control))?.Parent) as UIElement;
                    parent.RaiseEvent(eventArg);
                }
            }
            // Parent may be null. Ignore this error.
            catch
            {
            }
        }

        /// <summary>
        /// Re-inserts Accept with the stored value, when there is one, before revealing the tabs.
        /// AddOrUpdateAutoHeader places it after the automatic None and Value rows.
        /// </summary>
        private void OnEditHeadersBodyButtonClick(object sender, RoutedEventArgs args)
        {
            if (!string.IsNullOrEmpty(this._acceptHeader))
            {
                this.AddOrUpdateAutoHeader("Accept", _acceptHeader);
            }

            this.EditHeaderBodyButton.Visibility = Visibility.Hidden;
            this.RequestTabs.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Validates the file selection. E.g. the file selection box must not be empty when file was chosen.
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool Validate(out string errorMessage)
        {
            FileSourceType selectedType = (FileSourceType)this.SourceTypeCombo.SelectedItem;
            errorMessage = string.Empty;

            switch (selectedType)
            {
                case FileSourceType.File:
                    TextBox filePath = this.FilePathTextBox;
                    if (filePath != null && string.IsNullOrEmpty(filePath.Text))
                    {
                        errorMessage = ResourcesHelper.GetValue("_General_PleaseSelectAFile_");
                        return false;
                    }
                    break;
                case FileSourceType.NetworkShareFileDirect:
                    var networkSharePath = this.NetworkShareFilePathTextBox?.Text;
                    var username = this.NetworkShareUserNameTextBox?.Text;
                    var password = this.NetworkSharePasswordTextBox?.Password;

                    if (string.IsNullOrEmpty(username))
                    {
                        errorMessage = ResourcesHelper.GetValue("ResourceSelector_TheUsernameIsEmpty_OnTheBoxTheLoadingOfDataWillNotBePossible");
                        return false;
                    }

                    if (string.IsNullOrEmpty(networkSharePath))
                    {
                        errorMessage = ResourcesHelper.GetValue("ResourceSelector_PleaseEnterAValidFilepath_");
                        return false;
                    }

                    break;
                case FileSourceType.Office365:
                    if (string.IsNullOrEmpty(this.OfficePathTextBox.Text))
                    {
                        errorMessage = ResourcesHelper.GetValue("_General_PleaseSelectAFileFirst_");
                        return false;
                    }

                    break;

                case FileSourceType.URL:
                    var baseUrlTb = this.BaseUrlTextBox;
                    var pathTb = this.PathTextBox;
                    if (baseUrlTb != null && pathTb != null)
                    {
                        var baseUrlText = ScriptHelper.ContainsCode(baseUrlTb.Text)
                            ? ScriptHelper.EvalText(baseUrlTb.Text, null, true)
                            : baseUrlTb.Text;

                        var pathText = ScriptHelper.ContainsCode(pathTb.Text)
                            ? ScriptHelper.EvalText(pathTb.Text, null, true)
                            : pathTb.Text;
                        var url = baseUrlText + pathText;

                        if (string.IsNullOrEmpty(url) || !Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute))
                        {
                            errorMessage = ResourcesHelper.GetValue("ResourceSelector_PleaseEnterAValidURL_");
                            return false;
                        }
                    }

                    break;
            }

            return true;
        }

        #region Item Property Methods

        /// <summary>
        /// Load a connection object into visual fields.
        /// </summary>
        public void LoadConnection()
        {
            switch (this.InnerConnection)
            {
                case UrlResourceConnectionInfo urlResourceConnectionInfo:
                    this.BaseUrlTextBox.Text = urlResourceConnectionInfo.Host ?? DefaultScheme;

                    if (urlResourceConnectionInfo.Authentication != null)
                    {
                        this.Authenticator.WebAuthToForm(urlResourceConnectionInfo.Authentication);
                        SourceTypeCombo.SelectedItem = FileSourceType.URL;
                    }

                    break;
                case NetworkShareFileDirectResourceConnectionInfo networkShareFileDirectResourceConnectionInfo:
                    this.NetworkShareUserNameTextBox.Text = networkShareFileDirectResourceConnectionInfo.UserName;
                    this.NetworkSharePasswordTextBox.Password = networkShareFileDirectResourceConnectionInfo.Password;
                    SourceTypeCombo.SelectedItem = FileSourceType.NetworkShareFileDirect;
                    break;
                case MicrosoftGraphConnectionInfo microsoftGraphConnectionInfo:
                    this._authToken = microsoftGraphConnectionInfo.AuthToken;
                    this.UpdateOfficeAuthorizationText();

                    SourceTypeCombo.SelectedItem = FileSourceType.Office365;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only a Graph connection changes the label: it reads "edit authorization" when a token is
        /// present and "not authorized" otherwise. For any other connection the label keeps its
        /// text.
        /// </summary>
        private void UpdateOfficeAuthorizationText()
        {
            if (this.InnerConnection is MicrosoftGraphConnectionInfo connectionInfo)
            {
                if (!connectionInfo.AuthToken.IsNullOrEmpty())
                {
                    this.OfficeAuthorize.Content = this._authorizedText;
                }
                else
                {
                    this.OfficeAuthorize.Content = this._notAuthorizedText;
                }
            }
        }

        /// <summary>
        /// Split url into base url parts and path parts.
        /// </summary>
        /// <returns></returns>
        private string[] SplitUrl(bool appendPath)
        {
            try
            {
                var urlStartsWithScriptCode = ScriptHelper.ContainsCode(this.BaseUrlTextBox.Text);
                var pathStartsWithScriptCode = ScriptHelper.ContainsCode(this.PathTextBox.Text);

                // skip if both vaules are something dynamic
                if (urlStartsWithScriptCode && pathStartsWithScriptCode)
                {
                    return null;
                }

                // initial values
                var absoluteUrl = string.Empty;

                if (!urlStartsWithScriptCode)
                {
                    absoluteUrl = this.BaseUrlTextBox.Text;
                }

                appendPath = appendPath || !absoluteUrl.Replace("//", string.Empty).Contains('/');

                if (!pathStartsWithScriptCode && appendPath)
                {
                    absoluteUrl += this.PathTextBox.Text.First().Equals('/') ? this.PathTextBox.Text : @"/" + this.PathTextBox.Text;
                }

                absoluteUrl = absoluteUrl.Replace('\\', '/');

                if (!absoluteUrl.Contains(@"://"))
                {
                    absoluteUrl = DefaultScheme + absoluteUrl;
                }

                var uri = new Uri(absoluteUrl);
                var scheme = string.IsNullOrEmpty(uri.Scheme) ? DefaultScheme : uri.Scheme + @"://";
                var host = uri.Host ?? string.Empty;

                var port = uri.Port;
                // hack to determine user not port, otherwise port will alway include default port 80/443dependent on scheme type
                var definedPort = (uri.Scheme.Equals("http", StringComparison.InvariantCultureIgnoreCase) && uri.Port == 80)
                    || (uri.Scheme.Equals("https", StringComparison.InvariantCultureIgnoreCase) && uri.Port == 443)
                        ? string.Empty : $":{port.ToString()}";

                // Slashes are trimmed and exactly one leading slash is put back, so both "/api/"
                // and "api" become "/api", and an empty path becomes "/".
                var path = @"/" + uri.PathAndQuery.Trim('/');

                return new[] { scheme, host + definedPort, pathStartsWithScriptCode ? this.PathTextBox.Text : path };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true when a resource needs the headers and body tabs shown. That is the case
        /// when a non-GET method has no Content-Type or one other than text/plain (ignoring case),
        /// or when any default header is missing or has another value. Extra user headers alone do
        /// not count. For example a POST with Content-Type application/json returns true, and a GET
        /// that has all default headers unchanged returns false.
        /// </summary>
        private bool ShowHeadersBodyEdit(UrlResourceInfo resource)
        {
            if (resource.HttpMethod != HttpMethod.Get)
            {
                if(!resource.Headers.ContainsKey("Content-Type") || !resource.Headers["Content-Type"].Item1.Equals("text/plain", StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }

            foreach (var pair in UrlResourceInfo.DefaultHeaders)
            {
                if (!resource.Headers.ContainsKey(pair.Key)
                    || !resource.Headers[pair.Key].Item1.Equals(pair.Value, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the first row whose key equals the name exactly, including case. Nothing happens
        /// when no such row exists.
        /// </summary>
        private void RemoveHeader(string headerName)
        {
            var row = this._headersTable.Rows.Cast<System.Data.DataRow>().FirstOrDefault(r => r.ItemArray[0].Equals(headerName));
            if (row != null)
            {
                this._headersTable.Rows.Remove(row);
            }
        }

        /// <summary>
        /// Adds an automatically handled header or updates it, keeping the automatic headers in front of the user defined ones.
        /// </summary>
        /// <param name="headerName"></param>
        /// <param name="value"></param>
        private void AddOrUpdateAutoHeader(string headerName, string value = "")
        {
            var newRow = this._headersTable.NewRow();

            newRow.ItemArray = new object[]
            {
                this._autoAuthHeaders[headerName].ItemArray[0],
                this._autoAuthHeaders[headerName].ItemArray[1],
                this._autoAuthHeaders[headerName].ItemArray[2]
            };

            // For example, with Host and Connection (None) and then Content-Type (Value) in the
            // table, Authorization is counted in after the two None rows and lands at index 2,
            // before Content-Type.
            if ((UserEditableHeader)newRow.ItemArray[2] == UserEditableHeader.None)
            {
                this.RemoveHeader(headerName);

                // Find first not nonedit... and insert(idx)
                var dropIdx = 0;
                foreach (System.Data.DataRow row in this._headersTable.Rows.Cast<System.Data.DataRow>())
                {
                    if ((UserEditableHeader)row.ItemArray[2] != UserEditableHeader.None)
                    {
                        break;
                    }

                    ++dropIdx;
                }

                this._headersTable.Rows.InsertAt(newRow, dropIdx);
            }
            else if ((UserEditableHeader)newRow.ItemArray[2] == UserEditableHeader.Value)
            {
                var existing = this._headersTable.Rows.Cast<System.Data.DataRow>().FirstOrDefault(r => r.ItemArray[0].Equals(headerName)); ;
                // A non-empty value argument wins; otherwise an existing string value is kept, so
                // re-adding Content-Type with "" preserves a value set earlier. When neither
                // exists the template value is used.
                if (!string.IsNullOrEmpty(value) || (existing != null && existing.ItemArray[1] is string))
                {
                    newRow.ItemArray = new object[]
                    {
                        this._autoAuthHeaders[headerName].ItemArray[0],
                        !string.IsNullOrEmpty(value) ? value : existing.ItemArray[1],
                        UserEditableHeader.Value
                    };
                }

                this.RemoveHeader(headerName);

                // Find first not nonedit... and insert(idx)
                var dropIdx = 0;
                // Counts all None and Value rows before the first user row. With Host, Connection
                // and Content-Length in front, Content-Type is inserted at index 3.
                foreach (System.Data.DataRow row in this._headersTable.Rows.Cast<System.Data.DataRow>())
                {
                    if ((UserEditableHeader)row.ItemArray[2] != UserEditableHeader.None && (UserEditableHeader)row.ItemArray[2] != UserEditableHeader.Value)
                    {
                        break;
                    }

                    ++dropIdx;
                }

                this._headersTable.Rows.InsertAt(newRow, dropIdx);
            }
            else if (headerName == "Accept")
            {
                // Accept keeps mode Full, so it stays deletable and editable, but it is still
                // placed directly after the automatic rows and not at the end.
                var existing = this._headersTable.Rows.Cast<System.Data.DataRow>().FirstOrDefault(r => r.ItemArray[0].Equals(headerName));
                if (!string.IsNullOrEmpty(value) || (existing != null && existing.ItemArray[1] is string))
                {
                    newRow.ItemArray = new object[]
                    {
                        this._autoAuthHeaders[headerName].ItemArray[0],
                        !string.IsNullOrEmpty(value) ? value : existing.ItemArray[1],
                        UserEditableHeader.Full
                    };
                }

                this.RemoveHeader(headerName);

                // Find first not nonedit... and insert(idx)
                var dropIdx = 0;
                foreach (System.Data.DataRow row in this._headersTable.Rows.Cast<System.Data.DataRow>())
                {
                    if ((UserEditableHeader)row.ItemArray[2] != UserEditableHeader.None && (UserEditableHeader)row.ItemArray[2] != UserEditableHeader.Value)
                    {
                        break;
                    }

                    ++dropIdx;
                }

                this._headersTable.Rows.InsertAt(newRow, dropIdx);
            }
            else
            {
                this._headersTable.Rows.Add(newRow);
            }
        }
        #endregion
    }
}
