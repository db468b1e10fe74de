/*
 * Carries out the package explorer's context-menu commands for data sources, data folders,
 * resource folders, timer scripts and screens, mostly by showing a dialog and then passing the
 * result to ViewModel. Each handler runs its body through TryRunWithDispatcher, except the
 * expand/collapse pair, which uses TryRun. Renaming a folder rewrites the stored paths of
 * everything below it. Deleting a data source is refused while the element or any element under it
 * is still referenced. Copy commands hand elements, and connections where present, to
 * ClipboardHelper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow
{
    #region GUI Commands

    /// <summary>
    /// Renames a data, variable or resource folder and then rewrites the path kept by every
    /// descendant, so the whole subtree points at the new name.
    /// </summary>
    private void OnEditFolderNameCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            TreeViewNodeItem nodeItem = e.Item as TreeViewNodeItem;
            IEnumerable<TreeViewBaseItem> descendantItems = nodeItem.GetDescendants();

            if (nodeItem == null)
                return;

            // Only resource folders ask for confirmation, because for them the rename also moves a
            // directory in the temporary package resources folder.
            if (nodeItem is {Type: TreeViewNodeItemTypes.ResourceFolder})
            {
                if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("PackageExplorerResourceFolderRename_AreYouSureYouWantToRenameThisFolder"), MessageBoxButton.YesNo) == false)
                    return;
            }

            using (ObjectContext.BeginScope(false))
            {
                // Sibling names exclude the node itself, so the current name is not among the
                // names stored for the dialog. The context scope is closed when the using block
                // ends.
                string[] names = (from p in nodeItem.Parent.Children.Cast<TreeViewBaseItem>()
                    where p != nodeItem
                    select p.Name).ToArray();
                ObjectContext.Set("Names", names);

                var d = new GeneralTextInputDialog(ResourcesHelper.GetValue("_General_EditName"), nodeItem.Name, ResourcesHelper.GetValue("_General_Name"), this.ValidateFolderName, true)
                {
                    Owner = this
                };

                // The comparison is exact and case-sensitive, so "Data" to "data" still counts as
                // a rename. Cancelling, or keeping the name as it is, changes nothing.
                if (d.ShowDialog() == true && d.NewValue.Equals(nodeItem.Name, StringComparison.InvariantCulture) == false)
                {
                    // The old Data value must be read before it is replaced, because it is the
                    // only way to build the source path for Directory.Move.
                    string oldName = nodeItem.Data;

                    // Data is replaced before the directory move, so if Directory.Move throws, the
                    // node keeps the new Data while its Name is still the old one.
                    nodeItem.Data = RenameElementName(nodeItem.Data, d.NewValue);

                    if (nodeItem is {Type: TreeViewNodeItemTypes.ResourceFolder})
                    {
                        string oldPath = Path.Combine(this.ViewModel.TempPackageResourcesFolderPath, oldName);
                        string newPath = Path.Combine(this.ViewModel.TempPackageResourcesFolderPath, nodeItem.Data);

                        Directory.Move(oldPath, newPath);
                    }

                    nodeItem.Name = d.NewValue;

                    // Query elements are skipped. Every other descendant gets the new name written
                    // at the path segment that matches its depth.
                    foreach (TreeViewBaseItem item in descendantItems)
                    {
                        if (item.Object is QueryListElementInfo)
                        {
                            continue;
                        }

                        // Depth is counted as 1 plus the number of folders between the item and
                        // the renamed node. For example, a direct child's parent is nodeItem, so
                        // the loop never runs and level is 1. A grandchild gives level 2.
                        int level = 1;
                        TreeViewNodeItem temp;

                        for (temp = item.Parent; temp != null && temp != nodeItem; temp = temp.Parent)
                        {
                            level++;
                        }

                        // Folder descendants pass level + 1 to RenameElementName, while data
                        // elements pass level itself. For a subfolder directly under the renamed
                        // node, that means 2 versus 1.
                        if (item is TreeViewNodeItem {Type: TreeViewNodeItemTypes.DataFolder or TreeViewNodeItemTypes.VariableFolder or TreeViewNodeItemTypes.ResourceFolder})
                        {
                            item.Data = RenameElementName(item.Data, d.NewValue, level + 1);
                        }
                        else
                        {
                            switch (item.Object)
                            {
                                case DataElementInfo dei:
                                    dei.Path = RenameElementName(dei.Path, d.NewValue, level);
                                    break;

                                case FileResourceInfo fri:
                                    // File resources are shifted one segment further, the same as
                                    // folders, so a file directly under the renamed folder is
                                    // renamed at level 2.
                                    level++;
                                    fri.Path = RenameElementName(fri.Path, d.NewValue, level);
                                    break;
                            }
                        }
                    }
                }
            }
        });
    }

    /// <summary>
    /// Uploads a list element's columns, and optionally its data, to the hub configured for the
    /// package. It only does so after checking that the package's hub matches the one in the
    /// current settings.
    /// </summary>
    private void OnAddListToHubCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            if (e.Item is not TreeViewNodeItem {Object: IListElement listElement})
                return;

            ObdenixHubInfo hubInfo = ViewModel.Package.ObdenixHubInfo;

            // With no hub info, or an empty URL, the user gets an error and nothing is sent.
            if (hubInfo == null || hubInfo.HubUrl.IsNullOrEmpty())
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_NoHubConnectionSet"));
                return;
            }

            // If the package hub differs from the hub in the application settings, the user can
            // open the settings editor. The command stops either way, so it has to be run again
            // afterwards.
            if (hubInfo.Equals(ViewModel.ObdenixHubInfo) == false)
            {
                if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("EditObdenixHubInfoDialog_HubConnectionMismatch_OpenSettings")))
                {
                    this.OnEditObdenixHubInfoCommandExecuted(this, EventArgs.Empty);
                }

                return;
            }

            ListElementColumnInfoCollection columns = listElement.Columns;

            // A list with no columns ends the command without any message.
            if (columns == null || columns.Count == 0)
                return;

            // A script list is a plain ListElementInfo that is not reloadable. Items are handed to
            // the dialog only for script lists and hub lists, because only those are sent as rows.
            bool isScript = (e.Item as TreeViewBaseItem).Object is ListElementInfo and not ReloadableListElementInfo;
            bool isHubList = (e.Item as TreeViewBaseItem).Object is ObdenixHUBDsListElementInfo;
            // For hub-backed lists, the default name is the data source name rather than the tree
            // item's name.
            string name = isHubList ? ((ObdenixHUBDsListElementInfo)(e.Item as TreeViewBaseItem).Object).DataSource.Name : (e.Item as TreeViewBaseItem).Name;

            var dialog = new AddListToHubDialog(name, columns, isScript, isScript || isHubList ? listElement.Items : null, isHubList) {Owner = this};

            if (dialog.ShowDialog().GetValueOrDefault())
            {
                // The selections are read from the dialog while still on the UI thread, before the
                // asynchronous upload starts.
                ObdenixHUBDataSourceColumn[] selectedColumns = dialog.GetSelectedColumns();
                bool includeData = dialog.IncludeData;
                ObjectElementInfoCollection items = dialog.Items;

                // The upload runs without cancellation. Both success and any exception are
                // reported in a message box, and an error shows the exception message after the
                // localized text.
                this.Dispatcher.TryRunAsync(async () =>
                {
                    try
                    {
                        // Hub lists are created from their data source. Other lists are created as
                        // a variable list and filled with the dialog's items.
                        if (isHubList)
                        {
                            await ObdenixHUBHelper.CreateHubListOnHubAsync(hubInfo.HubUrl, hubInfo.UserGroupKey, (ObdenixHUBDsListElementInfo)(e.Item as TreeViewBaseItem).Object, dialog.ListName, selectedColumns, includeData, CancellationToken.None);
                        }
                        else
                        {
                            await ObdenixHUBHelper.CreateAndPopulateVariableListAsync(hubInfo.HubUrl, hubInfo.UserGroupKey, dialog.ListName, selectedColumns, items, includeData, CancellationToken.None);
                        }

                        MessageBoxHelper.Show(this, ResourcesHelper.GetValue("AddListToHubDialog_Success"));
                    }
                    catch (Exception exp)
                    {
                        MessageBoxHelper.ShowError(this, $"{ResourcesHelper.GetValue("AddListToHubDialog_Error")}\n{exp.Message}");
                    }
                });
            }
        });
    }

    /// <summary>
    /// Edits the single data event script of the element named by the item's Data. Only the first
    /// event is used, and it is created with the name "Refreshed" when none exists.
    /// </summary>
    private void OnEditDataEventsCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            TreeViewBaseItem item = e.Item as TreeViewBaseItem;

            InfoObject openinfo = item.Object as InfoObject;

            DataElementInfo element = this.ViewModel.Package.Data.Elements[item.Data];

            DataEventScriptInfo eventinfo = element.Events.FirstOrDefault();
            if (eventinfo == null)
            {
                // The new event is not added to the element here. It is only attached once the
                // editor raises AddedNewScript, so a cancelled dialog leaves Events untouched.
                eventinfo = new DataEventScriptInfo(element.Name)
                {
                    Name = "Refreshed"
                };
            }

            var dlgWindow = new EditScriptDataDialog(eventinfo, null, null, true, false, openinfo)
            {
                Owner = this
            };

            dlgWindow.ScriptEditorControl.AddedNewScript += (scriptEditorControl, eventArgs) =>
            {
                // Events is cleared before the add, which keeps at most one event per element.
                element.Events.Clear();
                element.Events.Add(eventinfo);
                this.ViewModel.UpdateScriptsInPackageExplorer(false);
                element.RaisePropertyChanged(nameof(element.Events));
            };

            dlgWindow.ScriptEditorControl.UpdatedScript += (scriptEditorControl, eventArgs) =>
            {
                // Saving an empty or whitespace-only script removes the event from the element
                // instead of keeping an empty one.
                if (String.IsNullOrWhiteSpace(eventArgs.Script.Script))
                {
                    element.Events.Remove(eventinfo);
                    this.ViewModel.UpdateScriptsInPackageExplorer(false);
                    element.RaisePropertyChanged(nameof(element.Events));
                }
            };

            dlgWindow.ShowDialog();
        });
    }

    /// <summary>
    /// Toggles IsEnabled for reloadable, OPC UA and MQTT lists. For any other element type, it
    /// shows an error saying the source cannot be enabled or disabled.
    /// </summary>
    private void OnEnableDisableListCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            TreeViewNodeItem item = e.Item as TreeViewNodeItem;

            DataElementInfo element = this.ViewModel.Package.Data.Elements[item.Data];

            if (element is ReloadableListElementInfo in1)
            {
                in1.IsEnabled = !in1.IsEnabled;
            }
            else
            {
                if (element is OpcUaListElementInfo in2)
                {
                    in2.IsEnabled = !in2.IsEnabled;
                }
                else
                {
                    if (element is MqttListElementInfo in3)
                    {
                        in3.IsEnabled = !in3.IsEnabled;
                    }
                    else
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_DatasourceIsNotReloadableAndtheReloadCanThereforeNotBeEnabledOrDisabled"));
                    }
                }
            }
        });
    }

    private void OnEnableDisableScriptCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            TreeViewLeafItem item = e.Item as TreeViewLeafItem;

            // The timer is looked up by the leaf's Data, and its enabled state is flipped.
            TimerScriptInfo timer = this.ViewModel.Package.Timers[item.Data];

            timer.IsEnabled = !timer.IsEnabled;
        });
    }

    private void OnEnableDisableScreenCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            // The screen is looked up again by its title in the package. If no screen is found, an
            // error is shown instead.
            string screenName = ((e.Item as TreeViewNodeItem).Object as ScreenInfo).Title;

            ScreenInfo screenInfo = this.ViewModel.Package.Screens[screenName];

            if (screenInfo != null)
            {
                screenInfo.IsEnabled = !screenInfo.IsEnabled;
            }
            else
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_ScreenNotFound"));
            }
        });
    }

    /// <summary>
    /// Creates a dataflow query starting from the node's data element. The new query is placed
    /// under the tree item named by its first applied step, when that step adds a source.
    /// </summary>
    private void OnCreateDataflowCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            EditQueryDialog editQueryDialog = new EditQueryDialog((e.Item as TreeViewNodeItem).Data)
            {
                Owner = this
            };

            if (editQueryDialog.ShowDialog() == true)
            {
                QueryListElementInfo newQuery = editQueryDialog.InnerQuery;
                string parentName = null;

                // parentName stays null when the query has no steps, or when the first step is not
                // an add-source step.
                if (newQuery.AppliedSteps is {Count: > 0})
                {
                    parentName = (newQuery.AppliedSteps[0] as QueryListElementAppliedStepAddSourceInfo)?.Source;
                }

                TreeViewNodeItem newParent = this.GetDataOrVariableOrQueryItem(parentName) as TreeViewNodeItem;

                // When no parent item is found, the confirmed query is dropped without a message.
                if (newParent != null)
                {
                    this.ViewModel.AddQuery(newQuery, newParent);
                    this.UpdateHubflowEditorIfRequired();
                }
            }
        });
    }

    /// <summary>
    /// Deletes a data element and its dataflow children. The delete is refused if the element, or
    /// any element below it, is still referenced.
    /// </summary>
    private void OnDeleteDataCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            TreeViewBaseItem item = e.Item as TreeViewBaseItem;

            if (this.IsItemReferenced(item))
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("MainWindow_DataSourceCannotBeDeleted_SinceTheElementIsStillBoundedToAtL"));
                return;
            }

            List<TreeViewBaseItem> referencedChildren = this.GetAllReferencedChildren(item);

            if (referencedChildren.Any())
            {
                // The blocking message lists each referenced descendant on its own line. For
                // example, children Q1 and Q2 become "- Q1\n- Q2".
                var message = String.Format(ResourcesHelper.GetValue("MainWindow_DataSourceCannotBeDeleted_SinceDataflows_AreStillBounded"),
                    "- " + String.Join("\n- ", referencedChildren.Select(c => c.Name)));

                MessageBoxHelper.Show(this, message);
                return;
            }

            string resourceString = null;

            // A node that has children gets the confirmation text that also mentions dataflows.
            if (e.Item is TreeViewNodeItem {Children.Count: > 0 })
            {
                resourceString = ResourcesHelper.GetValue("MainWindow_DoYouReallyWantToDeleteTheDataSource_0_DF");
            }
            else
            {
                resourceString = ResourcesHelper.GetValue("MainWindow_DoYouReallyWantToDeleteTheDataSource_0_");
            }

            // Any note about usage in script files is placed before the confirmation question.
            string confirmMessage = this.GetElementInScriptsUsageMessage(item.Data) + String.Format(resourceString, item.Name);

            if (MessageBoxHelper.Confirm(this, confirmMessage) == false)
                return;

            this.ViewModel.DeleteDataWithChildren(item);
            this.UpdateHubflowEditorIfRequired();
        });
    }

    /// <summary>
    /// Treats an element as referenced if a control, a flow, another list element or a script file
    /// uses it, or if a query other than one with the element's own name uses it. The checks stop
    /// at the first one that is true.
    /// </summary>
    private bool IsItemReferenced(TreeViewBaseItem item)
    {
        return this.ViewModel.Package.IsDataElementUsedByControl(item.Data)
               || this.ViewModel.Package.IsDataElementUsedByFlows(item.Data)
               || this.ViewModel.Package.IsDataElementUsedByListElement(item.Data)
               || this.ViewModel.Package.GetElementUsedInScriptFileNames(item.Data).Count > 0
               || this.ViewModel.Package.GetQueryListElementsUsingDataElement(this.ViewModel.Package.Data.Elements[item.Data]).Any(q => q.Name.Equals(item.Data, StringComparison.OrdinalIgnoreCase) == false);
    }

    /// <summary>
    /// Walks the subtree depth-first, checking each child and then its descendants. The item itself
    /// is not checked, and children that are not TreeViewBaseItem are skipped.
    /// </summary>
    private List<TreeViewBaseItem> GetAllReferencedChildren(TreeViewBaseItem item)
    {
        var result = new List<TreeViewBaseItem>();

        if (item is TreeViewNodeItem node)
        {
            foreach (object childItem in node.Children)
            {
                if (childItem is TreeViewBaseItem childBaseItem)
                {
                    if (this.IsItemReferenced(childBaseItem))
                    {
                        // A referenced child is added before its own referenced descendants. For a
                        // tree A→B→C where B and C are both referenced, the result is [B, C].
                        result.Add(childBaseItem);
                    }
                    result.AddRange(this.GetAllReferencedChildren(childBaseItem));
                }
            }
        }

        return result;
    }

    private void OnExpandDataFoldersCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRun(() =>
        {
            // Only folders whose state actually changes are touched. The tree's item views are
            // then refreshed to show the new state.
            this.GetDataRoot().GetSpecialNodes(TreeViewNodeItemTypes.DataFolder).Where(s => s.IsExpanded == false).ForEach(node => node.IsExpanded = true);
            this.PackageExplorerTreeView.Items.Refresh();
        });
    }

    private void OnCollapseDataFoldersCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRun(() =>
        {
            this.GetDataRoot().GetSpecialNodes(TreeViewNodeItemTypes.DataFolder).Where(s => s.IsExpanded).ForEach(node => node.IsExpanded = false);
            this.PackageExplorerTreeView.Items.Refresh();
        });
    }

    private void OnAddDataFolderCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            TreeViewNodeItem nodeItem = e.Item as TreeViewNodeItem;

            using (ObjectContext.BeginScope(false))
            {
                // Names of all existing children are stored for the dialog. Unlike a rename, no
                // name is excluded, because the folder is new.
                string[] names = nodeItem.Children.Cast<TreeViewBaseItem>().Select(i => i.Name).ToArray();
                ObjectContext.Set("Names", names);

                var d = new GeneralTextInputDialog(ResourcesHelper.GetValue("_General_AddFolder"), ResourcesHelper.GetValue("_General_Name"), this.ValidateFolderName, true)
                {
                    Owner = this
                };

                if (d.ShowDialog() == true)
                {
                    ViewModel.AddDataFolder(nodeItem, d.NewValue);
                }
            }
        });
    }

    /// <summary>
    /// Deletes a data folder. Any contents are first moved to the parent folder, and then the tree
    /// node is removed.
    /// </summary>
    private void OnDeleteDataFolderCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            TreeViewNodeItem nodeItem = e.Item as TreeViewNodeItem;

            // A non-empty folder needs a confirmation that names the parent receiving its
            // elements. The move happens before DeleteDataFolder.
            if (this.ViewModel.IsDataFolderEmpty(nodeItem) == false)
            {
                var sb = new StringBuilder();

                sb.AppendLine(String.Format(ResourcesHelper.GetValue("_General_DoYouReallyWantToDeleteTheFolder_0_"), nodeItem.Name));
                sb.AppendLine();
                sb.AppendLine(String.Format(ResourcesHelper.GetValue("MainWindow_TheElementsInsideTheFolderWillBeMovedToItsParentFolder_0_"), nodeItem.Parent.Name));

                if (MessageBoxHelper.Confirm(this, sb.ToString()) == false)
                    return;

                this.ViewModel.MoveDataToTheParentFolder(nodeItem);
            }
            else if (MessageBoxHelper.Confirm(this, String.Format(ResourcesHelper.GetValue("_General_DoYouReallyWantToDeleteTheFolder_0_"), nodeItem.Name)) == false)
            {
                return;
            }

            ViewModel.DeleteDataFolder(nodeItem);

            // A folder with non-null Data is removed from its parent, and the parent is selected.
            // When Data is null, only the node's children are removed and the node itself stays in
            // the tree.
            if (nodeItem.Data != null)
            {
                nodeItem.Parent.Children.Remove(nodeItem);
                nodeItem.Parent.IsSelected = true;
            }
            else
            {
                // The children are copied to an array first, so the collection is not changed
                // while it is being enumerated.
                foreach (object childItem in nodeItem.Children.ToArray())
                {
                    nodeItem.Children.Remove(childItem);
                }
            }

            UpdateHubflowEditorIfRequired();

            // Folder bookkeeping is cleaned up last, once the tree reflects the deletion.
            this.ViewModel.CleanupPackageExplorerFoldersInfo();
        });
    }

    private void OnDuplicateDataCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            string[] names = this.ViewModel.Package.Data.Elements.Select(i => i.Name).ToArray();
            // The suggested name comes from the source element's name, or "Data1" when there is
            // none, made unique against every element name in the package.
            string defaultName = NameHelper.CreateUniqueName(e.Data == null ? "Data1" : e.Data, names);

            var d = new GeneralTextInputDialog(ResourcesHelper.GetValue("MainWindow_DuplicateDatasource"), defaultName, ResourcesHelper.GetValue("_General_Name"), this.ValidateDataName, true)
            {
                Owner = this
            };

            // The original name is stored for use while the dialog is open.
            ObjectContext.Set("OriginalElementName", e.Data);
            if (d.ShowDialog() == true)
            {
                TreeViewBaseItem item = e.Item as TreeViewBaseItem;

                // When the duplicate succeeds, its edit dialog opens at once. The hubflow, scripts
                // and tree are refreshed in any case once the name is confirmed.
                if (ViewModel.DuplicateData(item, out TreeViewBaseItem newItem, d.NewValue))
                {
                    OnEditDataCommandExecuted(sender, new TreeViewItemEventArgs(newItem));
                }

                UpdateHubflowEditorIfRequired();

                ViewModel.UpdateScriptsInPackageExplorer(false);

                this.PackageExplorerTreeView.Items.Refresh();
            }
        });
    }

    /// <summary>
    /// Copies the element to the clipboard together with its connection, when it has one. The
    /// connection comes from a connection resource for resource-based reloadable lists, or straight
    /// from connection lists. Otherwise null is passed.
    /// </summary>
    private void OnCopyDataCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            DataElementInfo dataElement = this.ViewModel.Package.Data.Elements[e.Data];

            if (dataElement is ResourceBasedReloadableListElementInfo resourceListElement && resourceListElement.Resource is ConnectionResourceInfo resource)
            {
                ClipboardHelper.SetDataElement(dataElement, resource.Connection);
            }
            else if (dataElement is ConnectionListElementInfo connectionListElement)
            {
                ClipboardHelper.SetDataElement(dataElement, connectionListElement.Connection);
            }
            else
            {
                ClipboardHelper.SetDataElement(dataElement, null);
            }
        });
    }

    /// <summary>
    /// Only list elements shown as nodes are copied this way. Each data element in the subtree is
    /// recorded together with the nesting level reported by IterateSubNodes.
    /// </summary>
    private void OnCopyDataWithSubQueriesCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            DataElementInfo dataElement = this.ViewModel.Package.Data.Elements[e.Data];

            if (dataElement is ListElementInfo && e.Item is TreeViewNodeItem node)
            {
                var list = new TupleList<DataElementInfo, int>();

                node.IterateSubNodes((subNode, level) =>
                {
                    if (subNode.Object is DataElementInfo element)
                    {
                        list.Add(element, level);
                    }
                });

                // The last argument tells ClipboardHelper whether the root is an
                // ObdenixListElementInfo.
                ClipboardHelper.SetDataElementWithSubQueries(dataElement, list, dataElement is ObdenixListElementInfo);
            }
        });
    }

    private void OnDuplicateVariableToClipboardCommandExecuted(object sender, TreeViewItemEventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            // The variable is looked up by the item's Data and handed to ClipboardHelper.
            DataElementInfo variable = this.ViewModel.Package.Data.Elements[e.Data];

            ClipboardHelper.SetVariableElement(variable);
        });
    }

    #endregion
}
