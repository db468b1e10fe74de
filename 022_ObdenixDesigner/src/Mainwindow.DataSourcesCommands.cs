/*
 * Extends the main window with the package explorer's context menu and toolbar commands for global
 * event scripts, data sources, scripts, hubflows, variables and resources. Each handler runs
 * inside TryRunWithDispatcher or TryRunWithDispatcherAsync and usually opens a dialog owned by
 * this window. When the dialog is confirmed, the handler passes the result to ViewModel, which
 * changes the package and the tree. After a structural change, handlers refresh
 * PackageExplorerTreeView, and where list or variable names may change they call
 * UpdateHubflowEditorIfRequired. Hubflow handlers share the _selectedFlow field and FlowEditor
 * with the rest of the window, and they defer tree selection with Dispatcher.BeginInvoke until the
 * tree has rebuilt its items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.Data;
using Obdenix.Common.DataReload;
using Obdenix.Common.Helpers;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    // Contains the commands for the data source and global events context menus
    public partial class MainWindow
    {
        /// <summary>
        /// Handles the command EditGlobalEventScriptError.
        /// </summary> 
        private void OnEditGlobalEventScriptErrorCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            // The six global event handlers differ only in the event key string they pass to
            // EditGlobalEventScriptDialog. e.Item is cast with "as", so an item that is not a
            // TreeViewNodeItem reaches the dialog as null.
            this.TryRunWithDispatcher(() =>
            {
                EditGlobalEventScriptDialog("ScriptError", e.Item as TreeViewNodeItem);
            });
        }

        /// <summary>
        /// Handles the command EditGlobalEventDataSourceUpdateFailed.
        /// </summary> 
        private void OnEditGlobalEventDataSourceUpdateFailedCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                EditGlobalEventScriptDialog("DataSourceUpdateFailed", e.Item as TreeViewNodeItem);
            });
        }
        
        /// <summary>
        /// Handles the command EditGlobalEventSipCallIncoming.
        /// </summary> 
        private void OnEditGlobalEventSipCallIncomingCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                EditGlobalEventScriptDialog("CallIncoming", e.Item as TreeViewNodeItem);
            });
        }

        /// <summary>
        /// Handles the command EditGlobalEventSipCallStarted.
        /// </summary> 
        private void OnEditGlobalEventSipCallStartedCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                EditGlobalEventScriptDialog("CallStarted", e.Item as TreeViewNodeItem);
            });
        }

        /// <summary>
        /// Handles the command EditGlobalEventSipCallEnded.
        /// </summary> 
        private void OnEditGlobalEventSipCallEndedCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                EditGlobalEventScriptDialog("CallEnded", e.Item as TreeViewNodeItem);
            });
        }

        /// <summary>
        /// Handles the command EditGlobalEventSipCallDtmfSignalReceived.
        /// </summary> 
        private void OnEditGlobalEventSipCallDtmfSignalReceivedCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                // The key here is "VoIPSignalReceived" and is not derived from the command name,
                // so renaming the command leaves the edited event unchanged.
                EditGlobalEventScriptDialog("VoIPSignalReceived", e.Item as TreeViewNodeItem);
            });
        }

        /// <summary>
        /// The toolbar buttons execute the view-model commands with GetDataRoot() as the parameter
        /// instead of a clicked tree node.
        /// </summary>
        private void OnAddDatasourceButtonClick(object sender, RoutedEventArgs e)
        {
            ViewModel.AddDatasourceCommand.Execute(GetDataRoot());
        }

        private void OnAddScriptButtonClick(object sender, RoutedEventArgs e)
        {
            ViewModel.AddScriptCommand.Execute(GetDataRoot());
        }
        
        /// <summary>
        /// Uses the same data root parameter as the two add buttons above.
        /// </summary>
        private void OnShowResourcesOverviewButtonClick(object sender, RoutedEventArgs e)
        {
            ViewModel.OpenResourcesOverviewDialogCommand.Execute(GetDataRoot());
        }

        /// <summary>
        /// Handles the command AddDataSource.
        /// </summary> 
        private async void OnAddDatasourceCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            // async void handler, so nothing upstream can await it; the awaited
            // TryRunWithDispatcherAsync call is the only place that sees the body run.
            await this.TryRunWithDispatcherAsync(async () =>
            {
                // The current package type is handed to the dialog, and Owner ties the modal
                // dialog to this window.
                var dialog = new AddNewDatasourceDialog(ViewModel.Package.Type)
                {
                    Owner = this
                };

                // ShowDialog returns bool?, so a cancelled or closed dialog (false or null) skips
                // everything below, including the hubflow editor update.
                if (dialog.ShowDialog() == true)
                {
                    // The dialog can yield a datasource, an extension, or both; each result is
                    // checked and handled on its own, datasource first.
                    if (dialog.ResultDatasource != null)
                    {
                        var datasource = dialog.ResultDatasource;
   
                        // The datasource is recorded as recently created before its creation
                        // action runs.
                        DataSourceHelper.SetRecentCreatedDatasources(datasource);

                        // The datasource's Tag selects an action bound to ViewModel and the
                        // clicked node. The action is awaited through Dispatcher.InvokeAsync, so
                        // it finishes before the extension branch and the editor update run.
                        var action = DataSourceHelper.GetDatasourceCommand(datasource.Tag, ViewModel, e.Item as TreeViewNodeItem);

                        await Dispatcher.InvokeAsync(() =>
                        {
                            action.Invoke();
                        });
                    }

                    if (dialog.ResultExtension != null)
                    {
                        // Item1 and Item2 of the extension tuple configure a second dialog; its
                        // element is added under the clicked node only if that dialog is also
                        // confirmed.
                        var editDialog = new EditCustomListDataDialog(dialog.ResultExtension.Item1, dialog.ResultExtension.Item2)
                        {
                            Owner = this
                        };

                        if (editDialog.ShowDialog() == true)
                        {
                            ViewModel.AddData(editDialog.Element, e.Item as TreeViewNodeItem);
                        }
                    }

                    // Runs whenever the first dialog was confirmed, even if neither result was set
                    // or the second dialog was cancelled.
                    UpdateHubflowEditorIfRequired();
                }              
            });
        }
        
        /// <summary>
        /// Handles the command AddScript.
        /// </summary> 
        private async void OnAddScriptCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            await this.TryRunWithDispatcherAsync(async () =>
            {
                var dialog = new AddNewScriptDialog(ViewModel.Package.Type)
                {
                    Owner = this
                };

                if (dialog.ShowDialog() == true && dialog.SelectedScript != null)
                {
                    var script = dialog.SelectedScript;

                    // Unlike the datasource command, the clicked node (e.Item) is not used;
                    // GetScriptRootForTag is passed as a delegate so the script action locates its
                    // own root.
                    var action = ScriptHelper.GetScriptCommand(script.Tag, ViewModel, GetScriptRootForTag);

                    await Dispatcher.InvokeAsync(() =>
                    {
                        action.Invoke();
                    });
                }
            });
        }
        
        /// <summary>
        /// Handles the command AddHubflow.
        /// </summary> 
        private void OnAddHubflowCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var flow = new FlowInfo();

                // Name clashes are checked only against existing flow names, starting from
                // "Flow1".
                flow.Name = NameHelper.CreateUniqueName("Flow1", ViewModel.Package.Flows.Select(f => f.Name).ToArray());
                // The clicked node becomes the new flow's parent; AddHubflow dereferences it, so a
                // non-node item arriving as null would throw there.
                AddHubflow(flow, e.Item as TreeViewNodeItem);
            });
        }

        /// <summary>
        /// Handles the command AddHubflowFromClipboard.
        /// </summary> 
        private void OnAddHubflowFromClipboardCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                // The result is ignored when the clipboard holds no flow, so nothing changes and
                // no message is shown.
                if (ClipboardHelper.TryGetFlow(out var flow))
                {
                    // A fresh Guid keeps the pasted flow from sharing the ID of the flow it was
                    // copied from; the name is then de-duplicated against existing flows.
                    flow.ID = Guid.NewGuid();
                    
                    flow.Name = NameHelper.CreateUniqueName(flow.Name, ViewModel.Package.Flows.Select(f => f.Name).ToArray());
                    // Pasted flows always go under the hubflow root, not under the clicked node.
                    AddHubflow(flow, GetHubflowRoot());
                }
            });
        }

        /// <summary>
        /// Adds a hubflow to the project.
        /// </summary>
        /// <param name="flow">The hubflow to add.</param>
        /// <param name="root">The root node to add the hubflow to.</param>
        private void AddHubflow(FlowInfo flow, TreeViewNodeItem root)
        {
            // Expanding the root first makes the new child visible once the tree refreshes.
            root.IsExpanded = true;

            // The returned item is the tree node that is selected later, in the deferred call.
            var item = ViewModel.AddHubflow(flow, root);
            var package = ViewModel.Package;

            // The editor's name lists are rebuilt from the package before SetFlow, so the flow is
            // loaded against current list, time element and function names.
            FlowEditor.SetData(FlowHelper.GetAllOrSpecialListNames(package), FlowHelper.GetAllListNames(package),
                FlowHelper.GetTimeElementNames(package), FlowHelper.GetReloadableListNames(package),
                FlowHelper.GetFailureFunctionNames(package), FlowHelper.GetTriggerFunctionNames(package),
                FlowHelper.GetExecuteFunctionNames(package));
            // _selectedFlow tracks the flow shown in the editor, and the delete handler clears it.
            _selectedFlow = flow;
            FlowEditor.SetFlow(flow, ViewModel.Package.Flows); // Load the transformations of the hubflow in the flow editor
            FlowEditorBorder.Visibility = Visibility.Visible; // Make sure the flow editor is displayed
            FlowEditorEmptyState.Visibility = Visibility.Collapsed;
            PackageExplorerTreeView.Items.Refresh(); // Required to make the node appear after the transformation is set on the flow editor

            // The nodes are rendered with an invisible label (empty) if the selection is set before the command is executed
            Dispatcher.BeginInvoke(new Action(() =>
            {
                item.IsSelected = true;
            }));
        }

        /// <summary>
        /// Handles the command DeleteHubflow.
        /// </summary> 
        private void OnDeleteHubflowCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                // Data packages must keep at least one flow: with exactly one flow, deletion is
                // refused and only a message appears. Other package types may delete down to zero
                // flows, which the branch further down handles.
                if (ViewModel.Package.Type == PackageInfoTypes.Data && ViewModel.Package.Flows.Count <= 1)
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("MainWindow_AtLeastOneHubflowMustBeAvailable"));
                }
                else
                {
                    // If the item is not a leaf holding a FlowInfo, nothing is deleted, but folder
                    // cleanup still runs.
                    var item = e.Item as TreeViewLeafItem;
                    if (item?.Object is FlowInfo flowInfo)
                    {
                        // A flow with no triggers and no steps is deleted without confirmation.
                        // Any other flow needs the user to confirm a prompt that starts with its
                        // script usage message.
                        bool notUsedAndWithOutElements = flowInfo.Triggers.Count == 0 && flowInfo.Steps.Count == 0;
                        
                        // The usage text is built from Core.ObdenixProject.Package rather than
                        // ViewModel.Package, and the out value is discarded.
                        string message = Helpers.ScriptHelper.GetFlowInScriptsUsageMessage(Core.ObdenixProject.Package, flowInfo.Name, out var _);

                        if (notUsedAndWithOutElements || MessageBoxHelper.Confirm(this, message + string.Format(
                            ResourcesHelper.GetValue(
                                "MainWindow_DoYouReallyWantToDeleteTheFlowWithName_0_"),
                            flowInfo.Name)))
                        {
                            ViewModel.DeleteHubflow(item);
                            // Runs after removal so the reload state of lists the deleted flow
                            // referenced is recomputed without it.
                            UpdateReloadStateForReferencedListsOfHubflow(flowInfo);

                            // Cleared because the deleted flow may have been the one shown.
                            _selectedFlow = null;
                            if (ViewModel.Package.Flows.Count == 0)
                            {
                                FlowEditorBorder.Visibility = Visibility.Collapsed; // Make sure the flow editor is not displayed
                                FlowEditorEmptyState.Visibility = Visibility.Visible;
                                GetHubflowRoot().IsSelected = true; // Select the "Hubflows" node
                            }
                            else
                            {
                                // Here Flows.Count is at least 1, so Children[0] is taken as the
                                // next flow to show.
                                var flowNode = GetHubflowRoot();

                                // Set selection on the next node after the execution to make selection visible
                                var firstItem = flowNode.Children[0] as TreeViewLeafItem;

                                // If the first child is not a hubflow leaf, the editor keeps its
                                // current content and nothing is selected.
                                if (firstItem is { Type: TreeViewLeafItemTypes.Hubflow })
                                {
                                    var firstInfo = firstItem.Object as FlowInfo;

                                    SetFlowOnEditor(firstInfo); // Load the transformations of the hubflow in the designer area

                                    // The document is rendered with an invisible label (empty) if the selection is set before the command is executed
                                    Dispatcher.BeginInvoke(new Action(() => { firstItem.IsSelected = true; }));
                                }
                            }
                        }
                        else
                        {
                            // Cancelling returns before CleanupPackageExplorerFoldersInfo, so
                            // folder info is cleaned only after a deletion or when the item held
                            // no flow.
                            return;
                        }
                    }

                    // Runs after a deletion and also when the item held no FlowInfo, but never
                    // after a cancelled prompt or the at-least-one-flow refusal.
                    ViewModel.CleanupPackageExplorerFoldersInfo();
                }
            });
        }
        
        /// <summary>
        /// Handles the command DuplicateHubflow.
        /// </summary> 
        private void OnDuplicateHubflowCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                // e.Data carries the source flow's name; when it is null, "Flow1" is used as the
                // base. The proposed name avoids every existing flow name.
                var existingNames = ViewModel.Package.Flows.Select(i => i.Name).ToArray();
                var name = NameHelper.CreateUniqueName(e.Data == null ? "Flow1" : e.Data, existingNames);

                // ValidateHubflowName is passed as the validator for the name the user types.
                var dialog =
                    new GeneralTextInputDialog(ResourcesHelper.GetValue("MainWindow_DuplicateHubflow"), name,
                        ResourcesHelper.GetValue("_General_Name"),
                        ValidateHubflowName, true)
                    {
                        Owner = this
                    };

                // Used to copy the file for the flow icon
                ObjectContext.Set("OriginalElementName", e.Data);

                // DuplicateHubflow receives the confirmed name and returns the new tree node
                // through copy.
                if (dialog.ShowDialog() == true)
                {
                    // On a false result the editor keeps its flow, but the tree refresh and the
                    // deferred selection still run.
                    if (ViewModel.DuplicateHubflow(e.Item as TreeViewBaseItem, out var copy, dialog.NewValue))
                    {
                        SetFlowOnEditor(copy.Object as FlowInfo);
                    }

                    // The package explorer is not updated automatically and needs some interaction
                    // to make the duplicated element visible for the user.
                    PackageExplorerTreeView.Items.Refresh();

                    // It seems that the tree view needs some time to update and scroll down after the recreation of the items.
                    // Make sure the event is fired on idle so the update can complete before the selection is changed.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        copy.IsSelected = true;
                    }));
                }
            });
        }

        /// <summary>
        /// Handles the command DuplicateHubflowToClipboard.
        /// </summary> 
        private void OnDuplicateHubflowToClipboardCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                // Flows is indexed by the flow name in e.Data; the copied flow is what TryGetFlow
                // later reads in the paste handler.
                ClipboardHelper.SetFlow(ViewModel.Package.Flows[e.Data]);
            });
        }

        /// <summary>
        /// Handles the command ShowUnusedHubflows.
        /// </summary> 
        private void OnShowUnusedHubflowsCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var list = new List<UnusedHubflowInfo>();

                foreach (var flow in ViewModel.Package.Flows)
                {
                    // A flow counts as unused only when Item1 of its reference data is empty;
                    // Item2 is not consulted.
                    var usage = GetReferenceDataForFlow(flow);

                    if (usage.Item1.Count == 0)
                    {
                        list.Add(new UnusedHubflowInfo()
                        {
                            Name = flow.Name
                        });
                    }
                }

                // An empty list shows only an info message; the dialog opens only when at least
                // one unused flow was found.
                if (list.Count > 0)
                {
                    var dialog =
                        new UnusedHubflowsDialog(true, list)
                        {
                            Owner = this
                        };

                    dialog.ShowDialog();
                }
                else
                {
                    MessageBoxHelper.Show(ResourcesHelper.GetValue("_General_AllHubflowsAreUsedInScripts"), MessageBoxDialog.MessageBoxType.Info, this);
                }
            });
        }

        /// <summary>
        /// Handles the command AddSingleVariableData.
        /// </summary> 
        private void OnAddSingleVariableDataCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var dialog = new EditSingleVariableDialog()
                {
                    Owner = this
                };

                if (dialog.ShowDialog() == true)
                {
                    // Unlike the list variable handler, adding a single variable does not call
                    // UpdateHubflowEditorIfRequired.
                    ViewModel.AddVariable(dialog.Element, e.Item as TreeViewNodeItem);
                }
            });
        }

        /// <summary>
        /// Handles the command AddListVariableData.
        /// </summary> 
        private void OnAddListVariableDataCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var dialog = new EditListVariableDialog()
                {
                    Owner = this
                };

                if (dialog.ShowDialog() == true)
                {
                    ViewModel.AddVariable(dialog.Element, e.Item as TreeViewNodeItem);

                    // List variables change the list names the flow editor offers, so the editor
                    // is updated after the add.
                    UpdateHubflowEditorIfRequired();
                }
            });
        }

        /// <summary>
        /// Handles the command PasteDataElement.
        /// </summary> 
        private async void OnPasteDataElementCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            await this.TryRunWithDispatcherAsync(async () =>
            {
                // The three flags encode which of four clipboard formats is pasted. Formats are
                // tried in order: plain data element, query list, data element with sub-queries,
                // query list with sub-queries. The first available format wins, and all flags
                // false means a plain data element. For example, when both a plain element and a
                // query list are present, the plain element is pasted.
                bool queryListElement = false;
                bool queryListElementWithQueries = false;
                bool dataElementWithQueries = false;

                if (!ClipboardHelper.IsDataElementAvailable())
                {
                    if (!ClipboardHelper.IsQueryListElementAvailable())
                    {
                        if (!ClipboardHelper.IsDataElementWithSubQueriesAvailable())
                        {
                            if (!ClipboardHelper.IsQueryListElementWithSubQueriesAvailable())
                            {
                                MessageBoxHelper.ShowWarning(this,
                                    ResourcesHelper.GetValue(
                                        "_General_NoDataSourceAvailableInClipboard_"));
                                // Nothing recognised on the clipboard: warn and return before any
                                // change.
                                return;
                            }

                            queryListElementWithQueries = true;
                        }
                        else
                        {
                            dataElementWithQueries = true;
                        }
                    }
                    else
                    {
                        queryListElement = true;
                    }
                }

                // Exactly one branch below fills form; connection is set only by the plain data
                // element branch, and queries only by the two sub-query branches.
                DataElementInfo form = null;
                ConnectionInfo connection = null;
                TupleList<DataElementInfo, int> queries = null;

                if (queryListElement)
                {
                    // A failed read or a null element gives a warning and returns, leaving the
                    // package untouched; each branch below follows the same rule.
                    if (!ClipboardHelper.TryGetQueryListElement(out QueryListElementInfo element) || element == null)
                    {
                        MessageBoxHelper.ShowWarning(this,
                            ResourcesHelper.GetValue(
                                "MainWindow_UnableToReadVariableElementFromClipboard_"));
                        return;
                    }

                    form = element;
                }
                else if (dataElementWithQueries)
                {
                    if (!ClipboardHelper.TryGetDataElementWithSubQueries(out DataElementInfo element,
                        out TupleList<DataElementInfo, int>
                            subElements, false) ||
                        element == null)
                    {
                        MessageBoxHelper.ShowWarning(this,
                            ResourcesHelper.GetValue(
                                "MainWindow_UnableToReadVariableElementFromClipboard_"));
                        return;
                    }

                    form = element;
                    queries = subElements;
                }
                else if (queryListElementWithQueries)
                {
                    // This reader returns a DataElementInfo, so the query-list type is only
                    // confirmed by the check further down.
                    if (!ClipboardHelper.TryGetQueryListElementWithSubQueries(out DataElementInfo element,
                        out TupleList<DataElementInfo, int>
                            subElements) ||
                        element == null)
                    {
                        MessageBoxHelper.ShowWarning(this,
                            ResourcesHelper.GetValue(
                                "MainWindow_UnableToReadVariableElementFromClipboard_"));
                        return;
                    }

                    form = element;
                    queries = subElements;
                }
                else
                {
                    // The plain branch also reads the element's connection, which is added to the
                    // package further down.
                    if (!ClipboardHelper.TryGetDataElement(out DataElementInfo element, out connection,
                        out var auxTables) || element == null)
                    {
                        MessageBoxHelper.ShowWarning(this,
                            ResourcesHelper.GetValue(
                                "_General_UnableToReadDataSourceFromClipboard_"));
                        return;
                    }

                    form = element;
                }

                // Pasted elements never keep a client-handled reload. A query list in
                // HandledByClient becomes HandledByClientAndDisabled, and any other reloadable
                // list in that state becomes Disabled. Because the query-list test comes first, a
                // query list never takes the Disabled branch.
                if (form is QueryListElementInfo queryListInfo &&
                    queryListInfo.ReloadState == ReloadState.HandledByClient)
                {
                    queryListInfo.ReloadState = ReloadState.HandledByClientAndDisabled;
                }
                else if (form is ReloadableListElementInfo &&
                         ((ReloadableListElementInfo)form).ReloadState == ReloadState.HandledByClient)
                {
                    ((ReloadableListElementInfo)form).ReloadState = ReloadState.Disabled;
                }

                // A null name is looked up as the empty string. On a clash the element is renamed
                // against all data element names.
                if (ViewModel.Package.Data.Elements[form.Name ?? string.Empty] != null)
                {
                    form.Name = NameHelper.CreateUniqueName(form.Name,
                        ViewModel.Package.Data.Elements.Select(s => s.Name).ToArray());

                    // Each event script is rewired to the new name so its events stay attached to
                    // the pasted element rather than the existing one.
                    foreach (DataEventScriptInfo script in form.Events)
                    {
                        script.DataElementInfoName = form.Name;
                    }
                }

                // In Data packages the pasted element gets SetValueOnUpload cleared, and Save
                // cleared through IPersistableElement, or through ObdenixListElementInfo when it
                // does not implement that interface.
                if (ViewModel.Package.Type == PackageInfoTypes.Data)
                {
                    if (form is IUploadDefinedVariable definedVariable)
                    {
                        definedVariable.SetValueOnUpload = false;
                    }

                    if (form is IPersistableElement)
                    {
                        ((IPersistableElement)form).Save = false;
                    }
                    else if (form is ObdenixListElementInfo)
                    {
                        ((ObdenixListElementInfo)form).Save = false;
                    }
                }

                // Only the plain data element branch can reach this with a non-null connection.
                if (connection != null)
                {
                    ViewModel.Package.Connections.AddOrIgnore(connection);
                }

                // Query lists are placed under the node of their source, not under the clicked
                // node.
                if (queryListElement || queryListElementWithQueries)
                {
                    // Rejects a sub-query clipboard element that is not a QueryListElementInfo.
                    if (form is not QueryListElementInfo queryElement)
                    {
                        MessageBoxHelper.ShowWarning(this,
                            ResourcesHelper.GetValue(
                                "MainWindow_UnableToReadVariableElementFromClipboard_"));
                        return;
                    }

                    string source = null;

                    // The source is the Source of the first applied step when that step adds a
                    // source. Otherwise source stays null and the lookup below is made with null.
                    if (queryElement.AppliedSteps is { Count: > 0 })
                    {
                        source = (queryElement.AppliedSteps[0] as QueryListElementAppliedStepAddSourceInfo)?.Source;
                    }

                    // If no tree node exists for the source, the warning names the source and the
                    // paste is abandoned, after renaming, flag changes and connection adding have
                    // already been applied to the form and package.
                    if (GetDataOrVariableOrQueryItem(source) is TreeViewNodeItem parent)
                    {
                        TreeViewNodeItem queryItem = ViewModel.AddQuery(queryElement, parent);
                        if (queryListElementWithQueries && queries != null)
                        {
                            // Sub-queries are attached below the newly added query node only for
                            // the with-queries format and only when there is at least one.
                            if (queries.Count > 0)
                            {
                                ViewModel.AddSubQueries(queryItem, queries);
                            }
                        }
                    }
                    else
                    {
                        MessageBoxHelper.ShowWarning(this,
                            ResourcesHelper.GetValue(
                                "MainWindow_UnableToAddQueryElement_0_FromClipboard", source));
                        return;
                    }
                }
                else if (dataElementWithQueries)
                {
                    // Sub-queries are attached only when AddData returns a node item; otherwise
                    // only the element itself is added.
                    var item = ViewModel.AddData(form, e.Item as TreeViewNodeItem) as TreeViewNodeItem;
                    if (item != null)
                    {
                        if (queries != null && queries.Count > 0)
                        {
                            ViewModel.AddSubQueries(item, queries);
                        }
                    }
                }
                else
                {
                    ViewModel.AddData(form, e.Item as TreeViewNodeItem);
                }

                // These refresh steps run after every successful add path; each early return above
                // skips them.
                UpdateHubflowEditorIfRequired();

                ViewModel.UpdateScriptsInPackageExplorer(false);
                PackageExplorerTreeView.Items.Refresh();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Handles the command ShowUnusedDataElements.
        /// </summary> 
        private void OnShowUnusedDataElementsCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var package = ViewModel.Package;
                var list = new List<UnusedDataElementInfo>();

                foreach (var dataElement in package.Data.Elements)
                {
                    // Sources are every element that is not one of the four variable types;
                    // variables are listed by their own command. Flow usage is checked here and
                    // for variables.
                    if (!(dataElement is ObdenixListElementInfo || dataElement is ObdenixStringElementInfo || dataElement is ObdenixNumberElementInfo || dataElement is ObdenixBooleanElementInfo)
                        && !package.IsDataElementUsedByControl(dataElement)
                        && !package.IsDataElementUsedByQuery(dataElement)
                        && !package.IsDataElementUsedByListElement(dataElement)
                        && !package.IsDataElementUsedByFlows(dataElement)
                        && package.GetElementUsedInScriptFileNames(dataElement.Name).Count == 0)
                    {
                        // Only reloadable lists can be deactivated; the dialog gets their current
                        // enabled state inverted as IsDeactivated.
                        bool isDeactivated = false;
                        bool isDeactivatable = false;
                        if (dataElement is ReloadableListElementInfo reloadableListInfo)
                        {
                            isDeactivated = !reloadableListInfo.IsEnabled;
                            isDeactivatable = true;
                        }

                        // The check mark flags elements that have a Refreshed event script; a
                        // missing event or a null script yields an empty string.
                        string refreshedScript = dataElement.Events["Refreshed"]?.Script == null ? string.Empty : "✓";

                        list.Add(new UnusedDataElementInfo()
                        {
                            Name = dataElement.Name,
                            IsDeactivated = isDeactivated,
                            IsDeactivatable = isDeactivatable,
                            RefreshedScript = refreshedScript
                        });
                    }
                }

                if (list.Count > 0)
                {
                    // The first argument is true here for sources and false in the variables
                    // handler.
                    var dialog =
                        new UnusedDataElementsDialog(true, list)
                        {
                            Owner = this
                        };

                    dialog.ShowDialog();
                }
                else
                {
                    MessageBoxHelper.Show(ResourcesHelper.GetValue("_General_NoUnusedSourcesFound"), MessageBoxDialog.MessageBoxType.Info, this);
                }
            });
        }

        /// <summary>
        /// Handles the command ShowUnusedVariables.
        /// </summary> 
        private void OnShowUnusedVariablesCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var package = ViewModel.Package;
                var list = new List<UnusedDataElementInfo>();

                foreach (var dataElement in package.Data.Elements)
                {
                    // Uses the same five usage checks as the sources handler but with the type
                    // filter inverted, so each element appears in at most one of the two lists.
                    if ((dataElement is ObdenixListElementInfo || dataElement is ObdenixStringElementInfo || dataElement is ObdenixNumberElementInfo || dataElement is ObdenixBooleanElementInfo)
                        && !package.IsDataElementUsedByControl(dataElement)
                        && !package.IsDataElementUsedByQuery(dataElement)
                        && !package.IsDataElementUsedByListElement(dataElement)
                        && !package.IsDataElementUsedByFlows(dataElement)
                        && package.GetElementUsedInScriptFileNames(dataElement.Name).Count == 0)
                    {
                        // Variables are never deactivatable, so IsDeactivated keeps its default.
                        string refreshedScript = dataElement.Events["Refreshed"]?.Script == null ? string.Empty : "✓";

                        list.Add(new UnusedDataElementInfo()
                        {
                            Name = dataElement.Name, 
                            IsDeactivatable = false,
                            RefreshedScript = refreshedScript
                        });
                    }
                }

                if (list.Count > 0)
                {
                    var dialog =
                        new UnusedDataElementsDialog(false, list)
                        {
                            Owner = this
                        };

                    dialog.ShowDialog();
                }
                else
                {
                    MessageBoxHelper.Show(ResourcesHelper.GetValue("_General_NoUnusedVariablesFound"), MessageBoxDialog.MessageBoxType.Info, this);
                }
            });
        }

        /// <summary>
        /// Handles the command ShowUnusedResources.
        /// </summary> 
        private void OnShowUnusedResourcesCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var package = ViewModel.Package;
                var list = new List<UnusedResourceInfo>();

                foreach (var resource in package.Resources)
                {
                    // A resource is unused only when no package element uses it and no script file
                    // references it.
                    if (!package.IsResourceElementUsed(resource) &&
                        package.GetResourceUsedInScriptFileNames(resource).Count == 0)
                    {
                        // The dialog gets the resource ID together with VisibleName.
                        list.Add(new UnusedResourceInfo()
                        {
                            ID = resource.ID,
                            Name = resource.VisibleName                            
                        });
                    }
                }

                if (list.Count > 0)
                {
                    var dialog =
                        new UnusedResourcesDialog(list)
                        {
                            Owner = this
                        };

                    dialog.ShowDialog();
                }
                else
                {
                    MessageBoxHelper.Show(ResourcesHelper.GetValue("_General_NoUnusedResourcesFound"), MessageBoxDialog.MessageBoxType.Info, this);
                }
            });
        }
    }
}
