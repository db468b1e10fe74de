/*
 * Shows a modal dialog for picking a resource from the project package's resource tree, or for
 * adding a new resource from one of several sources and picking it at once. The constructors store
 * the allowed type flags and an optional concrete resource class, then build the add-resource
 * menu. OnLoaded fills the tree, and the tree is rebuilt through SetItemSourceForTreeView after
 * each filter change or addition. A pick ends with Resource set and DialogResult true: OK and
 * double-click look up the selected leaf's Data in the package resources, while the add paths take
 * Resource from what they added.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using Obdenix.Designer.Views.ConnectionManager;

namespace Obdenix.Designer
{
    /// <summary>
    ///     Interaction logic for SelectResourceDialog.xaml
    /// </summary>
    public partial class SelectResourceDialog
    {
        /// <summary>
        /// Allowed resource type flags, tested with HasFlag against each resource's Type. Unknown
        /// is replaced by Image before it is stored here.
        /// </summary>
        private readonly ResourceInfoTypes _types;
        /// <summary>
        /// Concrete resource class to restrict to, set only by the internal constructor. When set,
        /// the tree keeps only resources whose runtime type equals it exactly, so subclasses are
        /// excluded. The add menu then offers only the matching source.
        /// </summary>
        private readonly Type _sourceType;
        
        /// <summary>
        /// When true, the tree filter accepts every resource and skips both the flag test and the
        /// class test. It also widens the local file dialog filter.
        /// </summary>
        private bool _showAllResources;
        /// <summary>
        /// Stays false until construction finishes, so OnShowAllResourcesCheckBoxChanged ignores
        /// any event raised while the constructor sets IsChecked.
        /// </summary>
        private bool _initialized;
        
        /// <summary>
        /// Stays null until a selection or an addition succeeds. The caller reads it after
        /// ShowDialog returns true.
        /// </summary>
        internal ResourceInfo Resource { get; private set; }

        /// <summary>
        /// With no source class, all seven add-menu items are created and the tree is filtered by
        /// type flags alone.
        /// </summary>
        public SelectResourceDialog(ResourceInfoTypes type)
        {
            _initialized = false;
            InitializeComponent();

            // Unknown (no type) is treated as Image, so a caller passing no type still gets a filtered tree and
            // file filter.
            if (type == ResourceInfoTypes.Unknown) type = ResourceInfoTypes.Image;
            _showAllResources = false;
            // For All, the checkbox is forced on and disabled, so the user cannot narrow the list.
            if (type == ResourceInfoTypes.All)
            {
                _showAllResources = true;
                ShowAllResourcesCheckBox.IsEnabled = false;
            }

            ShowAllResourcesCheckBox.IsChecked = _showAllResources;

            _types = type;
            CreateMenuItems();

            _initialized = true;
        }
        
        /// <summary>
        /// Does the same steps as the public constructor and also records the source class. That
        /// class must be assigned before CreateMenuItems, because the menu depends on it.
        /// </summary>
        internal SelectResourceDialog(ResourceInfoTypes type, Type sourceType)
        {
            _initialized = false;
            InitializeComponent();

            if (type == ResourceInfoTypes.Unknown) type = ResourceInfoTypes.Image;
            _showAllResources = false;
            if (type == ResourceInfoTypes.All)
            {
                _showAllResources = true;
                ShowAllResourcesCheckBox.IsEnabled = false;
            }

            ShowAllResourcesCheckBox.IsChecked = _showAllResources;

            _types = type;
            _sourceType = sourceType;
            CreateMenuItems();

            _initialized = true;
        }

        /// <summary>
        /// Builds the tree from the package resources with a predicate chosen by _sourceType. For
        /// example, with _types Image and _sourceType FileResourceInfo, an Image-typed
        /// UrlResourceInfo is hidden unless show-all is on.
        /// </summary>
        private void SetItemSourceForTreeView()
        {
            var rootResource = ObdenixProject.Package.Resources;
            TreeViewNodeItem resourceRoot;
            if (_sourceType == null)
            {
                resourceRoot =
                    rootResource.ToTreeViewNode(e => _showAllResources || _types.HasFlag(e.Type)); 
            }
            else
            {
                resourceRoot =
                    rootResource.ToTreeViewNode(e =>
                        _showAllResources || (_types.HasFlag(e.Type) && e.GetType() == _sourceType)); 
            }
            
            // TreeView.ItemsSource refresh workaround
            ResourcesTreeView.ItemsSource = null;
            // Binds the root's children, so the root node itself never appears as a top-level
            // item.
            ResourcesTreeView.ItemsSource = new[] { resourceRoot }[0].Children;
        }

        /// <summary>
        /// The tree is filled on load rather than in the constructor, and the work runs inside
        /// TryRun.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                SetItemSourceForTreeView();
            });
        }
        
        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Only leaf items can be chosen. Selecting a folder node or nothing shows an error
                // and keeps the dialog open.
                if (!(ResourcesTreeView.SelectedItem is TreeViewLeafItem selectedLeaf))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SelectResourceDialog_PleaseFirstSelectAFileForFurtherProcessing_"));
                    return;
                }

                // The leaf's Data is resolved back to the package resource. Setting DialogResult
                // to true then closes the dialog.
                Resource = ObdenixProject.Package.Resources.GetByIdOrPathOrSourceValue(selectedLeaf.Data);
                DialogResult = true;
            });
           
        }
        
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // The caller should ignore Resource when the result is false.
            DialogResult = false;
        }

        /// <summary>
        /// A double-click acts like OK, but with no selected leaf it returns silently instead of
        /// showing an error.
        /// </summary>
        private void OnTextBlockPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
            {
                var leaf = ResourcesTreeView.SelectedItem as TreeViewLeafItem;
                if (leaf == null) return;
                Resource = ObdenixProject.Package.Resources.GetByIdOrPathOrSourceValue(leaf.Data);
                DialogResult = true;
            }
        }
        
        /// <summary>
        /// Skipped during construction. Otherwise a null IsChecked counts as false, and the tree is
        /// rebuilt with the new filter.
        /// </summary>
        private void OnShowAllResourcesCheckBoxChanged(object sender, RoutedEventArgs args)
        {
            if (!_initialized) return;
            this.TryRun(() =>
            {
                if (sender is CheckBox cb)
                {
                    _showAllResources = cb.IsChecked.GetValueOrDefault();
                    SetItemSourceForTreeView();
                }
            });
        }

        /// <summary>
        /// Adds a local file. It is also called from the Local menu item with null arguments, which
        /// it does not use.
        /// </summary>
        private void OnAddNewFileButtonClick(object sender, RoutedEventArgs e)
        {
            Dispatcher.TryRun(async () =>
            {
                // The file filter comes from the dialog's type flags and the current show-all
                // state.
                var dialog = new OpenFileDialog
                {
                    InitialDirectory = FileDialogHelper.GetFileDialogPath(),
                    Title = ResourcesHelper.GetValue("_General_AddLocalResource")!,
                    AddExtension = true,
                    RestoreDirectory = true,
                    Filter = FileHelper.GetFileDialogFilterFromResourceTypes(_types, _showAllResources)
                };
                
                if (dialog.ShowDialog(this).GetValueOrDefault())
                {
                    // The chosen folder is saved before validation, so even a rejected file
                    // updates the remembered directory.
                    SettingsHelper.SaveFileDialogDirectory(System.IO.Path.GetDirectoryName(dialog.FileName));
                    
                    try
                    {
                        // An invalid file ends the handler with the dialog still open.
                        if (!MainWindow.Current.IsResourceFileValid(string.Empty, dialog.FileName)) return;

                        var resourceRoot = MainWindow.Current.GetResourceRoot();
                        var resource = await MainWindow.Current.AddOrUpdateResourceAsync(string.Empty, dialog.FileName!, resourceRoot).ConfigureAwait(true);

                        // On success the designer reloads the current screen from the view model
                        // and the dialog is closed. A null result leaves the dialog open.
                        if (resource != null)
                        {
                            MainWindow.Current.Designer.LoadFromModel(MainWindow.Current.ViewModel.Package.Screens[MainWindow.Current.ViewModel.CurrentScreenIndex]);
                            DialogResult = true;
                        }

                        // The tree is rebuilt and Resource is assigned whatever the add returned,
                        // including null.
                        SetItemSourceForTreeView();
                        this.Resource = resource;
                    }
                    catch(System.IO.IOException error)
                    {
                        // Only IO errors are caught here and shown. Any other exception propagates
                        // to Dispatcher.TryRun.
                        MessageBoxHelper.ShowError(this, error.Message);
                    }
                }
            });
        }

        /// <summary>
        /// Creates one menu item per source kind, each added when no source class is set or the
        /// class matches exactly. Each Tag string is the key OnAddResourceItemButtonClick compares
        /// against, so the two must stay in step. For example, with _sourceType UrlResourceInfo
        /// only the Web item is created.
        /// </summary>
        private void CreateMenuItems()
        {
            var contextMenu = new ContextMenu();

            MenuItem menuItemLoc = null;
            if (_sourceType == null || _sourceType == typeof(FileResourceInfo))
            {
                menuItemLoc = new MenuItem
                {
                    Header = ResourcesHelper.GetValue("_General_AddLocalResource"),
                    Icon = "pb_icon_screen",
                    Tag = "Local"
                };
                menuItemLoc.Click += OnAddResourceItemButtonClick;

                contextMenu.Items.Add(menuItemLoc);
            }
            
            if (_sourceType == null || _sourceType == typeof(NetworkShareFileDirectResourceInfo))
            {
                menuItemLoc = new MenuItem
                {
                    Header = ResourcesHelper.GetValue("_General_AddNetworkShareResource"),
                    Icon = "pb_datasource_domain",
                    Tag = "NetworkShare"
                };
                menuItemLoc.Click += OnAddResourceItemButtonClick;

                contextMenu.Items.Add(menuItemLoc);
            }

            if (_sourceType == null || _sourceType == typeof(UrlResourceInfo))
            {
                menuItemLoc = new MenuItem
                {
                    Header = ResourcesHelper.GetValue("_General_AddWebResource"),
                    Icon = "pb_icon_web",
                    Tag = "Web"
                };
                menuItemLoc.Click += OnAddResourceItemButtonClick;

                contextMenu.Items.Add(menuItemLoc);
            }

            if (_sourceType == null || _sourceType == typeof(DropboxResourceInfo))
            {
                menuItemLoc = new MenuItem
                {
                    Header = ResourcesHelper.GetValue("_General_AddDropboxResource"),
                    Icon = "pb_icon_dropbox",
                    Tag = "Dropbox"
                };
                menuItemLoc.Click += OnAddResourceItemButtonClick;

                contextMenu.Items.Add(menuItemLoc);
            }

            if (_sourceType == null || _sourceType == typeof(GoogleDriveResourceInfo))
            {
                menuItemLoc = new MenuItem
                {
                    Header = ResourcesHelper.GetValue("_General_AddGoogleDriveResource"),
                    Icon = "pb_icon_google_drive",
                    Tag = "GoogleDrive"
                };
                menuItemLoc.Click += OnAddResourceItemButtonClick;
               
                contextMenu.Items.Add(menuItemLoc);
            }

            if (_sourceType == null || _sourceType == typeof(MicrosoftGraphResourceInfo))
            {
                menuItemLoc = new MenuItem
                {
                    Header = ResourcesHelper.GetValue("SearchBoxDialog_AddOffice365Resource"),
                    Icon = "pb_icon_microsoft_365",
                    Tag = "Office365"
                };
                menuItemLoc.Click += OnAddResourceItemButtonClick;
               
                contextMenu.Items.Add(menuItemLoc);
            }
        
            if (_sourceType == null || _sourceType == typeof(HubResourceInfo))
            {
                menuItemLoc = new MenuItem
                {
                    Header = ResourcesHelper.GetValue("_General_ObdenixHub"),
                    Icon = "pb_icon_product_hub",
                    Tag = "Hub"
                };
                menuItemLoc.Click += OnAddResourceItemButtonClick;
               
                contextMenu.Items.Add(menuItemLoc);
            }
            
            // If the source class matches none of the seven, the button gets an empty menu.
            AddResourceButton.Menu = contextMenu;
        }
        
        /// <summary>
        /// Dispatches on the clicked item's Tag. Each successful branch adds the resource under the
        /// current resource root, sets Resource, rebuilds the tree and closes the dialog. A
        /// cancelled sub-dialog or a failed check leaves this dialog open.
        /// </summary>
        private async void OnAddResourceItemButtonClick(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                // The sender is assumed to be a MenuItem, because only menu items built in
                // CreateMenuItems subscribe to this handler.
                var type = (sender as MenuItem)!.Tag as string;
                // The resource root is fetched once, before any branch runs, and is shared by all
                // branches.
                var resourceRoot = MainWindow.Current.GetResourceRoot();

                if (type == "Local")
                {
                    // The local path reuses the file-dialog handler, which sets Resource and
                    // DialogResult itself.
                    OnAddNewFileButtonClick(null, null);
                }

                // Network Share Resource (Direct)
                else if (type == "NetworkShare")
                {
                    var dialog = new NetworkResourceFileDirectDialog {Owner = this};
                    if (dialog.ShowDialog().GetValueOrDefault())
                    {
                        var filePath = dialog.Resource.FilePath;
                        
                        // Validate the resource file
                        var sourceValue = ScriptHelper.ContainsCode(filePath) ? ScriptHelper.EvalText(filePath) : filePath;
                        // A path containing script code is evaluated before validation. The stored
                        // resource keeps the unevaluated path.
                        if (!MainWindow.Current.IsResourceFileValid(string.Empty, sourceValue)) return;
                        
                        // The resource returned by the view model becomes the selection.
                        Resource = MainWindow.Current.ViewModel.AddNetworkShareFileDirectResource(dialog.Resource, resourceRoot);
                        SetItemSourceForTreeView();
                        DialogResult = true;
                    }
                }

                // URL Resource
                else if (type == "Web")
                {
                    var view = new UrlResourceFileDialog {Owner = this};
                    if (view.ShowDialog().GetValueOrDefault())
                    {
                        var connection = (UrlResourceConnectionInfo)view.InnerConnection;
                        // Duplicates are checked on the host plus the URL path, for example host
                        // "H" and path "/p" give "H/p". With no connection, only the path is
                        // checked. If the URL already exists, the handler returns silently.
                        if (MainWindow.Current.IsResourceUrlExisting(string.Empty, (connection?.Host ?? string.Empty) + view.Resource.UrlPath)) return;
                        
                        MainWindow.Current.ViewModel.AddResource(view.Resource, resourceRoot);
                        Resource = view.Resource;
                        SetItemSourceForTreeView();
                        DialogResult = true;
                    }
                }
                
                // Dropbox URL Resource
                else if (type == "Dropbox")
                {
                    // Uses the stored Dropbox token if there is one. Otherwise it shows a login
                    // dialog and reads the token again only if the login returns true.
                    var token = CloudSession.Instance.DropboxToken;
                    if (token.IsNullOrEmpty())
                    {
                        var loginView = new OAuthAuthorisationDialog(AuthorisationDialogType.Dropbox) {Owner = this};
                        if (loginView.ShowDialog() == true) 
                            token = CloudSession.Instance.DropboxToken;
                    }
                    
                    // If the login was cancelled or still yields no token, nothing else happens.
                    if (!token.IsNullOrEmpty())
                    {
                        var innerDialog = new SelectFileDialog(token, FileSourceType.Dropbox) {Owner = this};
                        if (innerDialog.ShowDialog().GetValueOrDefault())
                        {
                            // The selected cloud file is validated by its display name before any
                            // connection is built.
                            if (!MainWindow.Current.IsResourceFileValid(string.Empty, innerDialog.DisplayName, true, true)) return;

                            // A fresh Dropbox connection is created for this resource and given
                            // the current token.
                            var newChannel = (DropboxResourceConnectionInfo)ResourceHelper.CreateFromFileSourceType(FileSourceType.Dropbox);
                            newChannel.Token = token;

                            var view = new EditCloudResourceDialog(innerDialog.FileIdentifier, newChannel) {Owner = MainWindow.Current};
                            // Only an explicit true continues. Null becomes null after negation
                            // and then true through ??, while false becomes true, so both return.
                            if (!view.ShowDialog() ?? true) return;

                            this.Resource = MainWindow.Current.ViewModel.AddCloudResource(view.Resource, resourceRoot);
                            this.SetItemSourceForTreeView();
                            base.DialogResult = true;
                        }
                    }
                }

                // GoogleDrive URL Resource
                else if (type == "GoogleDrive")
                {
                    // If no Google Drive token exists, a login dialog runs first. The value it
                    // leaves in GoogleDriveToken is passed as the refresh token, and the returned
                    // access token replaces it in the session.
                    var token = CloudSession.Instance.GoogleDriveToken;
                    if (token.IsNullOrEmpty())
                    {
                        var loginView = new GoogleOAuthDialog {Owner = this};
                        if (loginView.ShowDialog().GetValueOrDefault())
                        {
                            // ConfigureAwait(true) resumes on the UI thread, which the dialogs
                            // shown afterwards need.
                            token = await new GoogleHelper().GetAccessTokenFromRefreshToken(CloudSession.Instance.GoogleDriveToken, CancellationToken.None).ConfigureAwait(true);
                                
                            CloudSession.Instance.GoogleDriveToken = token;
                        }
                    }
                    
                    // This follows the same sequence as Dropbox: pick a file, validate its name,
                    // create a connection with the token, then edit and add.
                    if (!token.IsNullOrEmpty())
                    {
                        var innerDialog = new SelectFileDialog(token, FileSourceType.GoogleDrive) {Owner = this};
                        if (innerDialog.ShowDialog().GetValueOrDefault())
                        {
                            if (!MainWindow.Current.IsResourceFileValid(string.Empty, innerDialog.DisplayName, true, true)) return;

                            var newChannel = (GoogleDriveResourceConnectionInfo)ResourceHelper.CreateFromFileSourceType(FileSourceType.GoogleDrive);
                            newChannel.Token = token;

                            var view = new EditCloudResourceDialog(innerDialog.FileIdentifier, newChannel) {Owner = MainWindow.Current};
                            if (!view.ShowDialog() ?? true) return;

                            this.Resource = MainWindow.Current.ViewModel.AddCloudResource(view.Resource, resourceRoot);
                            this.SetItemSourceForTreeView();
                            base.DialogResult = true;
                        }
                    }
                }
                // Office 365 Resource
                else if (type == "Office365")
                {
                    // Office 365 uses three steps: choose a connection, pick a resource within it,
                    // then edit the resource before adding it.
                    var connectionSelectView = new MicrosoftGraphResourceConnectionDialog {Owner = this};
                    if (connectionSelectView.ShowDialog().GetValueOrDefault())
                    {
                        var connection = connectionSelectView.InnerConnection as MicrosoftGraphConnectionInfo;
                        // The connection is assumed to be a MicrosoftGraphConnectionInfo, and its
                        // DatasourceType selects what the picker lists.
                        var innerDialog = new SelectMicrosoftGraphResourceDialog(connection, connection!.DatasourceType, false) {Owner = this};
                         
                        if (innerDialog.ShowDialog().GetValueOrDefault())
                        {
                            if (!MainWindow.Current.IsResourceFileValid(string.Empty, innerDialog.DisplayName, true, true)) return;

                               
                            var editView = new EditMicrosoftGraphResourceDialog(innerDialog.FileIdentifier,
                                innerDialog.DisplayName, connection, connection.DatasourceType) {Owner = this};
                            // As in the cloud branches, only an explicit true from the edit dialog
                            // proceeds.
                            if (!(editView.ShowDialog()) ?? true) return;

                            this.Resource = MainWindow.Current.ViewModel.AddCloudResource(editView.Resource, resourceRoot);
                            this.SetItemSourceForTreeView();
                            base.DialogResult = true;
                        }
                    }

                }
                // ObdenixHUB Resource
                else if (type == "Hub")
                {
                    // Hub resources are added without a separate file-validity check. The
                    // duplicate test below is the only guard.
                    var dialog = new ObdenixHubResourceDialog {Owner = this};
                    if (dialog.ShowDialog().GetValueOrDefault())
                    {
                        // As in the main window, the same hub file is added only once.
                        if (MainWindow.Current.ViewModel.Package.Resources.Any(r => r is HubResourceInfo hubResource && hubResource.FullPath == dialog.Resource.FullPath))
                        {
                            // The error is shown, and the dialog stays open with Resource
                            // unchanged.
                            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_HubResourceAlreadyAdded"));
                            return;
                        }

                        // The hub resource is added under the current root and, being the dialog's
                        // own object, becomes the selection directly.
                        MainWindow.Current.ViewModel.AddHubResource(dialog.Resource, resourceRoot);
                        Resource = dialog.Resource;
                        SetItemSourceForTreeView();
                        DialogResult = true;
                    }
                }
            });
        }
    }
}
