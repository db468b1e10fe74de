/*
 * A WPF templated control that lets the user pick an existing resource, or add a new one from a
 * local file, network share, web URL or one of four cloud stores, and shows the chosen resource's
 * source value in a text box. InitializeTemplate looks up the three template parts and then builds
 * the add button's drop-down menu. Every menu item goes to one click handler, which branches on
 * the item's Tag. Each add path validates the input, registers the resource through
 * MainWindow.Current and its view model, then stores it in Resource and updates the text box.
 * UpdateVisual pushes the current Resource back into the text box.
 */
using Obdenix.Common;
using Obdenix.Controls;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using PropertyInfo = System.Reflection.PropertyInfo;

namespace Obdenix.Designer.Controls
{
    class ResourceSelectorNT : TemplateControl
    {
        /// <summary>
        /// The currently chosen resource, which is null until one is selected or added. Only
        /// UpdateResource and SetResourceAndText assign it.
        /// </summary>
        public ResourceInfo? Resource { get; protected set; }

        /// <summary>
        /// The template parts stay null until InitializeTemplate runs. The methods that write the
        /// text or open the drop-down dereference them with the null-forgiving operator, so they
        /// must be called after the template is in place.
        /// </summary>
        protected TextBox? ResourceTextBox { get; set; }

        protected ExtendedSplitButton? AddResourceButton { get; set; }
        protected Button? SelectResourceButton { get; set; }

        static ResourceSelectorNT()
        {
            // Points the default style key at this type so that the style and template for
            // ResourceSelectorNT apply. That template has to supply parts named ResourceTextBox,
            // AddResourceButton and SelectResourceButton, the names InitializeTemplate looks up.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ResourceSelectorNT), new FrameworkPropertyMetadata(typeof(ResourceSelectorNT)));
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            ResourceTextBox = GetTemplateChild("ResourceTextBox") as TextBox;

            this.AddResourceButton = this.GetTemplateChild("AddResourceButton") as ExtendedSplitButton;
            // If the AddResourceButton part is missing or is not an ExtendedSplitButton, the
            // as-cast yields null and this dereference throws.
            this.AddResourceButton!.Click += OnAddResourceButtonClick;

            this.SelectResourceButton = this.GetTemplateChild("SelectResourceButton") as Button;
            this.SelectResourceButton!.Click += OnSelectResourceButtonClick;

            // Must run after AddResourceButton is assigned, because CreateMenuItems puts the menu
            // into that button's DropDownContent.
            CreateMenuItems();
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            // Reapplies the current Resource so the text box matches it whenever the visual is
            // refreshed. The raw source value is shown here, unlike SetResourceAndText, which
            // masks values that contain code.
            UpdateResource(Resource);
        }

        /// <summary>
        /// Replaces Resource and shows its source value unchanged. A null resource clears both the
        /// property and the text. ResourceTextBox must already be set.
        /// </summary>
        public void UpdateResource(ResourceInfo? resource)
        {
            Resource = resource;
            ResourceTextBox!.Text = resource is not null ? resource.GetSourceValue() : null;
        }

        private void OnAddResourceButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // The sender is treated as the Xceed toolkit SplitButton. Setting IsOpen shows the
                // drop-down that holds the items built by CreateMenuItems.
                var splitButton = sender as Xceed.Wpf.Toolkit.SplitButton;
                splitButton!.IsOpen = true;
                // Clears highlighting left on menu items from an earlier opening, so the reopened
                // list starts with no item highlighted.
                ResetMenuItemHighlighting();
            });
        }

        /// <summary>
        /// Handles every item in the add menu. The Tag strings compared below must match those set
        /// in CreateMenuItems, and a tag with no branch does nothing. Each branch returns early,
        /// leaving Resource unchanged, when a dialog is cancelled or a validation check fails.
        /// </summary>
        private async void OnAddResourceItemButtonClick(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {

                var menuItem = sender as MenuItem;
                var tag = menuItem!.Tag as string;
                // Fetched once up front and passed to whichever view-model add call the branch
                // reaches.
                var resourceRoot = MainWindow.Current.GetResourceRoot();

                if (tag == "Local")
                {
                    // Hands off to AddNewFile, which runs its own file dialog and error handling.
                    AddNewFile();
                }
                else if (tag == "NetworkShare")
                {
                    var dialog = new NetworkResourceFileDirectDialog()
                    {
                        Owner = MainWindow.Current
                    };

                    var dialogResult = dialog.ShowDialog();
                    if (dialogResult == true)
                    {
                        // A path that contains code is passed to ScriptHelper.EvalText before the
                        // validity check runs.
                        if (ScriptHelper.ContainsCode(dialog.Resource.FilePath))
                        {
                            ScriptHelper.EvalText(dialog.Resource.FilePath);
                        }

                        // A failed check ends the branch without adding anything.
                        if (!MainWindow.Current.IsResourceFileValid("", dialog.Resource.FilePath, true))
                            return;

                        // The view model returns the resource it stored, and that returned
                        // instance, not the dialog's, becomes Resource.
                        var resource = MainWindow.Current.ViewModel.AddNetworkShareFileDirectResource(dialog.Resource, resourceRoot);
                        SetResourceAndText(resource);
                    }
                }
                else if (tag == "Web")
                {
                    var dialog = new UrlResourceFileDialog()
                    {
                        Owner = MainWindow.Current
                    };
                    var dialogResult = dialog.ShowDialog();
                    if (dialogResult == true)
                    {
                        // Uses a fresh connection object when the dialog's connection is not a URL
                        // connection, and treats a null Host as empty. The duplicate check then
                        // compares Host plus UrlPath; for example Host "h" and UrlPath "/a" give
                        // "h/a".
                        var connection = dialog.InnerConnection as UrlResourceConnectionInfo ?? new UrlResourceConnectionInfo();
                        // If a resource with this URL already exists, the branch returns without
                        // adding anything.
                        if (MainWindow.Current.IsResourceUrlExisting("", (connection.Host ?? string.Empty) + dialog.Resource.UrlPath))
                            return;
                        // In this branch the dialog's own resource object is both added and shown.
                        MainWindow.Current.ViewModel.AddResource(dialog.Resource, resourceRoot);
                        SetResourceAndText(dialog.Resource);
                    }
                }
                else if (tag == "Dropbox")
                {
                    // Uses the stored Dropbox token if there is one. Otherwise an authorisation
                    // dialog is shown, and the token is read again from the session only when that
                    // dialog returns true.
                    var token = CloudSession.Instance.DropboxToken;
                    if (token.IsNullOrEmpty())
                    {
                        var authorisationDialog = new OAuthAuthorisationDialog(AuthorisationDialogType.Dropbox)
                        {
                            Owner = MainWindow.Current
                        };
                        var dialogResult = authorisationDialog.ShowDialog();
                        if (dialogResult == true)
                        {
                            token = CloudSession.Instance.DropboxToken;
                        }
                    }

                    // If the token is still empty, for example because authorisation was
                    // cancelled, the branch ends without showing the file picker.
                    if (!token.IsNullOrEmpty())
                    {
                        var selectFileDialog = new SelectFileDialog(token, FileSourceType.Dropbox)
                        {
                            Owner = MainWindow.Current
                        };
                        var dialogResult = selectFileDialog.ShowDialog();
                        if (dialogResult == true)
                        {
                            // Validation uses the picked file's display name; the file identifier
                            // goes to the edit dialog instead.
                            if (!MainWindow.Current.IsResourceFileValid("", selectFileDialog.DisplayName, true))
                                return;
                            // The factory's result is cast to the Dropbox connection type and
                            // given the token before it is handed to the edit dialog.
                            var connection = (DropboxResourceConnectionInfo)ResourceHelper.CreateFromFileSourceType(FileSourceType.Dropbox)!;
                            connection.Token = token;
                            var editDialog = new EditCloudResourceDialog(selectFileDialog.FileIdentifier, connection)
                            {
                                Owner = MainWindow.Current
                            };
                            dialogResult = editDialog.ShowDialog();
                            if (dialogResult is not true)
                                return;

                            // The resource is registered only after the edit dialog is confirmed,
                            // and the value AddCloudResource returns becomes Resource.
                            var resource = MainWindow.Current.ViewModel.AddCloudResource(editDialog.Resource, resourceRoot);
                            SetResourceAndText(resource);
                        }
                    }
                }
                else if (tag == "GoogleDrive")
                {
                    // A Google Drive token already in the session is used directly, with no
                    // exchange.
                    var token = CloudSession.Instance.GoogleDriveToken;
                    if (token.IsNullOrEmpty())
                    {
                        var authorisationDialog = new GoogleOAuthDialog()
                        {
                            Owner = MainWindow.Current
                        };
                        var dialogResult = authorisationDialog.ShowDialog();
                        if (dialogResult == true)
                        {
                            // After authorisation, the value stored in the session is exchanged
                            // through GetAccessTokenFromRefreshToken, and the result overwrites
                            // the session entry. A later click therefore finds a token and skips
                            // both the dialog and the exchange. ConfigureAwait(true) keeps the
                            // continuation on the UI thread, which the dialogs that follow need.
                            token = await new GoogleHelper().GetAccessTokenFromRefreshToken(CloudSession.Instance.GoogleDriveToken, System.Threading.CancellationToken.None).ConfigureAwait(true);
                            CloudSession.Instance.GoogleDriveToken = token;
                        }
                    }

                    if (!token.IsNullOrEmpty())
                    {
                        var selectFileDialog = new SelectFileDialog(token, FileSourceType.GoogleDrive)
                        {
                            Owner = MainWindow.Current
                        };
                        var dialogResult = selectFileDialog.ShowDialog();
                        if (dialogResult == true)
                        {
                            // As in the other cloud branches, the display name is validated and
                            // the file identifier is passed on.
                            if (!MainWindow.Current.IsResourceFileValid("", selectFileDialog.DisplayName, true))
                                return;
                            var connectionInfo = (GoogleDriveResourceConnectionInfo)ResourceHelper.CreateFromFileSourceType(FileSourceType.GoogleDrive)!;
                            connectionInfo.Token = token;
                            var editDialog = new EditCloudResourceDialog(selectFileDialog.FileIdentifier, connectionInfo)
                            {
                                Owner = MainWindow.Current
                            };
                            dialogResult = editDialog.ShowDialog();
                            if (dialogResult is not true)
                                return;

                            var resource = MainWindow.Current.ViewModel.AddCloudResource(editDialog.Resource, resourceRoot);
                            SetResourceAndText(resource);
                        }
                    }
                }
                else if (tag == "OneDrive")
                {
                    // The OneDrive and SharePoint branches share GraphApiRefreshToken. Instead of
                    // testing the dialog's result, the code checks the session token again below,
                    // so any dialog that stores a token lets the branch continue.
                    if (CloudSession.Instance.GraphApiRefreshToken.IsNullOrEmpty())
                    {
                        var authorisationDialog = new OAuthAuthorisationDialog(AuthorisationDialogType.OneDrive)
                        {
                            Owner = MainWindow.Current
                        };
                        var dialogResult = authorisationDialog.ShowDialog();
                    }

                    if (CloudSession.Instance.GraphApiRefreshToken.IsNotNullOrEmpty())
                    {
                        // The session value itself is passed to the file picker and placed on the
                        // connection.
                        var token = CloudSession.Instance.GraphApiRefreshToken;
                        var selectFileDialog = new SelectFileDialog(token, FileSourceType.OneDrive)
                        {
                            Owner = MainWindow.Current
                        };
                        var dialogResult = selectFileDialog.ShowDialog();
                        if (dialogResult == true)
                        {
                            if (!MainWindow.Current.IsResourceFileValid("", selectFileDialog.DisplayName, true))
                                return;
                            var connectionInfo = (OneDriveResourceConnectionInfo)ResourceHelper.CreateFromFileSourceType(FileSourceType.OneDrive)!;
                            connectionInfo.Token = token;
                            var editDialog = new EditCloudResourceDialog(selectFileDialog.FileIdentifier, connectionInfo)
                            {
                                Owner = MainWindow.Current
                            };
                            dialogResult = editDialog.ShowDialog();
                            if (dialogResult is not true)
                                return;

                            var resource = MainWindow.Current.ViewModel.AddCloudResource(editDialog.Resource, resourceRoot);
                            SetResourceAndText(resource);
                        }
                    }
                }
                else if (tag == "SharePoint")
                {
                    // Follows the same flow as the OneDrive branch, with the SharePoint dialog
                    // type and connection. A token obtained for either service also satisfies this
                    // check.
                    if (CloudSession.Instance.GraphApiRefreshToken.IsNullOrEmpty())
                    {
                        var authorisationDialog = new OAuthAuthorisationDialog(AuthorisationDialogType.SharePoint)
                        {
                            Owner = MainWindow.Current
                        };
                        var dialogResult = authorisationDialog.ShowDialog();
                    }

                    if (CloudSession.Instance.GraphApiRefreshToken.IsNotNullOrEmpty())
                    {
                        var token = CloudSession.Instance.GraphApiRefreshToken;
                        var selectFileDialog = new SelectFileDialog(token, FileSourceType.SharePoint)
                        {
                            Owner = MainWindow.Current
                        };
                        var dialogResult = selectFileDialog.ShowDialog();
                        if (dialogResult == true)
                        {
                            if (!MainWindow.Current.IsResourceFileValid("", selectFileDialog.DisplayName, true))
                                return;
                            var connectionInfo = (SharePointResourceConnectionInfo)ResourceHelper.CreateFromFileSourceType(FileSourceType.SharePoint)!;
                            connectionInfo.Token = token;
                            var editDialog = new EditCloudResourceDialog(selectFileDialog.FileIdentifier, connectionInfo)
                            {
                                Owner = MainWindow.Current
                            };
                            dialogResult = editDialog.ShowDialog();
                            if (dialogResult is not true)
                                return;

                            var resource = MainWindow.Current.ViewModel.AddCloudResource(editDialog.Resource, resourceRoot);
                            SetResourceAndText(resource);
                        }
                    }
                }
            });
        }

        private void OnSelectResourceButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Offers existing resources of every type.
                var selectResourceDialog = new SelectResourceDialog(ResourceInfoTypes.All)
                {
                    Owner = MainWindow.Current
                };

                if (selectResourceDialog.ShowDialog() == true)
                {
                    // Goes through UpdateResource, so the chosen resource's source value is shown
                    // unmasked.
                    UpdateResource(selectResourceDialog.Resource);
                }
            });
        }

        private void AddNewFile()
        {
            // The file dialog and the add steps run inside Dispatcher.TryRun with an async body.
            Dispatcher.TryRun(async () =>
            {
                var dialog = new OpenFileDialog
                {
                    InitialDirectory = FileDialogHelper.GetFileDialogPath(),
                    Title = ResourcesHelper.GetValue("_General_AddLocalResource"),
                    AddExtension = true,
                    RestoreDirectory = true,
                };
                if (dialog.ShowDialog(MainWindow.Current) == true)
                {
                    // The chosen folder is saved as the next starting folder before validation, so
                    // it is kept even when the file is then rejected.
                    SettingsHelper.SaveFileDialogDirectory(Path.GetDirectoryName(dialog.FileName)!);
                    try
                    {
                        if (!MainWindow.Current.IsResourceFileValid("", dialog.FileName, true))
                            return;

                        var resourceRoot = MainWindow.Current.GetResourceRoot();
                        // A null result leaves Resource and the designer untouched.
                        var resource = await MainWindow.Current.AddOrUpdateResourceAsync(string.Empty, dialog.FileName, resourceRoot);

                        if (resource is not null)
                        {
                            SetResourceAndText(resource);
                            // Reloads the designer from the screen at CurrentScreenIndex in the
                            // package, after the resource is added.
                            MainWindow.Current.Designer.LoadFromModel(
                                MainWindow.Current.ViewModel.Package.Screens[MainWindow.Current.ViewModel.CurrentScreenIndex]);
                        }
                    }
                    catch (IOException exception)
                    {
                        // Only IOException is caught here. Its message is shown to the user and
                        // Resource does not change.
                        MessageBoxHelper.ShowError(MainWindow.Current, exception.Message);
                    }
                }
            });
        }

        private void CreateMenuItems()
        {
            // Builds the seven add options in a vertical stack that becomes the split button's
            // drop-down, with items shown in the order they are added. Each Tag is the key that
            // OnAddResourceItemButtonClick branches on. Each Header is looked up by key through
            // ResourcesHelper.
            var stackPanel = new StackPanel() { Orientation = Orientation.Vertical };

            //Add Local
            var menuItemAddLocal = new MenuItem();
            menuItemAddLocal.Header = ResourcesHelper.GetValue("_General_AddLocalResource");
            menuItemAddLocal.Icon = "pb_icon_screen";
            menuItemAddLocal.Tag = "Local";
            menuItemAddLocal.Click += OnAddResourceItemButtonClick;
            stackPanel.Children.Add(menuItemAddLocal);

            //Add NetworkShare
            var menuItemAdd = new MenuItem();
            menuItemAdd.Header = ResourcesHelper.GetValue("_General_AddNetworkShareResource");
            menuItemAdd.Icon = "pb_datasource_domain";
            menuItemAdd.Tag = "NetworkShare";
            menuItemAdd.Click += OnAddResourceItemButtonClick;
            stackPanel.Children.Add(menuItemAdd);

            //Add Web
            menuItemAdd = new MenuItem();
            menuItemAdd.Header = ResourcesHelper.GetValue("_General_AddWebResource");
            menuItemAdd.Icon = "pb_icon_web";
            menuItemAdd.Tag = "Web";
            menuItemAdd.Click += OnAddResourceItemButtonClick;
            stackPanel.Children.Add(menuItemAdd);

            //Add Dropbox
            menuItemAdd = new MenuItem();
            menuItemAdd.Header = ResourcesHelper.GetValue("_General_AddDropboxResource");
            menuItemAdd.Icon = "pb_icon_dropbox";
            menuItemAdd.Tag = "Dropbox";
            menuItemAdd.Click += OnAddResourceItemButtonClick;
            stackPanel.Children.Add(menuItemAdd);

            //Add GoogleDrive
            menuItemAdd = new MenuItem();
            menuItemAdd.Header = ResourcesHelper.GetValue("_General_AddGoogleDriveResource");
            menuItemAdd.Icon = "pb_icon_google_drive";
            menuItemAdd.Tag = "GoogleDrive";
            menuItemAdd.Click += OnAddResourceItemButtonClick;
            stackPanel.Children.Add(menuItemAdd);

            //Add One Drive
            menuItemAdd = new MenuItem();
            menuItemAdd.Header = ResourcesHelper.GetValue("_General_AddOneDriveResource");
            menuItemAdd.Icon = "pb_icon_one_drive";
            menuItemAdd.Tag = "OneDrive";
            menuItemAdd.Click += OnAddResourceItemButtonClick;
            stackPanel.Children.Add(menuItemAdd);

            //Add Share Point
            menuItemAdd = new MenuItem();
            menuItemAdd.Header = ResourcesHelper.GetValue("_General_AddSharePointResource");
            menuItemAdd.Icon = "pb_datasource_sharepoint";
            menuItemAdd.Tag = "SharePoint";
            menuItemAdd.Click += OnAddResourceItemButtonClick;
            stackPanel.Children.Add(menuItemAdd);

            // ResetMenuItemHighlighting later reads this content back as a StackPanel, so the
            // drop-down content must stay a StackPanel.
            AddResourceButton!.DropDownContent = stackPanel;
        }

        private void ResetMenuItemHighlighting()
        {
            var stackPanel = AddResourceButton!.DropDownContent as StackPanel;
            var menuItems = stackPanel!.Children.OfType<MenuItem>();

            // Fix, see: https://developercommunity.visualstudio.com/content/problem/491167/isheaderedcontrolmouseover-and-iscontrolmouseover.html
            PropertyInfo isHighlightesProperty = typeof(MenuItem).GetProperty("IsHighlighted")!;
            // MenuItem.IsHighlighted has a protected setter in WPF, so it is cleared through
            // reflection, and only on items that still report it as set.
            menuItems.ForEach(m =>
            {
                if (m.IsHighlighted)
                {
                    isHighlightesProperty.SetValue(m, false);
                }
            });
        }

        /// <summary>
        /// Used by the add paths. A null resource leaves Resource and the text as they were. Text
        /// that contains code or a parameter appears in the box as the literal "Code", while
        /// Resource still holds the real resource, so the shown text is not always its source
        /// value.
        /// </summary>
        private void SetResourceAndText(ResourceInfo? resource)
        {
            if (resource is not null)
            {
                var text = resource.GetSourceValue();
                if (ScriptHelper.ContainsCodeOrParameter(text))
                    text = "Code";

                Resource = resource;
                ResourceTextBox!.Text = text;
            }
        }
    }
}
