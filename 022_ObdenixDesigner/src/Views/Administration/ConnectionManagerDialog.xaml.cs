/*
 * Shows and edits connection definitions in three groups: the open package's connections, the
 * user's personal connections and the connections pulled from the Obdenix hub. On load it first
 * unlocks the encrypted personal and hub files, using the session key, a saved key file or a
 * password prompt. It then builds one expander with a list box for each group. Selecting a row
 * writes the edited name back to the previously selected connection and shows a type-specific
 * editor plus the datasources and resources that reference it. OK writes the package group back to
 * the main view model and, when a key is known, re-encrypts both global files with it. The
 * `_noise` flag and the key fields are shared between the selection handler, the menu actions and
 * OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Core;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels.ConnectionManager;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ObdenixHUB;
using Obdenix.Designer.Views.ConnectionManager;
using Obdenix.Localization;
using Syncfusion.Data.Extensions;

namespace Obdenix.Designer.Views.Administration
{
    public partial class ConnectionManagerDialog
    {
        /// <summary>
        /// Starts with all three collections null. `LoadGlobalConnections` in `OnLoaded` fills
        /// `CurrentDesignerConnections` and `HUBConnections` only when the global files exist. A
        /// null `CurrentDesignerConnections` at OK time means global storage was never set up.
        /// </summary>
        public ConnectionManagerDialog()
        {
            InitializeComponent();

            CurrentPackageConnections = null;
            CurrentDesignerConnections = null;
            HUBConnections = null;
        }

        #region Private-Only Data-Structures

        /// <summary>
        /// Set to true just before this class changes a list box selection itself. The
        /// `SelectionChanged` event that follows then only resets the flag and returns, so the name
        /// check does not run twice. Each setting covers exactly one event.
        /// </summary>
        private bool _noise;

        /// <summary>
        /// Prefix of a group's header text that marks it as collapsed;
        /// `OnCollapseCredentialCollection` swaps it with `_triangDownCode`.
        /// </summary>
        private const string _triangRightCode = "⏵";

        /// <summary>
        /// Prefix that marks a group as expanded; `ShowConnectionCollection` starts every header
        /// with it.
        /// </summary>
        private const string _triangDownCode = "⏷";

        #endregion

        #region Private Properties

        /// <summary>
        /// The package's live collection as loaded. It is only ordered here; all edits go to
        /// `InnerPackageConnections`.
        /// </summary>
        private ConnectionInfoCollection CurrentPackageConnections { get; set; }

        /// <summary>
        /// Working set shown in the first group; on OK it replaces the package's `Connections`.
        /// </summary>
        private ConnectionInfoCollection InnerPackageConnections { get; set; }

        /// <summary>
        /// Personal connections as read from `LocalCon.pbcx`. It stays null when no global files
        /// exist, which OK treats as storage that still needs a password.
        /// </summary>
        private ConnectionInfoCollection CurrentDesignerConnections { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// Working set of personal connections, filled by import and "save to personal". It is
        /// written to `LocalCon.pbcx` on OK.
        /// </summary>
        public ConnectionInfoCollection InnerDesignerConnections { get; private set; }

        /// <summary>
        /// Hub connections read from `HUBLocalCon.pbcx`. `OnLoaded` replaces them with a clone, and
        /// a refresh merges the server result into them. They are written to `HUBLocalCon.pbcx` on
        /// OK.
        /// </summary>
        public ConnectionInfoCollection HUBConnections { get; private set; }

        /// <summary>
        /// Key bytes that encrypt both global files. While it is null, OK saves neither file. It is
        /// set by `LoadGlobalConnections`, `InitializeGlobalConnections` and the change-password
        /// action.
        /// </summary>
        public byte[] InnerDesignerPassword { get; set; } = null;
        /// <summary>
        /// Decides on OK whether the key is written to the key file or the key file is deleted.
        /// </summary>
        public bool InnerSaveDesignerPassword { get; set; } = false;

        #endregion

        #region Event Handlers

        /// <summary>
        /// Order matters: the global files are read first so that `CurrentDesignerConnections` and
        /// `HUBConnections` exist before they are cloned below. Any exception during loading is
        /// shown, and the dialog stays open with whatever groups were already added.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            try
            {
                LoadGlobalConnections();

                var manifestInfo = MainWindow.Current?.ViewModel?.Package?.Manifest;
                // A manifest with a hashed key but no plain key means the package is still locked,
                // so the user is asked to unlock it before its connections are read.
                if (manifestInfo != null && !string.IsNullOrEmpty(manifestInfo.HashedKey) && string.IsNullOrEmpty(manifestInfo.Key))
                {
                    var decryptDialog = new DecryptPackageDialog(MainWindow.Current.ViewModel.Package.Manifest) { Owner = this };
                    var decrypted = decryptDialog.ShowDialog();
                }

                CurrentPackageConnections = MainWindow.Current?.ViewModel?.Package?.Connections;

                // When there is no package or the clone is not a `ConnectionInfoCollection`, an
                // empty collection is used so later code never meets null. `CleanUnreferenced`
                // runs on the working set only.
                InnerPackageConnections = CurrentPackageConnections?.Clone() as ConnectionInfoCollection ??
                                          new ConnectionInfoCollection();
                InnerPackageConnections.CleanUnreferenced();

                // Without global files `CurrentDesignerConnections` is null, so personal edits
                // start from an empty collection.
                InnerDesignerConnections = CurrentDesignerConnections?.Clone() as ConnectionInfoCollection ??
                                           new ConnectionInfoCollection();

                // `HUBConnections` is replaced by its own clone (or an empty collection), and the
                // dialog works on that from here on.
                HUBConnections = HUBConnections?.Clone() as ConnectionInfoCollection ??
                                 new ConnectionInfoCollection();

                // Both package collections are sorted in place by element type name, then by name,
                // so the displayed order matches.
                if (CurrentPackageConnections != null)
                    OrderConnections(CurrentPackageConnections);
                OrderConnections(InnerPackageConnections);

                // Groups are added in a fixed order: package connections with the "save to
                // personal" menu, then personal and hub connections with the export/delete menu.
                // `ShowConnectionCollection` skips a null collection, but all three are non-null
                // here.
                ShowConnectionCollection(ResourcesHelper.GetValue("ConnectionManagerDialog_UsedInCurrentVisualization"), InnerPackageConnections,
                    CreateCurrentConnectionContextMenu());
                ShowConnectionCollection(ResourcesHelper.GetValue("ConnectionManagerDialog_PersonalConnections"), InnerDesignerConnections,
                    CreateGlobalConnectionContextMenu());
                ShowConnectionCollection(ResourcesHelper.GetValue("ConnectionManagerDialog_ObdenixHubConnections"), HUBConnections, CreateGlobalConnectionContextMenu());
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Enter inside any text box moves focus to the next element and marks the key handled, so
        /// the press goes no further.
        /// </summary>
        private void OnKeyPressed(object sender, KeyEventArgs args)
        {
            if (args.Key == Key.Enter)
            {
                var textBox = Keyboard.FocusedElement as TextBox;
                if (textBox != null)
                {
                    textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    args.Handled = true;
                }
            }
        }

        /// <summary>
        /// The name box holds unsaved edits for whichever row is selected, so each group's selected
        /// connection takes the current text first. An empty name shows an error and skips that
        /// group, but saving still goes on.
        /// </summary>
        private void OnOkButtonClick(object sender, RoutedEventArgs args)
        {
            try
            {
                // the name property of the connection is editable.
                // before save, we have to check if the user has unstored changes in his dialog.

                foreach (var item in CollectionsInnerStackPanel.Children)
                {
                    if (item is Expander exp)
                    {
                        if (exp.Content is ListBox lbx && lbx.SelectedIndex != -1)
                        {
                            var credSet = ((lbx.SelectedItem as ListBoxGridItem)?.Tag as ConnectionInfo);

                            if (credSet != null)
                            {
                                if (string.IsNullOrEmpty(NameTextBox.Text))
                                {
                                    MessageBoxHelper.ShowError(this,
                                        ResourcesHelper.GetValue("_General_TheNameCannotBeEmpty_"));
                                    continue;
                                }
                                credSet.Name = NameTextBox.Text;
                            }
                        }
                    }
                }

                // The package group is written back before any global step, so it is kept even if
                // the password prompt below is cancelled.
                MainWindow.Current.ViewModel.Package.Connections = InnerPackageConnections;

                // With no global storage and both working global collections empty there is
                // nothing to encrypt, so the dialog just closes.
                if (CurrentDesignerConnections == null && InnerDesignerConnections?.Any() != true &&
                    HUBConnections?.Any() != true)
                {
                    DialogResult = true;
                    return;
                }

                // global storage needs to be initialized
                if (CurrentDesignerConnections == null && !InitializeGlobalConnections())
                {
                    // Without a password the dialog stays open, so the user can try again or
                    // cancel; the package assignment above has already happened.
                    MessageBoxHelper.ShowError(this,
                        ResourcesHelper.GetValue(
                            "ConnectionManagerDialog_ToUsePersonalAndHubConnectionsAPasswordMustBeDefined_"));
                    return;
                }

                // Without a key the stored personal and hub files are left as they are.
                if (InnerDesignerPassword == null)
                {
                    DialogResult = true;
                    return;
                }

                // Keeping the key on the view model lets the next opening in this session skip the
                // prompt through the else branch of `LoadGlobalConnections`.
                MainWindow.Current.ViewModel.GlobalCredentialKey = InnerDesignerPassword;

                // save the global credentials files
                ConnectionManagerHelper.SaveDesignerGlobalConnections(InnerDesignerConnections,
                    InnerDesignerPassword, "LocalCon.pbcx");
                ConnectionManagerHelper.SaveDesignerGlobalConnections(HUBConnections,
                    InnerDesignerPassword, "HUBLocalCon.pbcx");

                // With "save password" the key persists across sessions. Otherwise any old key
                // file is deleted, so the next start asks again.
                if (InnerSaveDesignerPassword)
                {
                    ConnectionManagerHelper.SaveGlobalConnectionsKeyToFile(InnerDesignerPassword);
                }
                else
                {
                    ConnectionManagerHelper.DeleteGlobalConnectionsKeyFile();
                }

                // The main window's cloud-resource menu is rebuilt so it reflects the package
                // connections just assigned.
                MainWindow.Current.RefreshSharedCloudResourceConnectionsContextMenu(MainWindow.Current.ViewModel.Package);

                DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs args)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Expects a button whose `Tag` is the group's `ListBox`. It toggles between `Visible` and
        /// `Collapsed` and swaps the arrow prefix; a `Hidden` list box is left as it is.
        /// </summary>
        private void OnCollapseCredentialCollection(object sender, RoutedEventArgs args)
        {
            try
            {
                if (sender is Button baseButton && baseButton.Tag is ListBox lbx)
                {
                    if (lbx.Visibility == Visibility.Visible)
                    {
                        baseButton.Content = (baseButton.Content as string)?.Replace(_triangDownCode, _triangRightCode);
                        lbx.Visibility = Visibility.Collapsed;
                    }
                    else if (lbx.Visibility == Visibility.Collapsed)
                    {
                        baseButton.Content = (baseButton.Content as string)?.Replace(_triangRightCode, _triangDownCode);
                        lbx.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Handles two cases. Inside one list box, `RemovedItems` holds the row being left, and its
        /// connection takes the edited name. Coming from another group, this list box removed
        /// nothing, so the loop finds the other group's selected row, commits the name there and
        /// clears that selection. Either way, an empty name blocks the switch and shows an error.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            try
            {
                // This event was caused by the handler's own change to a selection, so it is
                // swallowed once.
                if (_noise)
                {
                    _noise = false;
                    return;
                }

                // From the first selection on, the editor area replaces the empty-state
                // placeholder.
                CollapseEmptyState();
                var continueSelection = true;

                // is there removed item(s)
                if (args?.RemovedItems != null && args.RemovedItems.Count > 0)
                {
                    // Only the first removed item is looked at; a `ListBox` uses single selection
                    // by default.
                    var removedItem = args.RemovedItems[0] as ListBoxGridItem;
                    if (removedItem?.Tag is ConnectionInfo credSet)
                    {
                        if (string.IsNullOrEmpty(NameTextBox.Text))
                        {
                            MessageBoxHelper.ShowError(this,
                                ResourcesHelper.GetValue("_General_TheNameCannotBeEmpty_"));
                            continueSelection = false;
                            // Reselecting the old row raises another `SelectionChanged`, which
                            // `_noise` makes return at once.
                            _noise = true;
                            (sender as ListBox).SelectedItem = removedItem;
                        }
                        else
                        {
                            credSet.Name = NameTextBox.Text;
                            // The row's text is updated too, because the list box items are built
                            // once and do not follow the connection's name.
                            removedItem.Text = credSet.Name;
                        }
                    }
                }
                else
                {
                    foreach (var item in CollectionsInnerStackPanel.Children)
                    {
                        if (item is Expander exp)
                        {
                            if (exp.Content is ListBox lbx && lbx.SelectedIndex != -1 && !lbx.Equals(sender))
                            {
                                var listBoxGridItem = lbx.SelectedItem as ListBoxGridItem;
                                var removedItem = listBoxGridItem?.Tag as ConnectionInfo;

                                if (removedItem != null)
                                {
                                    if (string.IsNullOrEmpty(NameTextBox.Text))
                                    {
                                        MessageBoxHelper.ShowError(this,
                                            ResourcesHelper.GetValue("_General_TheNameCannotBeEmpty_"));
                                        continueSelection = false;
                                        // The new selection in this list box is cleared instead;
                                        // the other group keeps its row selected and keeps its
                                        // invalid name in the box.
                                        _noise = true;
                                        (sender as ListBox).SelectedIndex = -1;
                                        continue;
                                    }

                                    removedItem.Name = NameTextBox.Text;
                                    listBoxGridItem.Text = removedItem.Name;
                                    // Clearing the other group's selection fires its event;
                                    // `_noise` makes it skip the name check, which has just
                                    // passed.
                                    _noise = true;
                                    lbx.SelectedIndex = -1;
                                }
                            }
                        }
                    }
                }

                // added item
                if (args?.AddedItems != null && args.AddedItems.Count > 0 && continueSelection)
                {
                    // The connection's runtime type names its editor through
                    // `AssociatedDialogAttribute`, including inherited attributes. `Activator`
                    // builds that editor with the connection as its only constructor argument.
                    var addedItem = (args.AddedItems[0] as ListBoxGridItem)?.Tag as ConnectionInfo;
                    if (addedItem != null)
                    {
                        var dialogType = (addedItem?.GetType().GetCustomAttributes(
                                typeof(AssociatedDialogAttribute), true)?.FirstOrDefault() as
                            AssociatedDialogAttribute)?.DialogType;

                        try
                        {
                            SpecificContentControl.Content = Activator.CreateInstance(dialogType, addedItem);
                            NameTextBox.Text = addedItem.Name;
                            IdTextBox.Text = addedItem.Id;
                        }
                        catch (DataTypeNotMatchingDialogException)
                        {
                            // The editor is replaced by a text box with a localized message naming
                            // both the dialog type and the connection type. The name and id boxes
                            // keep their previous values, because their assignments come after
                            // `CreateInstance`.
                            SpecificContentControl.Content = new TextBox
                            {
                                Text = ResourcesHelper.GetValue(
                                    "ConnectionManagerDialog_NoDataForTheUsedDialogAvailable_DialogType_dialogType_Creden",
                                    dialogType, addedItem.GetType())
                            };
                        }

                        try
                        {
                            // Link lookup has its own try, so a failure there is reported without
                            // undoing the editor that was just shown.
                            ShowConnectionLinks(addedItem);
                        }
                        catch (Exception ex)
                        {
                            MessageBoxHelper.ShowError(this,
                                ResourcesHelper.GetValue(
                                    "ConnectionManagerDialog_AnErrorOccurredWhenReferencingTheCorrespondingDataSources_"),
                                ex, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        /// <summary>
        /// The menu is built anew on each click and opened at the clicked button.
        /// </summary>
        private void OnConnectionsMenuButtonClick(object sender, RoutedEventArgs args)
        {
            try
            {
                var contextMenu = new ContextMenu();
                var exportConnectionsMenuItem = new MenuItem
                {
                    Header = ResourcesHelper.GetValue("ConnectionManagerDialog_ExportConnections_")
                };
                exportConnectionsMenuItem.Click += OnExportToFileClick;
                contextMenu.Items.Add(exportConnectionsMenuItem);

                var refreshHubConnectionsMenuItem = new MenuItem
                {
                    Header = ResourcesHelper.GetValue("ConnectionManagerDialog_RefreshHubConnections"),
                };
                refreshHubConnectionsMenuItem.Click += OnRefreshObdenixHUBConnectionsClickAsync;
                contextMenu.Items.Add(refreshHubConnectionsMenuItem);
                contextMenu.Items.Add(new Separator());

                var changePasswordMenuItem = new MenuItem
                {
                    Header =
                        ResourcesHelper.GetValue("ConnectionManagerDialog_ChangeDesignerPassword_")
                };
                changePasswordMenuItem.Click += OnChangeGlobalCredentialsPasswordClick;
                contextMenu.Items.Add(changePasswordMenuItem);

                var resetPasswordMenuItem = new MenuItem
                {
                    Header =
                        ResourcesHelper.GetValue("ConnectionManagerDialog_ResetDesignerPassword_")
                };
                resetPasswordMenuItem.Click += OnResetPersonalCredentialsPasswordClick;
                contextMenu.Items.Add(resetPasswordMenuItem);

                contextMenu.PlacementTarget = sender as Button;
                contextMenu.IsOpen = true;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        private void OnImportButtonClick(object sender, RoutedEventArgs args)
        {
            ImportConnectionFile();
        }

        /// <summary>
        /// An inner list box handles wheel scrolling itself and would stop an outer scroller. The
        /// original event is marked handled, and a copy with the same delta is raised on the parent
        /// `Panel` or `Control` so scrolling carries on upward. Without such a parent nothing is
        /// raised, and exceptions are ignored.
        /// </summary>
        private void HandoverMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                if (!e.Handled)
                {
                    e.Handled = true;
                    var eventArgCopy = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                        {RoutedEvent = UIElement.MouseWheelEvent, Source = sender};
                    var parent = (sender as Panel)?.Parent as UIElement ??
                                 (sender as Control)?.Parent as UIElement ?? null;
                    parent?.RaiseEvent(eventArgCopy);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The button's `Tag` holds the datasource id set by `ShowConnectionLinks`. It opens the
        /// data editor through the view model command with a Data leaf that gets the id for both
        /// string arguments.
        /// </summary>
        private void OnEditDatasourceClick(object sender, RoutedEventArgs args)
        {
            try
            {
                if (sender is Button baseButton && baseButton.Tag is string id)
                {
                    MainWindow.Current.ViewModel.EditDataCommandExecuted(this, new TreeViewItemEventArgs(new TreeViewLeafItem(id, TreeViewLeafItemTypes.Data, id)));
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Same as the datasource button, but opens the resource view with a Resource leaf.
        /// </summary>
        private void OnEditResourceClick(object sender, RoutedEventArgs args)
        {
            try
            {
                if (sender is Button baseButton && baseButton.Tag is string id)
                {
                    MainWindow.Current.ViewModel.ViewResourceCommandExecuted(this,
                        new TreeViewItemEventArgs(new TreeViewLeafItem(id, TreeViewLeafItemTypes.Resource, id)));
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// if something happens it would be shown.
        /// </summary>
        private void CollapseEmptyState()
        {
            // Called on every real selection change; once visible, the header and content stay
            // shown.
            ContentHeaderTextBlock.Visibility = Visibility.Visible;
            ContentScroll.Visibility = Visibility.Visible;
            emptyState.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The first decrypt attempt passes an empty password. Only when it fails is the user
        /// prompted, again and again, until the file decrypts or the prompt is cancelled, which
        /// ends the import without changes.
        /// </summary>
        private void ImportConnectionFile()
        {
            try
            {
                var openFileDialog = new OpenFileDialog
                {
                    Title = ResourcesHelper.GetValue("ConnectionManagerDialog_ImportConnections_"),
                    AddExtension = true,
                    DefaultExt = "pbcx",
                    Filter = "Obdenix Credential Files | *.pbcx"
                };

                if (openFileDialog.ShowDialog(this) == true)
                {
                    var pass = string.Empty;
                    if (!CryptoHelper.DecryptAndValidateFromFile(openFileDialog.FileName, pass, out var decrypted))
                    {
                        while (true)
                        {
                            var askPasswordDialog = new AskPasswordDialog { Owner = this };
                            if (askPasswordDialog.ShowDialog() == true)
                            {
                                pass = askPasswordDialog.Password;
                                if (CryptoHelper.DecryptAndValidateFromFile(openFileDialog.FileName, pass, out decrypted))
                                    break;

                                MessageBoxHelper.ShowWarning(this,
                                    ResourcesHelper.GetValue("ConnectionManagerDialog_WrongPassword_"));
                                continue;
                            }

                            return;
                        }
                    }

                    // get credentials from sit file
                    var cols = JsonHelper.DeserializeConnections(decrypted);
                    // A file that decrypts but holds no connections changes nothing and only shows
                    // a message.
                    if (cols == null || cols.Count == 0)
                    {
                        MessageBoxHelper.Show(this,
                            ResourcesHelper.GetValue(
                                "ConnectionManagerDialog_TheImportedFileDoesNotContainAnyObdenixConnectionInformati"));
                        return;
                    }

                    foreach (var cred in cols)
                    {
                        // Ids already among the personal connections are replaced only after
                        // confirmation when the content differs. Declining skips just that entry,
                        // and identical entries are simply updated.
                        if (InnerDesignerConnections.ContainsId(cred.Id))
                        {
                            if (cred != null && !cred.Equals(InnerDesignerConnections[cred.Id]))
                            {
                                if (!MessageBoxHelper.Confirm(this,
                                    ResourcesHelper.GetValue(
                                        "_General_YouAreImportingAConnectionThatIsAlreadySavedInYourPersonalCo",
                                        cred.Name, InnerDesignerConnections[cred.Id].Name)))
                                {
                                    continue;
                                }
                            }
                        }

                        InnerDesignerConnections.AddOrUpdateConnection(cred);
                    }

                    // List boxes are rebuilt so imported entries appear in their group.
                    UpdateConnectionListBoxes();
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Does nothing when no global files exist, leaving `CurrentDesignerConnections` null. It
        /// uses the session key when there is one. Otherwise it tries the key file, and failing
        /// that prompts for the password. Cancelling the prompt leaves both global collections
        /// empty, with nothing to save.
        /// </summary>
        private void LoadGlobalConnections()
        {
            var filesExists = ConnectionManagerHelper.GlobalConnectionsFilesExists();
            if (filesExists)
            {
                if (MainWindow.Current.ViewModel.GlobalCredentialKey == null)
                {
                    byte[] key = null;
                    if (ConnectionManagerHelper.GlobalConnectionsKeyFileExists())
                    {
                        key = ConnectionManagerHelper.ReadGlobalConnectionsKeyFromFile();
                        // The key counts as valid only when at least one of the two files can be
                        // read with it. When both reads return null, the key file is deleted and
                        // the code falls through to the prompt.
                        if (ConnectionManagerHelper.GlobalConnectionsFilesExists() && key != null)
                        {
                            var connectionInfosLocalCon = ConnectionManagerHelper.ReadDesignerGlobalConnections(key, "LocalCon.pbcx");
                            var connectionInfosHubLocalCon = ConnectionManagerHelper.ReadDesignerGlobalConnections(key, "HUBLocalCon.pbcx");
                            if (connectionInfosLocalCon == null && connectionInfosHubLocalCon == null)
                            {
                                ConnectionManagerHelper.DeleteGlobalConnectionsKeyFile();
                                key = null;
                            }
                            else
                            {
                                MainWindow.Current.ViewModel.GlobalCredentialKey = key;
                                InnerDesignerPassword = key;
                                // A key that came from the key file is marked to be saved again,
                                // so OK keeps the file rather than deleting it.
                                InnerSaveDesignerPassword = true;
                            }
                        }
                    }

                    if (key == null)
                    {
                        GlobalConnectionsAskPasswordDialog passwordDialog = new GlobalConnectionsAskPasswordDialog { Owner = this };
                        if (passwordDialog.ShowDialog() == true)
                        {
                            InnerDesignerPassword = passwordDialog.DesignerPassword;
                            InnerSaveDesignerPassword = passwordDialog.SavePassword;
                        }
                        else
                        {
                            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("ConnectionManagerDialog_TheStoredConnectionInformationCouldNotBeRead_BecauseTheCorre"));
                            // With no password both collections stay empty.
                            // CurrentDesignerConnections is non-null here, so OK later skips the
                            // init prompt, and with no password it does not save them.
                            CurrentDesignerConnections = new ConnectionInfoCollection();
                            HUBConnections = new ConnectionInfoCollection();
                            return;
                        }
                    }
                }
                else
                {
                    InnerDesignerPassword = MainWindow.Current.ViewModel.GlobalCredentialKey;
                    // The save flag follows whether a key file is present now, so OK leaves that
                    // choice unchanged unless the user changes it.
                    InnerSaveDesignerPassword = ConnectionManagerHelper.GlobalConnectionsKeyFileExists();
                }

                // The read results are stored as they come. `OnLoaded` turns a null into an empty
                // working collection, and `HUBConnections` is only ordered when it is not null.
                CurrentDesignerConnections = ConnectionManagerHelper.ReadDesignerGlobalConnections(InnerDesignerPassword, "LocalCon.pbcx");
                HUBConnections = ConnectionManagerHelper.ReadDesignerGlobalConnections(InnerDesignerPassword, "HUBLocalCon.pbcx");
                if (HUBConnections != null)
                    OrderConnections(HUBConnections);
                MainWindow.Current.ViewModel.GlobalCredentialKey = InnerDesignerPassword;
            }
        }
        /// <summary>
        /// Sets up global storage for the first time. The password dialog gets null as the old key,
        /// the new key is derived from the typed password, and cancelling returns false so OK
        /// reports that a password is required.
        /// </summary>
        private bool InitializeGlobalConnections()
        {
            var initializeGlobalLocalConnectionsDialog = new GlobalConnectionsChangePasswordDialog(null) { Owner = this };
            if (initializeGlobalLocalConnectionsDialog.ShowDialog() == true)
            {
                InnerDesignerPassword = CryptoHelper.DeriveCryptographicKeyFromPassword(initializeGlobalLocalConnectionsDialog.NewPasswordBox.Password);
                InnerSaveDesignerPassword = initializeGlobalLocalConnectionsDialog.SavePassword;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each id that references the connection is looked up first as a package data element,
        /// then as a resource; ids matching neither get no button. A type name ending in
        /// `List2ElementInfo` is shortened by the second `Replace`, because the first one does not
        /// match it.
        /// </summary>
        private void ShowConnectionLinks(ConnectionInfo credSet)
        {
            LinkedDatasourcesWrapPanel.Children.Clear();
            LinkedResourcesWrapPanel.Children.Clear();

            // prevent wrong link-display if new elements are created.
            if (!credSet.Equals(InnerPackageConnections[credSet.Id])) return;

            var belongings = ConnectionManagerHelper.GetDatasourceReferences(credSet.Id);
            foreach (var id in belongings)
            {
                var dto = MainWindow.Current?.ViewModel?.Package?.Data?.Elements[id];
                if (dto != null)
                {
                    var btn = new Button { Tag = id };
                    btn.Click += OnEditDatasourceClick;
                    btn.Content = id + " (" + dto.ElementTypeName.Replace("ListElementInfo", string.Empty).Replace("List2ElementInfo", string.Empty) + ")";
                    LinkedDatasourcesWrapPanel.Children.Add(btn);
                }
                else
                {
                    var rsc = MainWindow.Current?.ViewModel?.Package?.Resources.GetByIdOrPathOrSourceValue(id);
                    if (rsc != null)
                    {
                        var btn = new Button { Tag = id };
                        btn.Click += OnEditResourceClick;
                        btn.Content = rsc.VisibleName;
                        LinkedResourcesWrapPanel.Children.Add(btn);
                    }
                }
            }

            // Each header is shown only when its panel has at least one button, and the panel
            // follows its header.
            LinkedDatasourcesHeader.Visibility = LinkedDatasourcesWrapPanel.Children.Count > 0
                ? Visibility.Visible
                : Visibility.Collapsed;
            LinkedDatasourcesWrapPanel.Visibility = LinkedDatasourcesHeader.Visibility;

            LinkedResourcesHeader.Visibility = LinkedResourcesWrapPanel.Children.Count > 0
                ? Visibility.Visible
                : Visibility.Collapsed;
            LinkedResourcesWrapPanel.Visibility = LinkedResourcesHeader.Visibility;
        }

        /// <summary>
        /// A null collection adds no group, and an empty name becomes "-". The list box `Tag` keeps
        /// the collection and its menu so `UpdateConnectionListBoxes` can rebuild the rows later.
        /// </summary>
        private void ShowConnectionCollection(string name, ConnectionInfoCollection collection, ContextMenu contextMenu)
        {
            if (collection == null)
            {
                return;
            }

            name = string.IsNullOrEmpty(name) ? "-" : name;

            Button btn = new Button { Content = _triangDownCode + " " + name };
            btn.Click += OnCollapseCredentialCollection;
            ListBox lbx = new ListBox { Tag = new CollectionContextTuple(collection, contextMenu) };

            foreach (ConnectionInfo credential in collection)
            {
                // Rows of HUB-type connections get no context menu, so they cannot be exported,
                // saved or deleted from their row.
                var item = new ListBoxGridItem(credential,
                    credential.ConnectionType.GetValueOrDefault() != ConnectionTypeEnum.HUB ? contextMenu : null);
                lbx.Items.Add(item);
            }

            lbx.SelectionChanged += OnSelectionChanged;
            var expander = new Expander { Header = name, Tag = lbx, IsExpanded = true, Content = lbx };

            CollectionsInnerStackPanel.Children.Add(expander);
        }

        /// <summary>
        /// Iterates over a snapshot of the children, because each expander is removed and re-added
        /// during the loop. Moving every expander to the end in turn keeps their original order.
        /// Only expanders whose `Tag` is a list box are handled.
        /// </summary>
        private void UpdateConnectionListBoxes()
        {
            foreach (object item in CollectionsInnerStackPanel.Children.Cast<object>().ToList())
            {
                if (item is Expander exp)
                {
                    if (exp.Tag is ListBox lbx)
                    {
                        var containerCol = (lbx.Tag as CollectionContextTuple)?.Collection;
                        var containerContext = (lbx.Tag as CollectionContextTuple)?.ContextMenu;

                        if (containerCol != null)
                        {
                            lbx.Items.Clear();
                            foreach (var credential in containerCol)
                            {
                                var credentialItem = new ListBoxGridItem(credential,
                                    credential.ConnectionType.GetValueOrDefault() != ConnectionTypeEnum.HUB
                                        ? containerContext
                                        : null);
                                lbx.Items.Add(credentialItem);
                            }
                        }

                        // move expander to the end
                        CollectionsInnerStackPanel.Children.Remove(exp);
                        CollectionsInnerStackPanel.Children.Add(exp);
                    }
                }
            }
        }

        /// <summary>
        /// Menu for package rows: its one entry copies the connection into the personal group.
        /// </summary>
        private ContextMenu CreateCurrentConnectionContextMenu()
        {
            var contextMenu = CreateBaseContextMenu();

            var saveToGlobalItem = new MenuItem
            {
                Header =
                    ResourcesHelper.GetValue("ConnectionManagerDialog_SaveToPersonalConnections")
            };
            saveToGlobalItem.Click += OnSaveAsPersonalConnectionClick;
            contextMenu.Items.Add(saveToGlobalItem);

            return contextMenu;
        }

        /// <summary>
        /// Menu for personal and hub rows: export, a separator, then delete.
        /// </summary>
        private ContextMenu CreateGlobalConnectionContextMenu()
        {
            var contextMenu = CreateBaseContextMenu();

            var exportConnectionMenuItem = new MenuItem
            {
                Header = ResourcesHelper.GetValue("ConnectionManagerDialog_ExportToFile_")
            };
            exportConnectionMenuItem.Click += OnExportToFileClick;
            contextMenu.Items.Add(exportConnectionMenuItem);
            contextMenu.Items.Add(new Separator());

            var deleteItem = new MenuItem { Header = ResourcesHelper.GetValue("_General_Delete") };
            deleteItem.Click += OnDeletePersonalConnectionClick;
            contextMenu.Items.Add(deleteItem);

            return contextMenu;
        }

        /// <summary>
        /// Starting point shared by both group menus; it comes back empty.
        /// </summary>
        private ContextMenu CreateBaseContextMenu()
        {
            var contextMenu = new ContextMenu();

            return contextMenu;
        }

        /// <summary>
        /// The row is found by walking from the menu item to its popup's `PlacementTarget`. That
        /// target is either a button inside a `ListBoxGridItem` or the item itself, and its `Tag`
        /// is the connection. An existing personal entry with the same id is replaced only after
        /// confirmation.
        /// </summary>
        private void OnSaveAsPersonalConnectionClick(object sender, RoutedEventArgs args)
        {
            try
            {
                var chosenConnection = (((((sender as MenuItem)?.Parent as ContextMenu)?.Parent as Popup)
                                    ?.PlacementTarget as Button)
                                    ?.Parent as ListBoxGridItem)?.Tag ??
                                   ((((sender as MenuItem)?.Parent as ContextMenu)?.Parent as Popup)?.PlacementTarget as
                                       ListBoxGridItem)?.Tag;
                var selectedCredSet = chosenConnection as ConnectionInfo;

                if (selectedCredSet != null)
                {
                    if (InnerDesignerConnections[selectedCredSet.Id] != null)
                    {
                        if (!MessageBoxHelper.Confirm(this,
                            ResourcesHelper.GetValue(
                                "ConnectionManagerDialog_YouAreSavingAConnectionThatIsAlreadySavedInYourPersonalConne",
                                selectedCredSet.Name, InnerDesignerConnections[selectedCredSet.Id].Name)))
                        {
                            return;
                        }
                    }

                    (selectedCredSet as ICopyPasteCertificates)?.PrepareCopyCertificates();
                    InnerDesignerConnections.AddOrUpdateConnection(selectedCredSet);
                    UpdateConnectionListBoxes();
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        private void OnDeletePersonalConnectionClick(object sender, RoutedEventArgs args)
        {
            try
            {
                var chosenConnection = (((((sender as MenuItem)?.Parent as ContextMenu)?.Parent as Popup)
                                            ?.PlacementTarget as Button)
                                            ?.Parent as ListBoxGridItem)?.Tag ??
                                       ((((sender as MenuItem)?.Parent as ContextMenu)?.Parent as Popup)?.PlacementTarget as
                                           ListBoxGridItem)?.Tag;
                var selectedCredSet = chosenConnection as ConnectionInfo;

                if (selectedCredSet != null)
                {
                    // The same menu serves both personal and hub rows, so the connection is
                    // removed from both collections.
                    InnerDesignerConnections.Remove(selectedCredSet);
                    HUBConnections.Remove(selectedCredSet);
                    UpdateConnectionListBoxes();
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Finding the clicked row has its own try. When that fails it is logged and null is
        /// passed, and the export dialog gets no preselected connection. This is also the path
        /// taken from the top menu, where the sender has no such parent chain.
        /// </summary>
        private void OnExportToFileClick(object sender, RoutedEventArgs args)
        {
            try
            {
                ConnectionInfo selectedCredSet;

                try
                {
                    selectedCredSet =
                        (((((sender as MenuItem)?.Parent as ContextMenu)?.Parent as Popup)?.PlacementTarget as
                            Button)
                            ?.Parent as ListBoxGridItem)?.Tag as ConnectionInfo ??
                        ((((sender as MenuItem)?.Parent as ContextMenu)?.Parent as Popup)?.PlacementTarget as
                            ListBoxGridItem)?.Tag as ConnectionInfo;
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                    selectedCredSet = null;
                }

                // The export dialog always receives the personal collection, whichever group
                // started it.
                var exportConnectionsToFileDialog =
                    new ExportConnectionsToFileDialog(InnerDesignerConnections, selectedCredSet)
                    { Owner = this };
                exportConnectionsToFileDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Reads the hub URL and user group key through the dispatcher and stops with an error if
        /// either is blank. Trailing slashes are trimmed, so the API path is joined with exactly
        /// one slash. The fetch and merge run inside `TaskRunner`, and the list boxes are rebuilt
        /// only when the task did not fail.
        /// </summary>
        private async void OnRefreshObdenixHUBConnectionsClickAsync(object sender, RoutedEventArgs args)
        {
            string hubUrl = null;
            string userGroupKey = null;

            MainWindow.Current.TryRunWithDispatcher(() =>
            {
                hubUrl = MainWindow.Current?.ViewModel?.Package?.ObdenixHubInfo?.HubUrl;
                userGroupKey = MainWindow.Current?.ViewModel?.Package?.ObdenixHubInfo?.UserGroupKey;
            });

            if (userGroupKey.IsNullOrWhiteSpace() || hubUrl.IsNullOrWhiteSpace())
            {
                MessageBoxHelper.ShowError(this,
                    ResourcesHelper.GetValue("ConnectionManagerDialog_ObdenixHubCredentialsAreNotProvided"));
                return;
            }

            await this.TryRunAsync(async () =>
            {
                var result = await TaskRunner.RunAsync(this,
                    ResourcesHelper.GetValue("ConnectionManagerDialog_TryingToGetConnections_"),
                    async (cancellationToken) =>
                    {
                        var credentialinfos = await ObdenixHUBHelper.GetConnectionsAsync($"{hubUrl.TrimEnd('/')}/api/ConnectionManager/GetConnections", userGroupKey,
                               cancellationToken).ConfigureAwait(false);
                        var connectionInfoCollection = new ConnectionInfoCollection();
                        foreach (var credentialInfo in credentialinfos)
                        {
                            connectionInfoCollection.Add(credentialInfo.GetConnectionInfo());
                        }

                        MergeHUBConnections(connectionInfoCollection);
                    }, 0).ConfigureAwait(true);

                if (result.IsFaulted)
                {
                    MessageBoxHelper.ShowError(this,
                        ResourcesHelper.GetValue("_General_ObdenixHubIsNotReachable"), result.Error, false);
                }
                else
                {
                    result.Handle(() => UpdateConnectionListBoxes(), true, true, true, false, "", "", null);
                }
            }).ConfigureAwait(false);

        }

        /// <summary>
        /// After this runs, `HUBConnections` matches the server result: every fetched entry is
        /// added or updated, then local entries with ids missing from the fetch are dropped.
        /// Package connections with matching ids are then replaced by the server versions. Example:
        /// local hub {A, B} and server {B', C} give hub {B', C}, and a package holding B now holds
        /// B'.
        /// </summary>
        private void MergeHUBConnections(ConnectionInfoCollection collection)
        {
            foreach (var connection in collection)
            {
                HUBConnections.AddOrUpdateConnection(connection);
            }

            HUBConnections.RemoveAll(p => !collection.ContainsId(p.Id));
            OrderConnections(HUBConnections);
            if (InnerPackageConnections != null)
            {
                // Matches are gathered first because updating `InnerPackageConnections` inside its
                // own `foreach` would change the collection being enumerated.
                var listOfConnections = new List<ConnectionInfo>();
                foreach (var connection in InnerPackageConnections)
                {
                    if (collection.ContainsId(connection.Id))
                    {
                        listOfConnections.Add(collection[connection.Id]);
                    }
                }

                foreach (var connection in listOfConnections)
                {
                    InnerPackageConnections.AddOrUpdateConnection(connection);
                }
            }
        }

        /// <summary>
        /// Sorts in place with `Move`, so the same collection instance is kept. Step i moves the
        /// i-th sorted item to position i. Example: names [b, a, c] give a at index 1 moved to 0,
        /// then b and c are already in place, leaving [a, b, c].
        /// </summary>
        private void OrderConnections(ConnectionInfoCollection connections)
        {
            var orderedConnections = connections
            .OrderBy(x => x.ElementTypeName)
            .ThenBy(x => x.Name)
            .ToList();
            for (int i = 0; i < orderedConnections.Count; i++)
            {
                connections.Move(connections.IndexOf(orderedConnections[i]), i);
            }
        }

        /// <summary>
        /// Passes the current key, or an empty array when there is none, as the old key. The new
        /// key is derived from the typed password, but nothing is written until OK.
        /// </summary>
        private void OnChangeGlobalCredentialsPasswordClick(object sender, RoutedEventArgs args)
        {
            var designerConnectionsChangePasswordDialog = new GlobalConnectionsChangePasswordDialog(InnerDesignerPassword ?? new byte[] { }) { Owner = this };
            if (designerConnectionsChangePasswordDialog.ShowDialog() == true)
            {
                InnerDesignerPassword = CryptoHelper.DeriveCryptographicKeyFromPassword(designerConnectionsChangePasswordDialog.NewPasswordBox.Password);
                InnerSaveDesignerPassword = designerConnectionsChangePasswordDialog.SavePassword;

                UpdateConnectionListBoxes();
            }
        }

        /// <summary>
        /// After confirmation, the session key, the key file and both global files are deleted and
        /// the dialog closes with false. The OK path never runs, so all edits in the dialog are
        /// dropped, including package changes.
        /// </summary>
        private void OnResetPersonalCredentialsPasswordClick(object sender, RoutedEventArgs args)
        {
            if (MessageBoxHelper.Confirm(this,
                ResourcesHelper.GetValue("ConnectionManagerDialog_AreYouSureYouWantToResetYourPersonalAndHubConnections_AllPer")))
            {
                MainWindow.Current.ViewModel.GlobalCredentialKey = null;
                ConnectionManagerHelper.DeleteGlobalConnectionsKeyFile();
                ConnectionManagerHelper.DeleteDesignerGlobalConnectionsFiles();
                DialogResult = false;
            }
        }

        #endregion

        /// <summary>
        /// Stores a group's collection together with its row menu in the list box `Tag`, so
        /// rebuilding a group needs only the list box.
        /// </summary>
        private class CollectionContextTuple
        {
            public ConnectionInfoCollection Collection { get; }

            public ContextMenu ContextMenu { get; }

            public CollectionContextTuple(ConnectionInfoCollection collection, ContextMenu contextMenu)
            {
                this.Collection = collection;
                this.ContextMenu = contextMenu;
            }
        }
    }
}
