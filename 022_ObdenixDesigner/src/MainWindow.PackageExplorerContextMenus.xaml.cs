/*
 * Registers context-menu factories for the package explorer tree in the
 * TreeViewItemToContextMenuConverter held in the window's resources, at most once per converter
 * instance. Each factory is keyed as "Node-<node type>" or "Leaf-<leaf type>", receives the
 * clicked tree item and the package, and builds a new ContextMenu from MenuItems and Separators.
 * Every item is bound to a command on ViewModel, with the clicked item as its parameter and the
 * window as its command target. Some entries depend on state read while the factory runs: the
 * package type, the hub connection and its version, the model object's type, and whether a folder
 * is its section's root. Control, control-group, component-instance and resource menus finish with
 * AddPackageExplorerTagContextMenu; control leaves take their base menu from the ControlInfo
 * itself.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using Obdenix.Common.Core.Versioning;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Newtonsoft.Json;
using Obdenix.Localization;
using Exception = System.Exception;

namespace Obdenix.Designer
{
    /// <inheritdoc cref="Obdenix.Designer.Common.Designer.IMainWindow" />
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : IMainWindow
    {
        /// <summary>
        /// Handler for the package explorer tree's Loaded event, and the only place in this code
        /// that fills the converter's menu table. In WPF, Loaded can fire again each time the tree
        /// re-enters the visual tree, for example after being removed and re-added. That is why
        /// registration is guarded below instead of relying on a single call. The lambdas
        /// registered here capture this window, so ViewModel is read when a menu is built, not when
        /// it is registered.
        /// </summary>
        private void OnPackageExplorerTreeViewLoaded(object sender, RoutedEventArgs e)
        {
            // The Resources indexer searches only this window's own ResourceDictionary and its
            // merged dictionaries, not parent elements or the application. The converter therefore
            // has to be declared under exactly this key at window level for the cast to find it.
            // All factories below are added to the ContextMenus table of that single converter
            // instance.
            var sourceProvider = (TreeViewItemToContextMenuConverter) Resources["treeViewItemToContextMenuConverter"]; 
            // All registrations happen in one uninterrupted pass, so the DataRoot key stands in
            // for the whole set. If it is already present, the earlier run has added every other
            // key too, and adding them again is skipped. A new registration added before this
            // check, or in a separate pass, would not be covered by the guard.
            if (sourceProvider.ContextMenus.ContainsKey($"Node-{TreeViewNodeItemTypes.DataRoot}"))
            {
                return;
            }
            // The key combines a prefix with the interpolated text of the item type. Node kinds
            // use "Node-" and leaf kinds use "Leaf-", so a node and a leaf type with the same text
            // get different keys. Each factory call creates a new ContextMenu, so nothing is
            // shared between two openings. The package parameter is ignored here; only the
            // resource menus further down read it.
            sourceProvider.ContextMenus.Add($"Node-{TreeViewNodeItemTypes.DataRoot}", (value, package) =>
            {
                // Every entry below follows the same pattern: create a MenuItem, set an automation
                // id where one is used, set a localized header by resource key, set an icon key,
                // then bind Command, CommandTarget and CommandParameter. The order of Items.Add
                // calls is the order shown to the user. Separators are inserted between functional
                // groups.
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                // The AutomationId gives UI test tools a stable handle on the entry that does not
                // depend on the localized header. Only some node kinds in this code set one, so
                // entries without it can be found only by other means.
                item.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_Data_AddDataSource");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_AddDataSource");
                item.Icon = "pb_icon_add";
                // The command is read from ViewModel each time the factory runs. If ViewModel or
                // its command property changes, later menus pick up the new command while menus
                // already built keep the old one.
                item.Command = ViewModel.AddDatasourceCommand;
                // CommandTarget only takes effect when the bound command is a RoutedCommand; it
                // then starts routing from this window instead of from the focused element. For
                // plain ICommand implementations, WPF ignores it.
                item.CommandTarget = this;
                // The parameter is the clicked tree item itself, not its model object. Each
                // command therefore gets the tree node and has to reach the model or parent
                // through it.
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_Data_AddDataflow");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_AddDataflow");
                item.Icon = "pb_icon_file";
                item.Command = ViewModel.AddQueryOnTopCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                // The separators split the menu into three groups: creating elements (data source,
                // dataflow), structure (folder), and clipboard and analysis (paste, unused
                // sources).
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_Data_AddFolder");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_AddFolder");
                item.Command = ViewModel.AddDataFolderCommand;
                item.Icon = "pb_icon_folder";
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_Data_Paste");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Paste");
                item.Icon = "pb_icon_paste";
                item.Command = ViewModel.PasteDataElementCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_Data_ShowUnused");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_UnusedSources");
                item.Icon = "pb_icon_find_unused";
                item.Command = ViewModel.ShowUnusedDataElementsCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                return contextMenu;
            });

            // Data folder menu. It differs from the data root in several ways: no automation ids,
            // no dataflow or unused-sources entries, and it adds Rename and Delete. Paste uses the
            // same PasteDataElementCommand as the root, with the folder as its parameter.
            sourceProvider.ContextMenus.Add($"Node-{TreeViewNodeItemTypes.DataFolder}", (value, package) =>
            {
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_AddDataSource");
                item.Icon = "pb_icon_add";
                item.Command = ViewModel.AddDatasourceCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Paste");
                item.Icon = "pb_icon_paste";
                item.Command = ViewModel.PasteDataElementCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Rename");
                item.Icon = "pb_icon_rename";
                // EditFolderNameCommand also renames resource folders further down and variable
                // folders. It receives the folder tree item and must handle every folder kind.
                item.Command = ViewModel.EditFolderNameCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                // The Tag string marks the entry's role. This factory does not read it, and other
                // rename entries in this code carry the same value.
                item.Tag = "RENAME";
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_AddFolder");
                item.Command = ViewModel.AddDataFolderCommand;
                item.Icon = "pb_icon_folder";
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                item.Icon = "pb_icon_bin";
                // Data folders are deleted through DeleteDataFolderCommand. Variable folders below
                // use the same command, so it receives folders from both sections.
                item.Command = ViewModel.DeleteDataFolderCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                return contextMenu;
            });
            
            // Variable section root: add a single variable, add a list variable, add a dataflow,
            // add a folder, paste, and show unused variables, in that order.
            sourceProvider.ContextMenus.Add($"Node-{TreeViewNodeItemTypes.VariableRoot}", (value, package) =>
            {
                var createImageFuncFromUri = new Func<string, Image>(imageUri => new Image{Source = new BitmapImage(new Uri(imageUri ?? "/Resources/Images/document_text_16.png", UriKind.Relative))});
                // Maps a data element type to its display icon path through GetDisplayIcon. It
                // falls back to the document_text_16 image path when that returns null, so the
                // list entry always gets an icon string.
                var dataElementTypeProviderFunc = new Func<Type, string>(dataElementType => dataElementType.GetDisplayIcon() ?? "/Resources/Images/document_text_16.png");
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_Variables_AddVariable");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_AddVariable");
                item.Icon = "pb_icon_variable";
                item.Command = ViewModel.AddSingleVariableDataCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                var menuitem = new MenuItem();
                menuitem.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_Variables_AddVariableList");
                menuitem.Command = ViewModel.AddListVariableDataCommand;
                menuitem.CommandTarget = this;
                menuitem.CommandParameter = value;
                // Unlike the other entries, whose icons are "pb_icon_" keys, the list-variable
                // icon comes from the ListElementInfo type's display icon path, or from the
                // fallback path.
                menuitem.Icon = dataElementTypeProviderFunc(typeof(ListElementInfo));
                menuitem.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_AddVariableList");
                contextMenu.Items.Add(menuitem);
                
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_Variables_AddDataflow");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_AddDataflow");
                item.Icon = "pb_icon_file";
                // AddQueryOnTopCommand is also bound under the data root. It receives either root
                // item as its parameter, so one command serves both sections.
                item.Command = ViewModel.AddQueryOnTopCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_Variables_AddFolder");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_AddFolder");
                item.Command = ViewModel.AddVariableFolderCommand;
                item.Icon = "pb_icon_folder";
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_Variables_Paste");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Paste");
                item.Icon = "pb_icon_paste";
                // Pasting in the variable section goes through
                // AddVariableElementFromClipboardCommand, not the PasteDataElementCommand of the
                // data section. A clipboard entry is therefore handled by whichever command
                // belongs to the section that was clicked.
                item.Command = ViewModel.AddVariableElementFromClipboardCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_Variables_ShowUnused");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_UnusedVariables");
                item.Icon = "pb_icon_find_unused";
                item.Command = ViewModel.ShowUnusedVariablesCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                return contextMenu;
            });

            // Variable folder menu. It repeats the root's add entries apart from dataflow and
            // unused, and adds rename, subfolder creation and delete.
            sourceProvider.ContextMenus.Add($"Node-{TreeViewNodeItemTypes.VariableFolder}", (value, package) =>
            {
                // Builds an Image control from a relative URI string, and uses the default
                // document icon path when the string is null.
                var createImageFuncFromUri = new Func<string, Image>(imageUri => new Image{Source = new BitmapImage(new Uri(imageUri ?? "/Resources/Images/document_text_16.png", UriKind.Relative))});
                var dataElementTypeProviderFunc = new Func<Type, string>(dataElementType => dataElementType.GetDisplayIcon() ?? "/Resources/Images/document_text_16.png");
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_VariableFolder_AddVariable");
                item.Command = ViewModel.AddSingleVariableDataCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                item.Icon = createImageFuncFromUri("/Resources/Images/PackageExplorer/Data/add-variable@16px.png");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_AddVariable");
                item.Icon = "pb_icon_variable";
                contextMenu.Items.Add(item);
                var menuitem = new MenuItem();
                menuitem.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_VariableFolder_AddVariableList");
                menuitem.Command = ViewModel.AddListVariableDataCommand;
                menuitem.CommandTarget = this;
                menuitem.CommandParameter = value;
                menuitem.Icon = dataElementTypeProviderFunc(typeof(ListElementInfo));
                // The folder's list entry uses the "_General_AddList" header key, not the
                // "_General_AddVariableList" key of the root's entry, though both run
                // AddListVariableDataCommand.
                menuitem.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_AddList");
                contextMenu.Items.Add(menuitem);
                
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_VariableFolder_Paste");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Paste");
                item.Icon = "pb_icon_paste";
                item.Command = ViewModel.AddVariableElementFromClipboardCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_VariableFolder_Rename");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Rename");
                item.Icon = "pb_icon_rename";
                item.Command = ViewModel.EditFolderNameCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                // Same RENAME tag as the data folder's rename entry. The command and parameter
                // match it as well, so only the parameter's folder kind differs.
                item.Tag = "RENAME";
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_VariableFolder_AddFolder");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_AddFolder");
                item.Icon = "pb_icon_folder";
                item.Command = ViewModel.AddVariableFolderCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_VariableFolder_Delete");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                item.Icon = "pb_icon_bin";
                item.Command = ViewModel.DeleteDataFolderCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                return contextMenu;
            });
            
            // Variable elements
            sourceProvider.ContextMenus.Add($"Leaf-{TreeViewLeafItemTypes.Variable}", (value, package) =>
            {
                // Menu for a single variable leaf. The optional refresh-script block sits between
                // the rename and copy groups. When it is absent, no separator is added there, so
                // Edit, Rename, Copy, Duplicate and Delete run together as one group.
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Edit");
                item.Icon = "pb_icon_pencil";
                item.Command = ViewModel.EditDataCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Rename");
                item.Icon = "pb_icon_rename";
                item.Command = ViewModel.EditDataNameCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                item.Tag = "RENAME";
                contextMenu.Items.Add(item);
                // The refresh-script entry only appears for UI packages, and so does the
                // separator after it.
                if (ViewModel.Package.Type == PackageInfoTypes.UI)
                {
                    item = new MenuItem();
                    item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_EditRefreshScript");
                    item.Icon = "pb_icon_reset";
                    item.Command = ViewModel.EditDataEventsCommand;
                    item.CommandTarget = this;
                    item.CommandParameter = value;
                    contextMenu.Items.Add(item);
                    contextMenu.Items.Add(new Separator());
                }

                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Copy");
                item.Icon = "pb_icon_copy";
                // Copy here means copying to the clipboard through
                // DuplicateVariableToClipboardCommand. The variable node menu below binds the same
                // command, so leaves and nodes share one clipboard copy path.
                item.Command = ViewModel.DuplicateVariableToClipboardCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                item.Tag = "COPY";
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Duplicate");
                item.Icon = "pb_icon_duplicate";
                // DuplicateDataCommand and DeleteDataCommand are also used by the data source
                // menus. They receive variable and data source tree items alike.
                item.Command = ViewModel.DuplicateDataCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                item.Tag = "DUPLICATE";
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                item.Icon = "pb_icon_bin";
                item.Command = ViewModel.DeleteDataCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_ShowAllReferences");
                item.Icon = "pb_icon_hyperlink";
                // ShowAllReferencesCommand is shared by variables, data sources and query nodes.
                // Hubflows, functions and resources use their own reference commands instead.
                item.Command = ViewModel.ShowAllReferencesCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                return contextMenu;
            });

            // Data elements
            sourceProvider.ContextMenus.Add($"Node-{TreeViewNodeItemTypes.VariableNode}", (value, package) =>
            {
                // Menu for a variable node, meaning a variable shown as an expandable node.
                // Entries that depend on conditions are placed between the dataflow entry and the
                // copy group. With a non-UI package and no hub, that section holds only
                // "manipulate with a dataflow".
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                // These automation ids reuse the "Explorer_ContextMenu_DataSource_" names of the
                // data source menus. A test locating an id cannot tell from the id alone which of
                // these menus is open; only the copy entry below has a variable-specific id.
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_Edit");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Edit");
                item.Icon = "pb_icon_pencil";
                item.Command = ViewModel.EditDataCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_Rename");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Rename");
                item.Icon = "pb_icon_rename";
                item.Command = ViewModel.EditDataNameCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                item.Tag = "RENAME";
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_ProcessDataflow");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_ManipulateDataWithADataflow");
                item.Icon = "pb_icon_dataflow";
                item.Command = ViewModel.CreateDataflowCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                // The refresh-script entry is added only for UI packages. The package type is read
                // each time the menu is built, so switching the loaded package changes later menus
                // without registering again.
                if (ViewModel.Package.Type == PackageInfoTypes.UI)
                {
                    item = new MenuItem();
                    item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_EditReloadedScript");
                    item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_EditRefreshScript");
                    item.Icon = "pb_icon_reset";
                    item.Command = ViewModel.EditDataEventsCommand;
                    item.CommandTarget = this;
                    item.CommandParameter = value;
                    contextMenu.Items.Add(item);
                }
                // All three conditions must hold for the hub entry: the item is a
                // TreeViewNodeItem, its Object implements IListElement, and the hub is connected.
                // If any one fails, nothing is added, and the separator that follows still comes
                // right after the preceding entries.
                if (value is TreeViewNodeItem listNodeItem && listNodeItem.Object is IListElement listElementInfo)
                {
                    if (ViewModel.IsHubConnected)
                    {
                        // Hub version gate. The reported version must be at least
                        // ProductVersion(2, 1, 0, 0, 0). Because the comparison is >=, a hub
                        // reporting exactly that value passes, and any lower value gets no entry.
                        // ObdenixHubInfo is reached with ?., so this line tolerates it being null.
                        if (ViewModel.ObdenixHubInfo?.Version >= new ProductVersion(2, 1, 0, 0, 0))
                        {
                            item = new MenuItem();
                            item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_AddListToHub");
                            item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_AddListToObdenixHub");
                            item.Icon = "pb_icon_hub_lists";
                            item.Command = ViewModel.AddListToHubCommand;
                            item.CommandTarget = this;
                            item.CommandParameter = value;
                            contextMenu.Items.Add(item);
                        }
                    }
                }
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_Variable_Copy");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Copy");
                item.Icon = "pb_icon_copy";
                // The same clipboard command as the variable leaf's Copy. The second copy entry,
                // with CopyDataWithSubQueriesCommand, also carries the COPY tag, so the tag alone
                // does not tell the two apart.
                item.Command = ViewModel.DuplicateVariableToClipboardCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                item.Tag = "COPY";
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_CopyWithDataflows");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_CopyWithQueries");
                item.Icon = "pb_icon_copy_dataflow";
                item.Command = ViewModel.CopyDataWithSubQueriesCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                item.Tag = "COPY";
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_Duplicate");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Duplicate");
                item.Icon = "pb_icon_duplicate";
                item.Command = ViewModel.DuplicateDataCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                item.Tag = "DUPLICATE";
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_Delete");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                item.Icon = "pb_icon_bin";
                item.Command = ViewModel.DeleteDataCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_ShowAllReferences");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_ShowAllReferences");
                item.Icon = "pb_icon_hyperlink";
                item.Command = ViewModel.ShowAllReferencesCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                return contextMenu;
            });

            // Query (dataflow) node menu. It mirrors the data node layout but uses the
            // query-specific commands for edit, rename, refresh script, copy, delete and
            // duplicate. It sets no automation ids.
            sourceProvider.ContextMenus.Add($"Node-{TreeViewNodeItemTypes.QueryNode}", (value, package) =>
            {
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Edit");
                item.Icon = "pb_icon_pencil";
                item.Command = ViewModel.EditQueryCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Rename");
                item.Icon = "pb_icon_rename";
                item.Command = ViewModel.EditQueryNameCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_ManipulateDataWithADataflow");
                item.Icon = "pb_icon_dataflow";
                item.Command = ViewModel.CreateDataflowCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                // Query nodes open their refresh script through EditQueryEventsCommand, whereas
                // data and variable nodes use EditDataEventsCommand.
                if (ViewModel.Package.Type == PackageInfoTypes.UI)
                {
                    item = new MenuItem();
                    item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_EditRefreshScript");
                    item.Icon = "pb_icon_reset";
                    item.Command = ViewModel.EditQueryEventsCommand;
                    item.CommandTarget = this;
                    item.CommandParameter = value;
                    contextMenu.Items.Add(item);
                }
                // The enable/disable entry is shown only for reloadable lists, and its header
                // depends on the concrete type. Example: an Object that is a QueryListElementInfo,
                // and also matches ReloadableListElementInfo, gets the dataflow header
                // "MainWindow_Enable_DisableDataflow". Any other ReloadableListElementInfo gets
                // the data source header. Both headers share the same icon and
                // EnableDisableListCommand.
                if (value is TreeViewNodeItem reconnectableNodeItem && reconnectableNodeItem.Object is ReloadableListElementInfo reconnectableListElement)
                {
                    item = new MenuItem();
                    if (reconnectableNodeItem.Object is QueryListElementInfo)
                    {
                        item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_Enable_DisableDataflow");
                        item.Icon = "pb_icon_shutdown";
                    }
                    else
                    {
                        item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Enable_DisableDatasource");
                        item.Icon = "pb_icon_shutdown";
                    }
                    item.Command = ViewModel.EnableDisableListCommand;
                    item.CommandTarget = this;
                    item.CommandParameter = value;
                    contextMenu.Items.Add(item);
                }
                
                // The same hub gate as in the variable node menu, written as one combined
                // condition. Both an IListElement model and a connected hub are needed before the
                // version is checked.
                if (value is TreeViewNodeItem addItem && addItem.Object is IListElement && ViewModel.IsHubConnected)
                {
                    if (ViewModel.ObdenixHubInfo?.Version >= new ProductVersion(2, 1, 0, 0, 0))
                    {
                        item = new MenuItem();
                        item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_AddListToObdenixHub");
                        item.Icon = "pb_icon_hub_lists";
                        item.Command = ViewModel.AddListToHubCommand;
                        item.CommandTarget = this;
                        item.CommandParameter = value;
                        contextMenu.Items.Add(item);
                    }
                }
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Copy");
                item.Icon = "pb_icon_copy";
                // Unlike the data and variable menus, the query copy entries set no COPY tag, and
                // Delete comes before Duplicate.
                item.Command = ViewModel.CopyQueryCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_CopyWithQueries");
                item.Icon = "pb_icon_copy_dataflow";
                item.Command = ViewModel.CopyQueryWithSubQueriesCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                item.Icon = "pb_icon_bin";
                item.Command = ViewModel.DeleteQueryCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Duplicate");
                item.Icon = "pb_icon_duplicate";
                item.Command = ViewModel.DuplicateQueryCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_ShowAllReferences");
                item.Icon = "pb_icon_hyperlink";
                item.Command = ViewModel.ShowAllReferencesCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                return contextMenu;
            });

            // Flows
            sourceProvider.ContextMenus.Add($"Node-{TreeViewNodeItemTypes.HubflowRoot}", (value, package) =>
            {
                // Hubflow section root: add a hubflow, paste a hubflow from the clipboard, and
                // list unused hubflows, each group separated.
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_Flows_MenuItem_AddFlow");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_AddHubflow");
                item.Icon = "pb_icon_flows";
                item.Command = ViewModel.AddHubflowCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_Flows_MenuItem_Paste");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Paste");
                item.Icon = "pb_icon_paste";
                item.Command = ViewModel.AddHubflowFromClipboardCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_Flows_MenuItem_ShowUnused");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_UnusedHubflows");
                item.Icon = "pb_icon_find_unused";
                item.Command = ViewModel.ShowUnusedHubflowsCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                return contextMenu;
            });

            sourceProvider.ContextMenus.Add($"Leaf-{TreeViewLeafItemTypes.Hubflow}", (value, package) =>
            {
                // Hubflow leaf menu. Copy and Duplicate have hubflow-specific commands. References
                // are shown through ShowAllFlowReferencesCommand, not the shared
                // ShowAllReferencesCommand.
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Copy");
                item.Icon = "pb_icon_copy";
                item.Command = ViewModel.DuplicateHubflowToClipboardCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                item.Tag = "COPY";
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Duplicate");
                item.Icon = "pb_icon_duplicate";
                item.Command = ViewModel.DuplicateHubflowCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                item.Tag = "DUPLICATE";
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                item.Icon = "pb_icon_bin";
                item.Command = ViewModel.DeleteHubflowCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_ShowAllReferences");
                item.Icon = "pb_icon_hyperlink";
                item.Command = ViewModel.ShowAllFlowReferencesCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                return contextMenu;
            });

            // Programs
            sourceProvider.ContextMenus.Add($"Node-{TreeViewNodeItemTypes.RefreshedScriptFolder}", (value, package) =>
            {
                // Menu for refreshed-script folders, used both for the section root and for its
                // subfolders. Add and Add Folder are always offered; Delete depends on which
                // folder was clicked.
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Add");
                item.Icon = "pb_icon_add";
                item.Command = ViewModel.AddRefreshedScriptCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_AddFolder");
                item.Command = ViewModel.AddScriptFolderCommand;
                item.Icon = "pb_icon_folder";
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);

                // Reference comparison against the section root's tree item. The root keeps only
                // Add and Add Folder, while any subfolder also gets a separator and Delete. The
                // same root check is repeated for the function, event, timer and activation
                // folders below, each against its own root getter.
                if (value != GetRefreshedScriptRoot())
                {
                    contextMenu.Items.Add(new Separator());

                    item = new MenuItem();
                    item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                    // DeleteScriptFolderCommand is shared by every script folder kind in this
                    // code. It receives the folder tree item and has to handle all of them.
                    item.Command = ViewModel.DeleteScriptFolderCommand;
                    item.Icon = "pb_icon_bin";
                    item.CommandTarget = this;
                    item.CommandParameter = value;
                    contextMenu.Items.Add(item);
                }

                return contextMenu;
            });

            sourceProvider.ContextMenus.Add($"Node-{TreeViewNodeItemTypes.GlobalFunctionsScriptFolder}", (value, package) =>
            {
                // Function script folders offer add, add folder, paste and unused functions. A
                // subfolder additionally gets Delete, appended last after the unused entry.
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Add");
                item.Icon = "pb_icon_add";
                item.Command = ViewModel.AddFunctionScriptCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_AddFolder");
                item.Command = ViewModel.AddScriptFolderCommand;
                item.Icon = "pb_icon_folder";
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Paste");
                item.Icon = "pb_icon_paste";
                item.Command = ViewModel.PasteFunctionScriptCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_UnusedFunctions");
                item.Icon = "pb_icon_find_unused";
                item.Command = ViewModel.ShowUnusedFunctionsCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);

                // Compared against the global-functions root item. Only a folder that is not the
                // root receives the delete group.
                if (value != GetGlobalFunctionsScriptRoot())
                {
                    contextMenu.Items.Add(new Separator());

                    item = new MenuItem();
                    item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                    item.Command = ViewModel.DeleteScriptFolderCommand;
                    item.Icon = "pb_icon_bin";
                    item.CommandTarget = this;
                    item.CommandParameter = value;
                    contextMenu.Items.Add(item);
                }

                return contextMenu;
            });


            sourceProvider.ContextMenus.Add($"Node-{TreeViewNodeItemTypes.GlobalEventsScriptFolder}", (value, package) =>
            {
                // Global events folder menu. Instead of a generic Add, each event gets its own
                // entry bound to its own command on ViewModel: four swipe directions, three
                // keyboard/screen inputs, script error, data source update failure, and four SIP
                // call events. Separators group them by kind. All entries receive the folder item
                // as their parameter, and Add Folder and the root-dependent Delete follow at the
                // end.
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_SwipedUp");
                item.Icon = "pb_icon_chevron_up";
                item.Command = ViewModel.EditGlobalEventSwipedUpCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);

                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_SwipedDown");
                item.Icon = "pb_icon_chevron_down";
                item.Command = ViewModel.EditGlobalEventSwipedDownCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);

                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_SwipedLeft");
                item.Icon = "pb_icon_chevron_left";
                item.Command = ViewModel.EditGlobalEventSwipedLeftCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);

                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_SwipedRight");
                item.Icon = "pb_icon_chevron_right";
                item.Command = ViewModel.EditGlobalEventSwipedRightCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);

                contextMenu.Items.Add(new Separator());

                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_KeyPressed");
                item.Icon = "pb_icon_keyboard_enter";
                item.Command = ViewModel.EditGlobalEventKeyPressedCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);

                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_KeyInput");
                item.Icon = "pb_icon_keyboard_a";
                item.Command = ViewModel.EditGlobalEventKeyInputCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);

                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_ScreenClicked");
                item.Icon = "pb_icon_finger";
                item.Command = ViewModel.EditGlobalEventScreenClickedCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);

                contextMenu.Items.Add(new Separator());

                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_ScriptError");
                item.Icon = "pb_icon_warning";
                item.Command = ViewModel.EditGlobalEventScriptErrorCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);

                contextMenu.Items.Add(new Separator());

                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_UpdateOfDataSourceFailed");
                item.Icon = "pb_icon_warning";
                item.Command = ViewModel.EditGlobalEventDataSourceUpdateFailedCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);

                contextMenu.Items.Add(new Separator());

                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_CallIncoming");
                item.Icon = "pb_icon_call_incoming";
                // The four call entries bind the EditGlobalEventSip… commands. Each opens its own
                // script through its own command, even though the folder item is the only
                // parameter.
                item.Command = ViewModel.EditGlobalEventSipCallIncomingCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);

                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_CallStarted");
                item.Icon = "pb_icon_call_started";
                item.Command = ViewModel.EditGlobalEventSipCallStartedCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);

                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_CallEnded");
                item.Icon = "pb_icon_call_ended";
                item.Command = ViewModel.EditGlobalEventSipCallEndedCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);

                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_DialSignalReceived");
                item.Icon = "pb_icon_dial_signal";
                item.Command = ViewModel.EditGlobalEventSipCallDtmfSignalReceivedCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);

                contextMenu.Items.Add(new Separator());

                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_AddFolder");
                item.Command = ViewModel.AddScriptFolderCommand;
                item.Icon = "pb_icon_folder";
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);

                // Root check against the global-events root. Deleting is offered only for
                // subfolders, after Add Folder.
                if (value != GetGlobalEventsScriptRoot())
                {
                    contextMenu.Items.Add(new Separator());

                    item = new MenuItem();
                    item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                    item.Command = ViewModel.DeleteScriptFolderCommand;
                    item.Icon = "pb_icon_bin";
                    item.CommandTarget = this;
                    item.CommandParameter = value;
                    contextMenu.Items.Add(item);
                }

                return contextMenu;
            });

            sourceProvider.ContextMenus.Add($"Node-{TreeViewNodeItemTypes.TimerScriptFolder}", (value, package) =>
            {
                // Timer script folders: add a timer, add a subfolder, and Delete only when the
                // folder is not the timer root.
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Add");
                item.Icon = "pb_icon_add";
                item.Command = ViewModel.AddTimerCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_AddFolder");
                item.Command = ViewModel.AddScriptFolderCommand;
                item.Icon = "pb_icon_folder";
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);

                if (value != GetTimerScriptRoot())
                {
                    contextMenu.Items.Add(new Separator());

                    item = new MenuItem();
                    item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                    item.Command = ViewModel.DeleteScriptFolderCommand;
                    item.Icon = "pb_icon_bin";
                    item.CommandTarget = this;
                    item.CommandParameter = value;
                    contextMenu.Items.Add(item);
                }

                return contextMenu;
            });

            sourceProvider.ContextMenus.Add($"Node-{TreeViewNodeItemTypes.ActivationScriptFolder}", (value, package) =>
            {
                // Activation script folders use the same layout, with AddActivationScriptCommand
                // as the add entry.
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Add");
                item.Icon = "pb_icon_add";
                item.Command = ViewModel.AddActivationScriptCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_AddFolder");
                item.Command = ViewModel.AddScriptFolderCommand;
                item.Icon = "pb_icon_folder";
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);

                if (value != GetActivationScriptRoot())
                {
                    contextMenu.Items.Add(new Separator());

                    item = new MenuItem();
                    item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                    item.Command = ViewModel.DeleteScriptFolderCommand;
                    item.Icon = "pb_icon_bin";
                    item.CommandTarget = this;
                    item.CommandParameter = value;
                    contextMenu.Items.Add(item);
                }

                return contextMenu;
            });

            sourceProvider.ContextMenus.Add($"Leaf-{TreeViewLeafItemTypes.ActivationScript}", (value, package) =>
            {
                // Activation script leaves offer only Edit and Delete, through the
                // EditScriptCommand and DeleteScriptCommand that the other script leaves share.
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Edit");
                item.Icon = "pb_icon_pencil";
                item.Command = ViewModel.EditScriptCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                item.Icon = "pb_icon_bin";
                item.Command = ViewModel.DeleteScriptCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                return contextMenu;
            });

            sourceProvider.ContextMenus.Add($"Leaf-{TreeViewLeafItemTypes.ControlScript}", (value, package) =>
            {
                // Control script leaves use the same two-entry menu and the same two shared script
                // commands.
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Edit");
                item.Icon = "pb_icon_pencil";
                item.Command = ViewModel.EditScriptCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                item.Icon = "pb_icon_bin";
                item.Command = ViewModel.DeleteScriptCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                return contextMenu;
            });

            sourceProvider.ContextMenus.Add($"Node-{TreeViewNodeItemTypes.ControlScriptFolder}", (value, package) =>
            {
                // Control script folder menu. Unlike the other script folders, it has no Add
                // entry, and it can return an empty menu.
                var contextMenu = new ContextMenu();
                // The `as` cast yields null for anything that is not a TreeViewNodeItem. That case
                // is then treated the same as clicking the root.
                var node = value as TreeViewNodeItem;
                var parentScriptNode = GetControlScriptRoot();

                // For a non-node value, or for the control-script root itself, an empty
                // ContextMenu with no items is returned rather than null.
                if (node == null || node == parentScriptNode)
                {
                    return contextMenu;
                }

                var item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_AddFolder");
                item.Command = ViewModel.AddScriptFolderCommand;
                item.Icon = "pb_icon_folder";
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);

                // Delete is limited to folders below the first level. Example: a folder directly
                // under the control-script root has that root as its Parent, so it gets only Add
                // Folder. A folder one level deeper has a different Parent and also gets Delete.
                if (node.Parent != parentScriptNode)
                {
                    contextMenu.Items.Add(new Separator());

                    item = new MenuItem();
                    item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                    item.Command = ViewModel.DeleteScriptFolderCommand;
                    item.Icon = "pb_icon_bin";
                    item.CommandTarget = this;
                    item.CommandParameter = value;
                    contextMenu.Items.Add(item);
                }

                return contextMenu;
            });

            sourceProvider.ContextMenus.Add($"Leaf-{TreeViewLeafItemTypes.RefreshedScript}", (value, package) =>
            {
                // Refreshed script leaves: Edit and Delete only, through the shared script
                // commands.
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Edit");
                item.Icon = "pb_icon_pencil";
                item.Command = ViewModel.EditScriptCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                item.Icon = "pb_icon_bin";
                item.Command = ViewModel.DeleteScriptCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                return contextMenu;
            });

            sourceProvider.ContextMenus.Add($"Leaf-{TreeViewLeafItemTypes.GlobalEventScript}", (value, package) =>
            {
                // Global event script leaves: the same Edit and Delete pair.
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Edit");
                item.Icon = "pb_icon_pencil";
                item.Command = ViewModel.EditScriptCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                item.Icon = "pb_icon_bin";
                item.Command = ViewModel.DeleteScriptCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                return contextMenu;
            });

            sourceProvider.ContextMenus.Add($"Leaf-{TreeViewLeafItemTypes.FunctionScript}", (value, package) =>
            {
                // Function script leaves add Settings, clipboard copy, duplicate and references to
                // the basic edit/delete set. Copy, duplicate, delete and references have
                // function-specific commands instead of the shared script ones.
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Edit");
                item.Icon = "pb_icon_pencil";
                item.Command = ViewModel.EditScriptCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Settings");
                item.Icon = "pb_icon_settings";
                item.Command = ViewModel.EditScriptSettingsCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Copy");
                item.Icon = "pb_icon_copy";
                item.Command = ViewModel.CopyFunctionScriptCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Duplicate");
                item.Icon = "pb_icon_duplicate";
                item.Command = ViewModel.DuplicateFunctionScriptCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                item.Icon = "pb_icon_bin";
                item.Command = ViewModel.DeleteFunctionScriptCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_ShowAllReferences");
                item.Icon = "pb_icon_hyperlink";
                item.Command = ViewModel.ShowAllFunctionReferencesCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                return contextMenu;
            });

            sourceProvider.ContextMenus.Add($"Leaf-{TreeViewLeafItemTypes.TimerScript}", (value, package) =>
            {
                // Timer leaves combine timer-specific rename and duplicate commands with the
                // shared DeleteScriptCommand. An enable/disable entry bound to
                // EnableDisableScriptCommand comes last.
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Edit");
                item.Icon = "pb_icon_pencil";
                item.Command = ViewModel.EditScriptCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Rename");
                item.Icon = "pb_icon_rename";
                item.Command = ViewModel.EditTimerNameCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Duplicate");
                item.Icon = "pb_icon_duplicate";
                item.Command = ViewModel.DuplicateTimerCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                item.Icon = "pb_icon_bin";
                item.Command = ViewModel.DeleteScriptCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Enable_DisableDatasource");
                item.Icon = "pb_icon_shutdown";
                item.Command = ViewModel.EnableDisableScriptCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                return contextMenu;
            });


            // Screens
            sourceProvider.ContextMenus.Add($"Node-{TreeViewNodeItemTypes.ScreenRoot}", (value, package) =>
            {
                // Screen section root: add a screen, edit the screen size, and paste a screen
                // element from the clipboard, each in its own group.
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_ScreenRoot_MenuItem_AddScreen");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_AddScreen");
                item.Icon = "pb_icon_add";
                item.Command = ViewModel.AddScreenCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_ScreenRoot_MenuItem_EditScreenSize");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_EditScreenSize");
                item.Icon = "pb_icon_pencil";
                item.Command = ViewModel.EditScreenSizeCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "ContextMenu_ScreenRoot_MenuItem_Paste");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Paste");
                item.Icon = "pb_icon_paste";
                item.Command = ViewModel.AddScreenElementFromClipboardCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                return contextMenu;
            });

            sourceProvider.ContextMenus.Add($"Node-{TreeViewNodeItemTypes.Screen}", (value, package) =>
            {
                // Menu for a single screen node. It covers rename and enable/disable, then the
                // copy and duplicate variants with delete, reordering with move up/down,
                // visibility and lock resets, and finally the screen's activation script.
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Rename");
                item.Icon = "pb_icon_rename";
                item.Command = ViewModel.EditScreenNameCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "General_Enable_DisableScreen");
                item.Icon = "pb_icon_shutdown";
                item.Command = ViewModel.EnableDisableScreenCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Copy");
                item.Icon = "pb_icon_copy";
                item.Command = ViewModel.DuplicateScreenToClipboardCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Duplicate");
                item.Icon = "pb_icon_duplicate";
                item.Command = ViewModel.DuplicateScreenCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_Duplicate_onlyLockedControls_");
                item.Icon = "pb_icon_duplicate";
                // A second duplicate entry bound to DuplicateScreenOnlyFixedControlsCommand, next
                // to the plain DuplicateScreenCommand. It reuses the duplicate icon, so only the
                // header tells the two apart.
                item.Command = ViewModel.DuplicateScreenOnlyFixedControlsCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                item.Icon = "pb_icon_bin";
                item.Command = ViewModel.DeleteScreenCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_MoveUp");
                item.Icon = "pb_icon_chevron_up";
                // Move up and move down receive the screen tree item. Any range check at the first
                // or last position is up to the commands, since both entries are always added.
                item.Command = ViewModel.MoveScreenUpCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_MoveDown");
                item.Icon = "pb_icon_chevron_down";
                item.Command = ViewModel.MoveScreenDownCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_ShowAll");
                item.Icon = "pb_icon_view";
                item.Command = ViewModel.ShowAllScreenControlCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_UnlockAll");
                item.Icon = "pb_icon_unlock";
                item.Command = ViewModel.UnlockAllScreenControlCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());

                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_EditActivationScript");
                item.Icon = "pb_icon_script";
                // Opens the screen's activation script through EditActivationScriptCommand, with
                // the screen tree item as its parameter.
                item.Command = ViewModel.EditActivationScriptCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);

                return contextMenu;
            });

            sourceProvider.ContextMenus.Add($"Node-{TreeViewNodeItemTypes.ResourceRoot}", (value, package) =>
            {
                // Resource root menu. The items produced by CreateResourceMenuItems come first,
                // then paste and unused resources, each after a separator.
                var contextMenu = new ContextMenu();

                // CreateResourceMenuItems is called with the concrete MenuItem and Separator types
                // and with true for the root; the resource folder menu passes false. The items are
                // added in the order they are yielded, so an empty sequence leaves the menu
                // starting with a separator.
                foreach (var item in this
                             .CreateResourceMenuItems<MenuItem, Separator>(value, package, true))
                {
                    contextMenu.Items.Add(item);
                }

                contextMenu.Items.Add(new Separator());
                var item1 = new MenuItem();
                item1.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Paste");
                item1.Icon = "pb_icon_paste";
                // Pasting a resource uses AddResourceElementFromClipboardCommand, the resource
                // section's counterpart to the variable and screen clipboard commands.
                item1.Command = ViewModel.AddResourceElementFromClipboardCommand;
                item1.CommandTarget = this;
                item1.CommandParameter = value;
                contextMenu.Items.Add(item1);

                contextMenu.Items.Add(new Separator());
                item1 = new MenuItem();
                item1.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_UnusedResources");
                item1.Icon = "pb_icon_find_unused";
                item1.Command = ViewModel.ShowUnusedResourcesCommand;
                item1.CommandTarget = this;
                item1.CommandParameter = value;
                contextMenu.Items.Add(item1);

                return contextMenu;
            });

            sourceProvider.ContextMenus.Add($"Node-{TreeViewNodeItemTypes.ResourceFolder}", (value, package) =>
            {
                // Resource folder menu. The generated items come first, then rename, add folder
                // and delete. There is no paste or unused entry here.
                var contextMenu = new ContextMenu();

                foreach (var item in this
                             .CreateResourceMenuItems<MenuItem, Separator>(value, package, false))
                {
                    contextMenu.Items.Add(item);
                }
                
                contextMenu.Items.Add(new Separator());

                var item1 = new MenuItem();
                item1.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Rename");
                item1.Icon = "pb_icon_rename";
                // The same EditFolderNameCommand as the data and variable folders, with the RENAME
                // tag, so one rename command serves three folder kinds.
                item1.Command = ViewModel.EditFolderNameCommand;
                item1.CommandTarget = this;
                item1.CommandParameter = value;
                item1.Tag = "RENAME";
                contextMenu.Items.Add(item1);

                item1 = new MenuItem();
                item1.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_AddFolder");
                item1.Icon = "pb_icon_folder";
                item1.Command = ViewModel.AddResourceFolderCommand;
                item1.CommandTarget = this;
                item1.CommandParameter = value;
                contextMenu.Items.Add(item1);

                contextMenu.Items.Add(new Separator());

                item1 = new MenuItem();
                item1.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                item1.Icon = "pb_icon_bin";
                // Resource folders are deleted through DeleteResourceFolderCommand, not through
                // the data or script folder commands.
                item1.Command = ViewModel.DeleteResourceFolderCommand;
                item1.CommandTarget = this;
                item1.CommandParameter = value;
                contextMenu.Items.Add(item1);

                return contextMenu;
            });


            // Data Source elements
            sourceProvider.ContextMenus.Add($"Leaf-{TreeViewLeafItemTypes.Data}", (value, package) =>
            {
                // Data source leaf menu. The optional refresh-script entry brings its own leading
                // separator, unlike the variable leaf, which places it after. The enable/disable
                // and connection entries appear only for matching model types.
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_Edit");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Edit");
                item.Icon = "pb_icon_pencil";
                item.Command = ViewModel.EditDataCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_Rename");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Rename");
                item.Icon = "pb_icon_rename";
                item.Command = ViewModel.EditDataNameCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                if (ViewModel.Package.Type == PackageInfoTypes.UI)
                {
                    contextMenu.Items.Add(new Separator());
                    item = new MenuItem();
                    item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_EditReloadedScript");
                    item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_EditRefreshScript");
                    item.Icon = "pb_icon_reset";
                    item.Command = ViewModel.EditDataEventsCommand;
                    item.CommandTarget = this;
                    item.CommandParameter = value;
                    contextMenu.Items.Add(item);
                }
                if (value is TreeViewLeafItem leafItem)
                {
                    // A C# type pattern with `or`: the entry appears when Object is a
                    // ReloadableListElementInfo, an OpcUaListElementInfo or an
                    // MqttListElementInfo, or a type derived from one of them. For any other
                    // model, nothing is added, and the copy group follows directly after its
                    // separator.
                    if (leafItem.Object is ReloadableListElementInfo or OpcUaListElementInfo or MqttListElementInfo)
                    {
                        item = new MenuItem();
                        item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_EnableDisable");
                        item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Enable_DisableDatasource");
                        item.Icon = "pb_icon_shutdown";
                        item.Command = ViewModel.EnableDisableListCommand;
                        item.CommandTarget = this;
                        item.CommandParameter = value;
                        contextMenu.Items.Add(item);
                    }
                }
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_Copy");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Copy");
                item.Icon = "pb_icon_copy";
                // Data sources copy through CopyDataCommand, not the
                // DuplicateVariableToClipboardCommand used for variables. The two kinds take
                // different clipboard paths.
                item.Command = ViewModel.CopyDataCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_Duplicate");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Duplicate");
                item.Icon = "pb_icon_duplicate";
                item.Command = ViewModel.DuplicateDataCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_Delete");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                item.Icon = "pb_icon_bin";
                item.Command = ViewModel.DeleteDataCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                // The connection copy/paste pair is gated on the base types that GetBaseTypes
                // returns for the model's runtime type, rather than on an is-test. Whether a type
                // qualifies depends on ConnectionListElementInfo appearing in that sequence. When
                // it does, both connection entries are added together, with one separator before
                // them.
                if (value is TreeViewLeafItem leafListItem && leafListItem.Object.GetType().GetBaseTypes().Contains(typeof(ConnectionListElementInfo)))
                {
                    contextMenu.Items.Add(new Separator());
                    item = new MenuItem();
                    item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_CopyConnection");
                    item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_CopyConnection");
                    item.Icon = "pb_icon_connection";
                    item.Command = ViewModel.CopyDatasourceConnectionCommand;
                    item.CommandTarget = this;
                    item.CommandParameter = value;
                    contextMenu.Items.Add(item);
                    item = new MenuItem();
                    item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_PasteConnection");
                    item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_PasteConnection");
                    item.Icon = "pb_icon_connection";
                    item.Command = ViewModel.PasteDatasourceConnectionCommand;
                    item.CommandTarget = this;
                    item.CommandParameter = value;
                    contextMenu.Items.Add(item);
                }
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_ShowAllReferences");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_ShowAllReferences");
                item.Icon = "pb_icon_hyperlink";
                item.Command = ViewModel.ShowAllReferencesCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);

                return contextMenu;
            });

            sourceProvider.ContextMenus.Add($"Node-{TreeViewNodeItemTypes.Data}", (value, package) =>
            {
                // Data source node menu, for data sources shown as expandable nodes. It merges the
                // leaf menu's entries with the dataflow, hub and copy-with-dataflows entries of
                // the variable node menu.
                var contextMenu = new ContextMenu();
                var item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_Edit");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Edit");
                item.Icon = "pb_icon_pencil";
                item.Command = ViewModel.EditDataCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_Rename");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Rename");
                item.Icon = "pb_icon_rename";
                item.Command = ViewModel.EditDataNameCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());
                // The dataflow entry is left out for TimeElementInfo models and for values that
                // are not TreeViewNodeItems. Every other node model gets it.
                if (value is TreeViewNodeItem node && !(node.Object is TimeElementInfo))
                {
                    item = new MenuItem();
                    item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_ProcessDataflow");
                    item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_ManipulateDataWithADataflow");
                    item.Icon = "pb_icon_dataflow";
                    item.Command = ViewModel.CreateDataflowCommand;
                    item.CommandTarget = this;
                    item.CommandParameter = value;
                    contextMenu.Items.Add(item);
                }
                if (ViewModel.Package.Type == PackageInfoTypes.UI)
                {
                    item = new MenuItem();
                    item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_EditReloadedScript");
                    item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_EditRefreshScript");
                    item.Icon = "pb_icon_reset";
                    item.Command = ViewModel.EditDataEventsCommand;
                    item.CommandTarget = this;
                    item.CommandParameter = value;
                    contextMenu.Items.Add(item);
                }
                // Same enable/disable type test as the data leaf, applied here to the node's
                // Object.
                if (value is TreeViewNodeItem nodeItem)
                {
                    if (nodeItem.Object is ReloadableListElementInfo or OpcUaListElementInfo or MqttListElementInfo)
                    {
                        item = new MenuItem();
                        item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_EnableDisable");
                        item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Enable_DisableDatasource");
                        item.Icon = "pb_icon_shutdown";
                        item.Command = ViewModel.EnableDisableListCommand;
                        item.CommandTarget = this;
                        item.CommandParameter = value;
                        contextMenu.Items.Add(item);
                    }
                }
                // Same hub and version gate as the other list menus. A connected hub reporting at
                // least 2.1.0.0.0 and an IListElement model are both needed.
                if (value is TreeViewNodeItem pbHuItem && pbHuItem.Object is IListElement && ViewModel.IsHubConnected)
                {
                    if (ViewModel.ObdenixHubInfo?.Version >= new ProductVersion(2, 1, 0, 0, 0))
                    {
                        item = new MenuItem();
                        item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_AddListToHub");
                        item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_AddListToObdenixHub");
                        item.Icon = "pb_icon_hub_lists";
                        item.Command = ViewModel.AddListToHubCommand;
                        item.CommandTarget = this;
                        item.CommandParameter = value;
                        contextMenu.Items.Add(item);
                    }
                }
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_Copy");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Copy");
                item.Icon = "pb_icon_copy";
                item.Command = ViewModel.CopyDataCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_CopyWithDataflows");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_CopyWithQueries");
                item.Icon = "pb_icon_copy_dataflow";
                item.Command = ViewModel.CopyDataWithSubQueriesCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_Duplicate");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Duplicate");
                item.Icon = "pb_icon_duplicate";
                item.Command = ViewModel.DuplicateDataCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_Delete");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                item.Icon = "pb_icon_bin";
                item.Command = ViewModel.DeleteDataCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                // The connection copy/paste pair for nodes, using the same GetBaseTypes test as
                // the leaf version and the same automation ids.
                if (value is TreeViewNodeItem nodeListItem && nodeListItem.Object.GetType().GetBaseTypes().Contains(typeof(ConnectionListElementInfo)))
                {
                    contextMenu.Items.Add(new Separator());
                    item = new MenuItem();
                    item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_CopyConnection");
                    item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_CopyConnection");
                    item.Icon = "pb_icon_connection";
                    item.Command = ViewModel.CopyDatasourceConnectionCommand;
                    item.CommandTarget = this;
                    item.CommandParameter = value;
                    contextMenu.Items.Add(item);
                    item = new MenuItem();
                    item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_PasteConnection");
                    item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "MainWindow_PasteConnection");
                    item.Icon = "pb_icon_connection";
                    item.Command = ViewModel.PasteDatasourceConnectionCommand;
                    item.CommandTarget = this;
                    item.CommandParameter = value;
                    contextMenu.Items.Add(item);
                }
                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_ShowAllReferences");
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_ShowAllReferences");
                item.Icon = "pb_icon_hyperlink";
                item.Command = ViewModel.ShowAllReferencesCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                return contextMenu;
            });


            // Controls
            sourceProvider.ContextMenus.Add($"Node-{TreeViewNodeItemTypes.ControlGroup}", (value, package) =>
            {
                // Menu for a control group on a screen. It holds clipboard, delete and rename
                // entries, then visibility and lock, grouping and framing, optional component
                // creation, z-order, and finally the entries from
                // AddPackageExplorerTagContextMenu.
                var contextMenu = new ContextMenu();
                if (value is TreeViewNodeItem node1 && node1.Object is ControlGroupInfo group1)
                {
                    // Hover-Preselect NUR für Gruppen (nicht für Control/Leaf)
                    contextMenu.Opened += (s, e) =>
                    {
                        // Runs on Opened instead of during the build, so the group becomes the
                        // current selection only when the menu is actually shown. Each build
                        // creates a new menu, so each menu carries exactly one such handler.
                        Current.SelectGroupOnly(group1);
                    };
                }
                var item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Copy");
                // AutomationProperties.SetAutomationId writes the same attached property that the
                // other menus set with SetValue; the two forms are interchangeable.
                AutomationProperties.SetAutomationId(item, "ContextMenu_ControlGroup_Copy");
                item.Icon = "pb_icon_copy";
                item.Command = ViewModel.CopyControlGroupCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                item.Tag = "COPY";
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                AutomationProperties.SetAutomationId(item, "ContextMenu_ControlGroup_Delete");
                item.Icon = "pb_icon_bin";
                item.Command = ViewModel.DeleteControlGroupCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                // InputGestureText only displays the shortcut text beside the header; it does not
                // register a key binding. The actual DEL handling, and the other shortcuts shown
                // below, have to be bound elsewhere.
                item.InputGestureText = "DEL";
                item.Tag = "DELETE";
                contextMenu.Items.Add(item);

                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Rename");
                AutomationProperties.SetAutomationId(item, "ContextMenu_ControlGroup_Rename");
                item.Icon = "pb_icon_rename";
                item.Command = ViewModel.EditControlGroupNameCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                item.Tag = "RENAME";
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());

                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Show");
                AutomationProperties.SetAutomationId(item, "ContextMenu_ControlGroup_Show");
                item.Icon = "pb_icon_view";
                item.Command = ViewModel.ShowControlGroupCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                item.Tag = "SHOW";
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Hide");
                AutomationProperties.SetAutomationId(item, "ContextMenu_ControlGroup_Hide");
                item.Icon = "pb_icon_hide";
                item.Command = ViewModel.HideControlGroupCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                item.Tag = "HIDE";
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Lock");
                AutomationProperties.SetAutomationId(item, "ContextMenu_ControlGroup_Lock");
                item.Icon = "pb_icon_lock";
                // Lock and Unlock both bind LockControlCommand with the same parameter. Only the
                // header, icon and Tag (LOCK or UNLOCK) differ between the two entries.
                item.Command = ViewModel.LockControlCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                item.Tag = "LOCK";
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Unlock");
                AutomationProperties.SetAutomationId(item, "ContextMenu_ControlGroup_Unlock");
                item.Icon = "pb_icon_unlock";
                item.Command = ViewModel.LockControlCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                item.Tag = "UNLOCK";
                contextMenu.Items.Add(item);
                contextMenu.Items.Add(new Separator());

                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Group");
                AutomationProperties.SetAutomationId(item, "ContextMenu_ControlGroup_Group");
                item.Icon = "pb_icon_group";
                item.Command = ViewModel.GroupSelectionCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                item.Tag = "GROUP";
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Ungroup");
                AutomationProperties.SetAutomationId(item, "ContextMenu_ControlGroup_Ungroup");
                item.Icon = "pb_icon_ungroup";
                item.Command = ViewModel.UngroupSelectionCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                item.Tag = "UNGROUP";
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Frame");
                AutomationProperties.SetAutomationId(item, "ContextMenu_ControlGroup_Frame");
                item.Icon = "pb_icon_frame";
                item.Command = ViewModel.FrameControlOrGroupCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                item.Tag = "FRAME";
                contextMenu.Items.Add(item);

                // Create Component is offered only for groups that have no ComponentInstanceId and
                // for which no component instance is found. Groups already tied to a component
                // never show the entry.
                if (value is TreeViewNodeItem nodeItem1 && nodeItem1.Object is ControlGroupInfo { ComponentInstanceId: null } ctrlGroupInfo)
                {
                    // The designer's model is passed as a ScreenInfo. When Designer is null or its
                    // model is not a ScreenInfo, the helper receives null, and its result alone
                    // decides whether the entry appears.
                    var instanceForGroup = ComponentHelper.GetComponentInstanceForGroup(Designer?.Model as ScreenInfo, ctrlGroupInfo.ID);
                    if (instanceForGroup == null)
                    {
                        item = new MenuItem();
                        item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_CreateComponent");
                        AutomationProperties.SetAutomationId(item, "ContextMenu_ControlGroup_CreateComponent");
                        item.Icon = "pb_icon_component_master";
                        item.Command = ViewModel.CreateComponentCommand;
                        item.CommandTarget = this;
                        item.CommandParameter = value;
                        item.Tag = "CREATECOMPONENT";
                        item.InputGestureText = "Ctrl+Q";
                        contextMenu.Items.Add(item);
                    }
                }

                contextMenu.Items.Add(new Separator());

                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_BringToFront");
                AutomationProperties.SetAutomationId(item, "ContextMenu_ControlGroup_BringToFront");
                item.Icon = "pb_icon_to_front";
                item.Command = ViewModel.BringControlToFrontCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                // The four z-order entries are bound to separate commands. BringToFront and
                // BringForward both carry the BRINGTOFRONT tag, and the two send entries both
                // carry SENDTOBACK, so the tag identifies a direction rather than a single entry.
                item.InputGestureText = "Alt+Shift+F";
                item.Tag = "BRINGTOFRONT";
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_BringForward");
                AutomationProperties.SetAutomationId(item, "ContextMenu_ControlGroup_BringForward");
                item.Icon = "pb_icon_layer_forwards";
                item.Command = ViewModel.BringControlForwardCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                item.InputGestureText = "Alt+Ctrl+F";
                item.Tag = "BRINGTOFRONT";
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_SendBackward");
                AutomationProperties.SetAutomationId(item, "ContextMenu_ControlGroup_SendBackward");
                item.Icon = "pb_icon_layer_backwards";
                item.Command = ViewModel.SendControlBackwardCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                item.InputGestureText = "Alt+Ctrl+B";
                item.Tag = "SENDTOBACK";
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_SendToBack");
                AutomationProperties.SetAutomationId(item, "ContextMenu_ControlGroup_SendToBack");
                item.Icon = "pb_icon_to_back";
                item.Command = ViewModel.SendControlToBackCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                item.InputGestureText = "Alt+Shift+B";
                item.Tag = "SENDTOBACK";
                contextMenu.Items.Add(item);

                // Called after every built-in entry, so whatever it adds appears at the end of the
                // menu.
                AddPackageExplorerTagContextMenu(contextMenu, value);

                return contextMenu;
            });

            // Component refactoring
            sourceProvider.ContextMenus.Add($"Node-{TreeViewNodeItemTypes.ComponentInstance}", (value, package) =>
            {
                // Menu for a component instance group. It mirrors the control group menu without
                // grouping, framing or component creation, and it adds the component actions only
                // for instances that are not the master.
                var contextMenu = new ContextMenu();
                if (value is TreeViewNodeItem groupNode && groupNode.Object is ControlGroupInfo controlGroup)
                {
                    // Hover-Preselect NUR für Gruppen (nicht für Control/Leaf)
                    contextMenu.Opened += (s, e) =>
                    {
                        Current.SelectGroupOnly(controlGroup);
                    };
                }
                // Resolves the component instance only when the clicked value is a node whose
                // Object is a ControlGroupInfo. For any other value, instance1 is null.
                var instance1 = (value as TreeViewNodeItem)?.Object is ControlGroupInfo ctrlGroupInfo1
                    ? ComponentHelper.GetInstanceForGroup(ctrlGroupInfo1)
                    : null;
                // A null instance counts as not master. Example: a value without a
                // ControlGroupInfo gives instance1 = null and isMaster = false, so Reset to
                // Master, Detach and Set as Master are all added.
                var isMaster = instance1 != null && ComponentHelper.IsMasterInstance(instance1);
                var item1 = new MenuItem();
                item1.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Copy");
                item1.Icon = "pb_icon_copy";
                item1.Command = ViewModel.CopyControlGroupCommand;
                item1.CommandTarget = this;
                item1.CommandParameter = value;
                item1.Tag = "COPY";
                contextMenu.Items.Add(item1);
                item1 = new MenuItem();
                item1.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                item1.Icon = "pb_icon_bin";
                item1.Command = ViewModel.DeleteControlGroupCommand;
                item1.CommandTarget = this;
                item1.CommandParameter = value;
                item1.InputGestureText = "DEL";
                item1.Tag = "DELETE";
                contextMenu.Items.Add(item1);
                item1 = new MenuItem();
                item1.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Rename");
                item1.Icon = "pb_icon_rename";
                item1.Command = ViewModel.EditControlGroupNameCommand;
                item1.CommandTarget = this;
                item1.CommandParameter = value;
                item1.Tag = "RENAME";
                contextMenu.Items.Add(item1);
                contextMenu.Items.Add(new Separator());

                item1 = new MenuItem();
                item1.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Show");
                item1.Icon = "pb_icon_view";
                item1.Command = ViewModel.ShowControlGroupCommand;
                item1.CommandTarget = this;
                item1.CommandParameter = value;
                item1.Tag = "SHOW";
                contextMenu.Items.Add(item1);
                item1 = new MenuItem();
                item1.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Hide");
                item1.Icon = "pb_icon_hide";
                item1.Command = ViewModel.HideControlGroupCommand;
                item1.CommandTarget = this;
                item1.CommandParameter = value;
                item1.Tag = "HIDE";
                contextMenu.Items.Add(item1);
                item1 = new MenuItem();
                item1.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Lock");
                item1.Icon = "pb_icon_lock";
                item1.Command = ViewModel.LockControlCommand;
                item1.CommandTarget = this;
                item1.CommandParameter = value;
                item1.Tag = "LOCK";
                contextMenu.Items.Add(item1);
                item1 = new MenuItem();
                item1.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Unlock");
                item1.Icon = "pb_icon_unlock";
                item1.Command = ViewModel.LockControlCommand;
                item1.CommandTarget = this;
                item1.CommandParameter = value;
                item1.Tag = "UNLOCK";
                contextMenu.Items.Add(item1);

                // Master instances get none of the three component actions. Every other instance
                // gets all three, after their own separator.
                if (!isMaster)
                {
                    contextMenu.Items.Add(new Separator());
                    item1 = new MenuItem();
                    item1.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_ResetToMaster");
                    item1.Icon = "pb_icon_component_master";
                    item1.Command = ViewModel.ResetComponentToMasterCommand;
                    item1.CommandTarget = this;
                    item1.CommandParameter = value;
                    item1.Tag = "RESETTOMASTER";
                    contextMenu.Items.Add(item1);
                    item1 = new MenuItem();
                    item1.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_DetachFromComponent");
                    item1.Icon = "pb_icon_component_detach";
                    item1.Command = ViewModel.DetachComponentCommand;
                    item1.CommandTarget = this;
                    item1.CommandParameter = value;
                    item1.Tag = "DETACHCOMPONENT";
                    contextMenu.Items.Add(item1);
                    item1 = new MenuItem();
                    item1.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_SetAsMaster");
                    item1.Icon = "pb_icon_component_master";
                    item1.Command = ViewModel.SetAsMasterComponentCommand;
                    item1.CommandTarget = this;
                    item1.CommandParameter = value;
                    item1.Tag = "SETASMASTER";
                    contextMenu.Items.Add(item1);
                }

                contextMenu.Items.Add(new Separator());

                item1 = new MenuItem();
                item1.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_BringToFront");
                item1.Icon = "pb_icon_to_front";
                item1.Command = ViewModel.BringControlToFrontCommand;
                item1.CommandTarget = this;
                item1.CommandParameter = value;
                item1.InputGestureText = "Alt+Shift+F";
                item1.Tag = "BRINGTOFRONT";
                contextMenu.Items.Add(item1);
                item1 = new MenuItem();
                item1.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_BringForward");
                item1.Icon = "pb_icon_layer_forwards";
                item1.Command = ViewModel.BringControlForwardCommand;
                item1.CommandTarget = this;
                item1.CommandParameter = value;
                item1.InputGestureText = "Alt+Ctrl+F";
                item1.Tag = "BRINGTOFRONT";
                contextMenu.Items.Add(item1);
                item1 = new MenuItem();
                item1.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_SendBackward");
                item1.Icon = "pb_icon_layer_backwards";
                item1.Command = ViewModel.SendControlBackwardCommand;
                item1.CommandTarget = this;
                item1.CommandParameter = value;
                item1.InputGestureText = "Alt+Ctrl+B";
                item1.Tag = "SENDTOBACK";
                contextMenu.Items.Add(item1);
                item1 = new MenuItem();
                item1.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_SendToBack");
                item1.Icon = "pb_icon_to_back";
                item1.Command = ViewModel.SendControlToBackCommand;
                item1.CommandTarget = this;
                item1.CommandParameter = value;
                item1.InputGestureText = "Alt+Shift+B";
                item1.Tag = "SENDTOBACK";
                contextMenu.Items.Add(item1);

                // Tag entries are appended last here as well, after the z-order group.
                AddPackageExplorerTagContextMenu(contextMenu, value);

                return contextMenu;
            });

            // Component instance master refactoring
            sourceProvider.ContextMenus.Add($"Node-{TreeViewNodeItemTypes.ComponentMaster}", (value, package) =>
            {
                // Component master node menu: edit the component, delete the component, and list
                // its instances, each bound to a component-level command with the master tree item
                // as parameter.
                var contextMenu = new ContextMenu();
                
                var menuItem = new MenuItem();
                menuItem.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_EditComponent");
                menuItem.Icon = "pb_icon_pencil";
                menuItem.Command = ViewModel.EditComponentNameCommand;
                menuItem.CommandTarget = this;
                menuItem.CommandParameter = value;
                menuItem.Tag = "EDITCOMPONENT";
                contextMenu.Items.Add(menuItem);
                menuItem = new MenuItem();
                menuItem.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_DeleteComponent");
                menuItem.Icon = "pb_icon_bin";
                menuItem.Command = ViewModel.DeleteComponentCommand;
                menuItem.CommandTarget = this;
                menuItem.CommandParameter = value;
                menuItem.Tag = "DELETECOMPONENT";
                contextMenu.Items.Add(menuItem);
                
                contextMenu.Items.Add(new Separator());

                menuItem = new MenuItem();
                menuItem.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_ShowInstances");
                menuItem.Icon = "pb_icon_component_instance";
                menuItem.Command = ViewModel.ShowComponentInstancesCommand;
                menuItem.CommandTarget = this;
                menuItem.CommandParameter = value;
                menuItem.Tag = "SHOWINSTANCES";
                contextMenu.Items.Add(menuItem);
                
                return contextMenu;
            });

            sourceProvider.ContextMenus.Add($"Leaf-{TreeViewLeafItemTypes.Control}", (value, package) =>
            {
                // Control leaves do not build their menu here. They use the menu returned by the
                // ControlInfo's GetContextMenu for the current Designer, and then append the tag
                // entries to it.
                if (value is TreeViewLeafItem { Object: ControlInfo controlInfo })
                {
                    // The menu comes from the control model. Its base entries can therefore differ
                    // by control type, and the tag entries are added onto that returned instance.
                    var contextMenu = controlInfo.GetContextMenu(Designer);
                    
                    AddPackageExplorerTagContextMenu(contextMenu, value);
                    return contextMenu;
                }
                
                // A value that is not a TreeViewLeafItem with a ControlInfo object makes the
                // factory return null instead of a menu; the converter receives that null.
                return null;
            });

            sourceProvider.ContextMenus.Add($"Leaf-{TreeViewLeafItemTypes.Resource}", (value, package) =>
            {
                // Resource leaf menu: edit, copy, delete, a download entry for file resources,
                // references, and the tag entries last.
                var contextMenu = new ContextMenu();

                // The resource is looked up in the package's resource collection using the leaf's
                // Data. This is the only use of the package parameter outside the resource folder
                // menus. A value that is not a TreeViewLeafItem gives null.
                var fileResourceInfo = value is TreeViewLeafItem resourceLeafItem
                    ? package.Resources.GetById(resourceLeafItem.Data)
                    : null;

                var item1 = new MenuItem();
                // Edit opens the resource through ViewResourceCommand rather than a separate edit
                // command.
                item1.Command = ViewModel.ViewResourceCommand;
                item1.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Edit");
                item1.Icon = "pb_icon_pencil";
                item1.CommandTarget = this;
                item1.CommandParameter = value;
                contextMenu.Items.Add(item1);
                
                contextMenu.Items.Add(new Separator());

                var item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Copy");
                item.Icon = "pb_icon_copy";
                item.Command = ViewModel.DuplicateResourceToClipboardCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Delete");
                item.Icon = "pb_icon_bin";
                item.Command = ViewModel.DeleteResourceCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);

                // Download is added only when the looked-up resource is a FileResourceInfo. Other
                // resource kinds, and resources that could not be found, skip this block, so their
                // menu goes straight from Delete to the references group.
                if (fileResourceInfo != null &&
                    fileResourceInfo is FileResourceInfo)
                {
                    contextMenu.Items.Add(new Separator());
                    item = new MenuItem();
                    item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_Download");
                    item.Icon = "pb_icon_download";
                    item.Command = ViewModel.DownloadResourceCommand;
                    item.CommandTarget = this;
                    item.CommandParameter = value;
                    contextMenu.Items.Add(item);
                }

                contextMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.SetResourceValue(HeaderedItemsControl.HeaderProperty, "_General_ShowAllReferences");
                item.Icon = "pb_icon_hyperlink";
                item.Command = ViewModel.ShowAllResourceReferencesCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;
                contextMenu.Items.Add(item);
                
                // Tag entries come last, after the references entry, as in the control and group
                // menus.
                AddPackageExplorerTagContextMenu(contextMenu, value);
                
                return contextMenu;
            });
        }
    }
}
