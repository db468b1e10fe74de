/*
 * Handles the main window's resource add, replace and delete requests, the start page's template
 * lists, the menu for reusing cloud connections, and events from the hubflow editor. When files
 * are added, each one whose file already exists as a local resource can be replaced after the user
 * confirms. Each new file gets a unique suggested name, which the user can edit in a validating
 * dialog before the view model adds the resource. Changes to hubflow steps feed one routine that
 * recomputes which data lists must always reload. Any list loaded by any flow step is raised to
 * that state, and lists that no step loads any more are downgraded. The view model, the package
 * and the designer surface are the state this code reads and changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Navigation;
using Obdenix.Designer.Controls;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Extensions;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using Obdenix.Common.Helpers;
using Obdenix.Designer.UI;

namespace Obdenix.Designer
{
    public partial class MainWindow : ObdenixWindow, IComponentConnector
    {
        /// <summary>
        /// Deletes a resource leaf only if no element of the package still uses it and the user
        /// confirms. It returns true once the view model removes the resource, and false for a
        /// blocked, cancelled or failed delete. Each false path shows its own message.
        /// </summary>
        internal bool DeleteResource(Window window, TreeViewLeafItem item)
        {
            // item.Data may hold an id, a path or a source value; the lookup accepts any of the
            // three.
            var resource = ViewModel.Package.Resources.GetByIdOrPathOrSourceValue(item.Data);
            // The usage check runs before the confirmation, so the user is never asked to approve
            // a delete that would then be refused.
            if(ViewModel.Package.IsResourceElementUsed(resource))
            {
                MessageBoxHelper.Show(window, ResourcesHelper.GetValue("MainWindow_ResourceCannotBeDeleted_SinceIt_sStillBoundedToAtLeastOneScr"));
                return false;
            }

            if (MessageBoxHelper.Confirm(window, string.Format(ResourcesHelper.GetValue("MainWindow_DoYouReallyWantToDeleteTheResource_0_"), item.Name)) == false)
                return false;

            if(ViewModel.DeleteResource(item))
            {
                // Removing the resource can leave connections that nothing refers to any more.
                // They are pruned only after a successful delete, never after a failed one.
                ViewModel.Package.CleanUnreferencedConnections();
                return true;
            }
            else
            {
                MessageBoxHelper.ShowError(window, ResourcesHelper.GetValue("MainWindow_UnableToDeleteResourceFileFromVisualization_"));
                return false;
            }
        }

        /// <summary>
        /// The delete button sits inside the item template, so the ListBoxItem is found by walking
        /// up the visual tree from the button.
        /// </summary>
        private void OnTemplateDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                var button = sender as System.Windows.Controls.Button;
                if (button != null)
                {
                    var item = button.GetParentOfBaseType<ListBoxItem>();
                    if (item != null)
                    {
                        // Only entries bound to an ObdenixTemplateRecentFile are removed; any
                        // other data context leaves the list unchanged.
                        if (item.DataContext is ObdenixTemplateRecentFile fileInfo)
                            ViewModel.RemoveRecentFile(fileInfo.Path);
                    }
                }
            });
        }

        /// <summary>
        /// Marking the preview event handled keeps the right button from reaching the ListBoxItem.
        /// A right-click therefore cannot select an entry and open a template through the selection
        /// handler below.
        /// </summary>
        private void OnTemplateListBoxPreviewRightMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Opens the template picked in any of the window's template list boxes, and leaves at most
        /// one of those list boxes holding a selection while doing so.
        /// </summary>
        private void OnTemplateListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var listBox = sender as ListBox;

                // The null-selection guard also absorbs the SelectionChanged events that the
                // UnselectAll calls below raise on this list box and the others, so clearing a
                // selection never opens anything.
                if (listBox != null && listBox.SelectedItem != null)
                {
                    // clear all other listboxes
                    var listBoxes = this.GetDescendantsBasedOn<ListBox>();
                    foreach (var control in listBoxes)
                    {
                        if (control == listBox)
                            continue;
                        control.UnselectAll();
                    }

                    // SelectedTemplate is set before OpenTemplate runs; an item that is not an
                    // ObdenixTemplate leaves it null.
                    SelectedTemplate = listBox.SelectedItem as ObdenixTemplate;
                    OpenTemplate();

                    // .. and now, deselect this listbox, so that selecting the same entry again
                    // raises a SelectionChanged event
                    listBox.UnselectAll();
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(this, ex);
            }
        }

        private void OnWPFRTPanelMoreHyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            this.TryRun(() =>
            {
                // The dialog opens, owned by this window, only when the package holds components
                // usable only by the WPF runtime.
                if (ViewModel.Package.ContainsComponentsOnlyUsedByTheWpfRuntime(out var messages))
                    new MessagesDialog(messages, true) { Owner = this }.ShowDialog();
            });
        }


        /// <summary>
        /// Loads the stored global credentials key and keeps it on the view model only if it can
        /// read at least one of the two global connection files. Otherwise the key file is deleted.
        /// Any exception is logged and leaves the view model's key unchanged.
        /// </summary>
        internal void CheckForGlobalCredentialsPassword()
        {
            try
            {
                byte[] oldKey = null;
                if (ConnectionManagerHelper.GlobalConnectionsKeyFileExists() &&
                    ConnectionManagerHelper.GlobalConnectionsFilesExists())
                {
                    oldKey = ConnectionManagerHelper.ReadGlobalConnectionsKeyFromFile();
                    //check key with main connection file for error protocol (if key file or main connection file are empty)
                    if (ConnectionManagerHelper.GlobalConnectionsFilesExists() && oldKey != null)
                    {
                        // Both files are read with the same key, and a non-null result from either
                        // one is enough to accept the key.
                        var global = ConnectionManagerHelper.ReadDesignerGlobalConnections(oldKey, "LocalCon.pbcx");
                        var hub = ConnectionManagerHelper.ReadDesignerGlobalConnections(oldKey, "HUBLocalCon.pbcx");
                        if (global != null || hub != null)
                        {
                            ViewModel.GlobalCredentialKey = oldKey;
                        }
                        else
                        {
                            // Neither file could be read with this key, so the key file is removed
                            // rather than kept.
                            ConnectionManagerHelper.DeleteGlobalConnectionsKeyFile();
                            oldKey = null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Error($"Could not find credentials key" + e);
            }
        }

        /// <summary>
        /// Rebuilds the submenu that offers the package's existing cloud connections for reuse. It
        /// does nothing when the submenu has not been created or no package is given.
        /// </summary>
        internal void RefreshSharedCloudResourceConnectionsContextMenu(PackageInfo package, object value = null)
        {
            if (_reuseCloudResourceConnectionsMenuItem != null && package != null)
            {
                // Clearing first keeps repeated calls from stacking duplicate entries.
                _reuseCloudResourceConnectionsMenuItem.Items.Clear();

                var connectionsOnPackageLevel = ConnectionManagerHelper.GetAllOfType(typeof(CloudResourceConnectionInfo), package);
                var microsoftGraphConnectionsOnPackageLevel = ConnectionManagerHelper.GetAllOfType(typeof(MicrosoftGraphConnectionInfo), package);
                var googleDriveConnectionsOnPackageLevel = ConnectionManagerHelper.GetAllOfType(typeof(GoogleDriveConnectionInfo), package);

                // SharePoint and OneDrive connections derive from CloudResourceConnectionInfo, but
                // they are not offered in this submenu.
                foreach (CloudResourceConnectionInfo connection in connectionsOnPackageLevel)
                {
                    if (connection is SharePointResourceConnectionInfo)
                        continue;
                    if (connection is OneDriveResourceConnectionInfo)
                        continue;

                    // Each entry hands the command a tuple of the submenu's Tag and the chosen
                    // connection. The Tag must therefore hold a TreeViewNodeItem or be null, since
                    // any other object makes the cast throw.
                    var menuItem = new MenuItem
                    {
                        Header = connection.Name,
                        Command = ViewModel.ReuseCloudResourceConnectionCommand,
                        Icon = TypeExtensions.GetDisplayIcon(typeof(CloudResourceConnectionInfo)),
                        CommandTarget = this,
                        CommandParameter =
                            new Tuple<TreeViewNodeItem, CloudResourceConnectionInfo>((TreeViewNodeItem)_reuseCloudResourceConnectionsMenuItem.Tag,
                                connection)
                    };
                    _reuseCloudResourceConnectionsMenuItem.Items.Add(menuItem);
                }

                // Microsoft Graph and Google Drive connections use the same reuse command, each
                // with its own tuple type and a fixed icon key.
                foreach (MicrosoftGraphConnectionInfo microsoftGraphConnection in microsoftGraphConnectionsOnPackageLevel)
                {
                    var menuItem = new MenuItem
                    {
                        Header = microsoftGraphConnection.Name,
                        Command = ViewModel.ReuseCloudResourceConnectionCommand,
                        Icon = "pb_icon_microsoft_365",
                        CommandTarget = this,
                        CommandParameter =
                            new Tuple<TreeViewNodeItem, MicrosoftGraphConnectionInfo>((TreeViewNodeItem)_reuseCloudResourceConnectionsMenuItem.Tag,
                                microsoftGraphConnection)
                    };
                    _reuseCloudResourceConnectionsMenuItem.Items.Add(menuItem);
                }

                foreach (GoogleDriveConnectionInfo googleDriveConnectionInfo in googleDriveConnectionsOnPackageLevel)
                {
                    var menuItem = new MenuItem
                    {
                        Header = googleDriveConnectionInfo.Name,
                        Command = ViewModel.ReuseCloudResourceConnectionCommand,
                        Icon = "pb_icon_google_drive",
                        CommandTarget = this,
                        CommandParameter =
                            new Tuple<TreeViewNodeItem, GoogleDriveConnectionInfo>((TreeViewNodeItem)_reuseCloudResourceConnectionsMenuItem.Tag,
                                googleDriveConnectionInfo)
                    };
                    _reuseCloudResourceConnectionsMenuItem.Items.Add(menuItem);
                }

                // If no connection of any of the three kinds exists, the submenu stays in place
                // but is disabled.
                _reuseCloudResourceConnectionsMenuItem.IsEnabled = _reuseCloudResourceConnectionsMenuItem.Items.Count > 0;
            }
        }

        /// <summary>
        /// Adds all selected resources
        /// </summary>
        /// <param name="resourcePath">the folderPath of the local files</param>
        /// <param name="fileNames">the names of the files to add</param>
        internal async Task AddOrUpdateResourcesAsync(string resourcePath, List<string> fileNames, TreeViewNodeItem treeViewNode)
        {
            // Splits the chosen files into those whose file already exists as a local resource and
            // new ones with a suggested valid name. Collisions are handled first, then the new
            // files.
            var existingFiles = new List<(string fileName, ResourceInfo resourceInfo)>();
            var newFiles = new List<(string fileName, string resourceName)>();
            foreach (string fileName in fileNames)
            {
                if (IsResourceFileExisting(resourcePath, fileName, false, out var resourceInfo))
                {
                    existingFiles.Add((fileName, resourceInfo));
                    continue;
                }

                // The suggestion comes from the file name alone, so files with the same name in
                // different folders get the same suggestion.
                var name = ConvertHelper.ConvertToValidName(Path.GetFileName(fileName));
                newFiles.Add((fileName, name));
            }

            // applyToAllFiles is set by a prompt that offers the choice, and trigger records
            // whether any replacement took place.
            bool applyToAllFiles = false;
            bool trigger = false;
            foreach (var existingFile in existingFiles)
            {
                // With more than one collision, the prompt offers an apply-to-all choice. Once
                // that choice is ticked with a yes, later collisions are replaced through the
                // short-circuit without prompting. A single collision gets a plain confirmation.
                if (applyToAllFiles ||
                    (existingFiles.Count > 1
                        ? MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("MainWindow_ALocalResource_0_WithTheSameFilename_1_AlreadyExistsDoYouWantToReplace", existingFile.resourceInfo.Name, existingFile.resourceInfo.FileName), ResourcesHelper.GetValue("_General_ApplyToAll"), out applyToAllFiles)
                        : MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("MainWindow_ALocalResource_0_WithTheSameFilename_1_AlreadyExistsDoYouWantToReplace", existingFile.resourceInfo.Name, existingFile.resourceInfo.FileName))))
                {
                    // ConfigureAwait(true) resumes on the UI thread, which the following prompts
                    // and the designer reload need.
                    await ViewModel.ReplaceResourceAsync(existingFile.fileName, treeViewNode).ConfigureAwait(true);
                    trigger = true;
                }
                else
                {
                    // Declining leaves the existing resource untouched and tells the user to
                    // rename the file. A decline with apply-to-all ticked stops the loop, so the
                    // remaining collisions are skipped without further messages.
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("MainWindow_ALocalResourceWithTheSameFilenameCannotBeAddedPleaseChangeTheFilenameIfYouWantToAddThisAsANewResource"));

                    if (applyToAllFiles)
                        break;
                }
            }

            if (trigger)
            {
                // The designer reloads the current screen once after all replacements, not once
                // per file, so the screen shows the replaced content.
                Designer.LoadFromModel(ViewModel.Package.Screens[ViewModel.CurrentScreenIndex]);
            }

            //now add the new files with generated names
            var generatedNewNames = new List<(string fileName, string resourceName)>();
            for (int i = 0; i < newFiles.Count; i++)
            {
                // A suggested name that is already taken gets a numeric suffix, compared without
                // regard to case. If "Logo" and "Logo_1" exist, j=0 tries "Logo_1" and j=1 yields
                // "Logo_2".
                string uniqueName = newFiles[i].resourceName ?? "";

                //not needed, but we do not want to infinitly loop if we have a bug
                for (int j = 0; j < ZOrderPreviewBaseZIndex; j++)
                {
                    if (!ObdenixProject.Package.Resources.Any(r => r.Name.Equals(uniqueName, StringComparison.InvariantCultureIgnoreCase)))
                        break;

                    // The loop bound only limits the attempts. If every candidate up to it is
                    // taken, the last one tried is kept.
                    uniqueName = $"{newFiles[i].resourceName}_{j + 1}";
                }

                // The dialog shows only the file's short name beside the suggested resource name;
                // the full path stays in newFiles at the same index.
                generatedNewNames.Add((Path.GetFileName(newFiles[i].fileName), uniqueName));

            }

            //show name generation dialog
            if (generatedNewNames.Count > 1)
            {
                // When there are several new files, they share one list dialog. Its validator
                // rejects a name that fails cleaning, or that, once cleaned, matches an existing
                // resource name ignoring case. Cancelling adds none of the new files, but
                // replacements made above stay in place.
                var renameDialog = new GeneralListInputDialog(ResourcesHelper.GetValue("_General_EditResourceNames"), ResourcesHelper.GetValue("_General_FileName"), ResourcesHelper.GetValue("_General_ResourceName"), generatedNewNames, name =>
                {
                    var res = ObdenixProject.Package.Resources;
                    if (!ConvertHelper.ValidateAndCleanDataSourceName(name, out var cleanedName))
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_TheNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                        return false; // invalid name
                    }
                    if (res.Any(r => r.Name.Equals(cleanedName, StringComparison.OrdinalIgnoreCase)))
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_AResourceWithThisNameIsAlreadyExisting"));
                        return false; // Found a duplicate. It's invalid.
                    }

                    return true; // valid name
                })
                {
                    Owner = this
                };
                if (renameDialog.ShowDialog() != true)
                    return;

                //generate new names
                int i = -1;
                // Entries are matched to newFiles by position, so the order of NameEntries must
                // follow generatedNewNames. Each resource is added and awaited before the next one
                // starts.
                foreach (var nameEntry in renameDialog.NameEntries)
                {
                    i++;
                    var filename = nameEntry.Name;
                    var fullFilename = newFiles[i].fileName;

                    await AddNamedResourceAsync(filename, fullFilename, treeViewNode);
                }
            }
            else if (generatedNewNames.Count == 1)
            {
                // A single new file gets a text dialog prefilled with its suggested name, using
                // the same validation as the list dialog.
                var nameDialog = new GeneralTextInputDialog(ResourcesHelper.GetValue("_General_EditName"), generatedNewNames[0].resourceName, ResourcesHelper.GetValue("_General_Name"), name =>
                {
                    var res = ObdenixProject.Package.Resources;
                    if (!ConvertHelper.ValidateAndCleanDataSourceName(name, out var cleanedName))
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_TheNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                        return false; // invalid name
                    }
                    if (res.Any(r => r.Name.Equals(cleanedName, StringComparison.OrdinalIgnoreCase)))
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_AResourceWithThisNameIsAlreadyExisting"));
                        return false; // Found a duplicate. It's invalid.
                    }

                    return true; // valid name
                },
                true)
                {
                    Owner = this
                };

                if (nameDialog.ShowDialog() != true)
                    return;

                // The entered value is passed to AddNamedResourceAsync as it stands.
                await AddNamedResourceAsync(nameDialog.NewValue, newFiles[0].fileName, treeViewNode);
            }

            return;
        }

        /// <summary>
        /// if there is only one image selected, it's filename can be changed
        /// </summary>
        internal async Task<ResourceInfo> AddOrUpdateResourceAsync(string resourcePath, string fileName, TreeViewNodeItem treeViewNode)
        {
            // Single-file variant that returns the added or replacing ResourceInfo. It returns
            // null when the user declines the replacement or cancels the name dialog. The
            // suggested name is computed first but used only for a new file.
            var dataSourceName = ConvertHelper.ConvertToValidName(Path.GetFileName(fileName));

            if (IsResourceFileExisting(resourcePath, fileName, false, out var resourceInfo))
            {
                if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("MainWindow_ALocalResource_0_WithTheSameFilename_1_AlreadyExistsDoYouWantToReplace", resourceInfo.Name, resourceInfo.FileName), Path.GetFileName(fileName)))
                {
                    // ConfigureAwait(true) keeps the designer reload on the UI thread.
                    var item = await ViewModel.ReplaceResourceAsync(fileName, treeViewNode).ConfigureAwait(true);
                    Designer.LoadFromModel(ViewModel.Package.Screens[ViewModel.CurrentScreenIndex]);
                    return item;
                }
                else
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("MainWindow_ALocalResourceWithTheSameFilenameCannotBeAddedPleaseChangeTheFilenameIfYouWantToAddThisAsANewResource"));
                    return null;
                }
            }

            //generate unique filename
            var uniqueName = dataSourceName ?? "";
            // Same suffix search as the multi-file path: with "Photo" taken and "Photo_1" free,
            // i=0 yields "Photo_1".
            for (int i = 0; i < ZOrderPreviewBaseZIndex; i++)
            {
                if (!ObdenixProject.Package.Resources.Any(r => r.Name.Equals(uniqueName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    break;
                }
                uniqueName = $"{dataSourceName}_{i + 1}";
            }

            var nameDialog = new GeneralTextInputDialog(ResourcesHelper.GetValue("_General_EditName"), uniqueName, ResourcesHelper.GetValue("_General_Name"), name =>
            {
                // This validator checks ViewModel.Package.Resources for duplicates, comparing the
                // cleaned name without regard to case.
                var res = ViewModel.Package.Resources;
                if (!ConvertHelper.ValidateAndCleanDataSourceName(name, out var cleanedName))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_TheNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                    return false; // invalid name
                }
                if (res.Any(r => r.Name.Equals(cleanedName, StringComparison.OrdinalIgnoreCase)))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_AResourceWithThisNameIsAlreadyExisting"));
                    return false; // Found a duplicate. It's invalid.
                }

                return true; // valid name
            },
            true)
            {
                Owner = this
            };

            if (nameDialog.ShowDialog() != true)
                return null;

            // The accepted value is cleaned again so the cleaned form is what gets stored. The
            // validator has already shown that cleaning succeeds, so the result is not checked.
            ConvertHelper.ValidateAndCleanDataSourceName(nameDialog.NewValue, out var cleanedNewName);
            // Without a target node, the resource is added through the overload that takes no
            // node.
            return await (treeViewNode == null ? ViewModel.AddResourceAsync(fileName, cleanedNewName) : ViewModel.AddResourceAsync(fileName, cleanedNewName, treeViewNode));
        }

        private void BackStageOpen(object sender, RoutedEventArgs e)
        {
            ShowBackStage();
        }

        private void BackStageClose(object sender, RoutedEventArgs e)
        {
            HideBackStage();
        }

        private void PbWindow_LocationChanged(object sender, EventArgs e)
        {
            // After each move, the window's maximum size is set to the working area of the screen
            // it is on, so it cannot grow past a smaller monitor. If no area is found, the limits
            // stay as they were.
            if (this.TryGetCurrentWorkingArea(out var area))
            {
                // fit window size to work area
                MaxHeight = area.Height;
                MaxWidth = area.Width;
            }
        }

        private void PackageExplorerTagSelector_OnTagChanged(ObservableCollection<TagColorChoice> tagColorChoices)
        {
            // The explorer filter becomes the names of the ticked tags only; with none ticked it
            // is set to an empty list.
            var newTagsList = tagColorChoices.Where(p => p.IsSelected).Select(p => p.TagName).ToList();
            ViewModel.ExplorerCurrentTagsFilter = newTagsList;
        }

        private void HyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            this.TryRun(() =>
            {
                // The absolute URI is opened through ProcessHelper, and the event is marked
                // handled only if that call returns without throwing.
                ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
                e.Handled = true;
            });
        }

        #region Flow

        /// <summary>
        /// Only shows the not-implemented notice.
        /// </summary>
        private void OnShowFlowReferencesClicked(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                MessageBoxHelper.ShowNotImplemented(this);
            });
        }

        /// <summary>
        /// Keeps the hubflow tree and the scripts in step with a renamed flow. Only direct children
        /// of the hubflow root are searched, matched by object identity with _selectedFlow.
        /// </summary>
        private void OnHubflowNameChanged(object sender, NameChangedEventArgs e)
        {
            this.TryRun(() =>
            {
                // find the corresponding hubflow
                var hubflow = GetHubflowRoot().Children.OfType<TreeViewLeafItem>().FirstOrDefault(i => i.Type == TreeViewLeafItemTypes.Hubflow && i.Object == _selectedFlow);
                if (hubflow != null)
                {
                    var flow = hubflow.Object as FlowInfo;
                    if (flow != null)
                    {
                        var parent = hubflow.Parent;
                        if (parent == null)
                            return;

                        // modify connection name in tree
                        parent.Children.Remove(hubflow);
                        hubflow.Name = e.NewName;
                        hubflow.Data = e.NewName;
                        parent.AddLeafSorted(hubflow);
                        // Scripts are updated after the tree, and e.OldName is the name searched
                        // for in them.
                        UpdateHubflowReferencesInScripts(flow, e.OldName, e.NewName);
                    }
                }
            });
        }

        private void OnHubflowTriggerListChanged(object sender, FlowTriggerEventArgs e)
        {
            this.TryRun(() =>
            {
            });
        }

        private void OnHubflowTriggerListRemoved(object sender, FlowTriggerEventArgs e)
        {
            this.TryRun(() =>
            {
            });
        }

        /// <summary>
        /// When a load-list step changes, its current list gets the always-reload state and the
        /// list it used before becomes a candidate for losing it. For a step switched from list "A"
        /// to "B", the update list is ["B"] and the remove list is ["A"]. "A" keeps its state only
        /// if another flow step still loads it.
        /// </summary>
        private void OnHubflowStepListChanged(object sender, FlowStepEventArgs e)
        {
            this.TryRun(() =>
            {
                if (e.Step != null)
                {
                    var list = e.Step as LoadListFlowStepInfo;
                    if (list != null)
                    {
                        UpdateReloadStateForReferencedListsOfHubflow(list, list.Name, e.OldName);
                    }
                }
            });
        }

        /// <summary>
        /// A removed load-list step offers its list for downgrade. The core routine skips this step
        /// when scanning flows, so the list keeps its state only if some other step loads it.
        /// </summary>
        private void OnHubflowStepListRemoved(object sender, FlowStepEventArgs e)
        {
            this.TryRun(() =>
            {
                if (e.Step != null)
                {
                    var list = e.Step as LoadListFlowStepInfo;
                    if (list != null)
                        UpdateReloadStateForReferencedListsOfHubflow(list, null, list.Name);
                }
            });
        }

        /// <summary>
        /// The flow argument only gates the call; the rename is applied across the package's
        /// scripts by old and new name.
        /// </summary>
        private void UpdateHubflowReferencesInScripts(FlowInfo currentFlow, string oldFlowName, string newFlowName)
        {
            if (currentFlow != null)
            {
                ObdenixProject.Package.UpdateFlowInScripts(oldFlowName, newFlowName);
            }
        }

        /// <summary>
        /// Collects the distinct list names loaded by this flow and passes them as removal
        /// candidates. A list it loads therefore loses always-reload only if no flow in the package
        /// still loads it.
        /// </summary>
        private void UpdateReloadStateForReferencedListsOfHubflow(FlowInfo flow)
        {
            List<string> listsToCheck = new List<string>();
            foreach (var l in flow.Steps.OfType<LoadListFlowStepInfo>())
            {
                if (!listsToCheck.Contains(l.Name))
                    listsToCheck.Add(l.Name);
            }
            UpdateReloadStateForReferencedListsOfHubflow(null, null, listsToCheck);
        }

        /// <summary>
        /// Wraps single names into lists. A null or empty name leaves its list empty, so callers
        /// can pass null for nothing to update or nothing to remove.
        /// </summary>
        private void UpdateReloadStateForReferencedListsOfHubflow(FlowStepInfo step, string listToUpdate, string listToRemove)
        {
            var updateList = new List<string>();
            var removeList = new List<string>();
            if (listToUpdate.IsNotNullOrEmpty())
                updateList.Add(listToUpdate);
            if (listToRemove.IsNotNullOrEmpty())
                removeList.Add(listToRemove);
            UpdateReloadStateForReferencedListsOfHubflow(step, updateList, removeList);
        }

        /// <summary>
        /// Computes the final always-reload set from every flow in the package, not from the
        /// arguments alone, then applies downgrades before upgrades. Null lists count as empty, and
        /// the lists passed in are changed in place.
        /// </summary>
        private void UpdateReloadStateForReferencedListsOfHubflow(FlowStepInfo step, IList<string> listsToUpdateReloadState, IList<string> listsToRemoveReloadState)
        {
            if (listsToUpdateReloadState == null)
                listsToUpdateReloadState = new List<string>();
            if (listsToRemoveReloadState == null)
                listsToRemoveReloadState = new List<string>();

            //first create a list of lists that should have the REALOAD_STATE_ENABLE_RELOAD state
            foreach (var flow in ViewModel.Package.Flows)
            {
                foreach (var l in flow.Steps.OfType<LoadListFlowStepInfo>())
                {
                    // The step being changed or removed is skipped, so its old list name is not
                    // counted as still loaded.
                    if (step != null && l == step)
                        continue;
                    if (listsToRemoveReloadState.Contains(l.Name))
                        listsToRemoveReloadState.Remove(l.Name);
                    if (!listsToUpdateReloadState.Contains(l.Name))
                        listsToUpdateReloadState.Add(l.Name);
                }
            }

            //remove all lists from the remove list that we want to update anyway
            foreach (var l in listsToUpdateReloadState)
            {
                // A caller-given update name that no flow loads could still sit in the remove
                // list. This pass drops it, so no list is downgraded and upgraded in the same
                // call.
                if (listsToRemoveReloadState.Contains(l))
                    listsToRemoveReloadState.Remove(l);
            }

            // Names that do not resolve to a ReloadableListElementInfo are ignored in both passes
            // below.
            var data = ObdenixProject.Package.Data;
            //clear the Always reload state
            foreach (var name in listsToRemoveReloadState)
            {
                // Only lists currently reloading always are downgraded. A query list falls
                // back to QueryChanged and any other list to OnDemand (as ManageFlowsDialog does). Lists in any other
                // state are left untouched.
                if (data.Elements[name] is ReloadableListElementInfo l && l.ReloadState == Obdenix.Common.DataReload.ReloadState.Always)
                {
                    l.ReloadState = l is QueryListElementInfo ? Obdenix.Common.DataReload.ReloadState.QueryChanged : Obdenix.Common.DataReload.ReloadState.OnDemand;
                }
            }
            //add state
            foreach (var name in listsToUpdateReloadState)
            {
                // Lists already reloading always are not assigned again.
                if (data.Elements[name] is ReloadableListElementInfo l && l.ReloadState != Obdenix.Common.DataReload.ReloadState.Always)
                {
                    l.ReloadState = Obdenix.Common.DataReload.ReloadState.Always;
                }
            }
        }

        #endregion

        /// <summary>
        /// OnPropertyChanged raises this event with the window as sender, passing only the property
        /// name.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        private void OnStatusVisibilityChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // While the modified-status panel is visible, the footer's modified border is
            // collapsed so both indicators are not shown at once. Other visibility changes leave
            // the border as it is.
            if (ModifiedStackPanel.Visibility == Visibility.Visible)
            {
                FooterModifiedBorder.Visibility = Visibility.Collapsed;
            }
        }

        #region commands

        private void OpenDebugElementsDialogCommandExecuted(object sender, EventArgs e)
        {
            // The debug elements dialog opens modally through the dispatcher, owned by Current.
            this.TryRunWithDispatcher(() =>
            {
                new Obdenix.Designer.UI.Dialogs.DebugElementsDialog() { Owner = Current }.ShowDialog();
            });
        }

        #endregion
    }
}
