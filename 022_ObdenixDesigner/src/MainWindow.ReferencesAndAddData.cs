/*
 * Handles package-explorer commands in the main window for three jobs: showing where functions,
 * data elements, resources and flows are referenced, editing an explorer item's description, and
 * adding data sources to the package. Each handler runs its body through a WindowExtensions helper
 * and reads its target from the TreeViewItemEventArgs, either the tree item or the Data string. It
 * then works on ViewModel.Package and ends in a modal dialog owned by this window or in a message
 * box. The add-data handlers open a source-specific editor and hand its Element to
 * ViewModel.AddData. The clipboard paste path picks one payload kind, renames the element on a
 * name clash and rebuilds queries under their source node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Text.Json;
using System.IO.Compression;

using Obdenix.Designer;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using Obdenix.Designer.Views.Data;
using Obdenix.Designer.Controls;

using Obdenix.Common;
using Obdenix.Common.Data;
using Obdenix.Common.Helpers;



namespace Obdenix.Designer
{
    public partial class MainWindow : ObdenixWindow, IComponentConnector
    {
        #region Show references

        /// <summary>
        /// Lists user-visible function scripts that nothing references. The scan runs inside
        /// TaskRunner.RunAsync under a localized progress label, and the result is shown in the
        /// Handle continuation. Results go to a dialog, or to an info message box when the list is
        /// empty.
        /// </summary>
        private void OnShowUnusedFunctionsCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRun(this, async () =>
            {
                var package = ViewModel.Package;

                // Filled by the background delegate and read only in the Handle callback, which
                // runs after that delegate. The shared list is how the scan passes its result
                // forward.
                List<UnusedFunctionInfo> functions = new();

                (await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_FindUnsedFunctions"),
                    () =>
                    {
                        // Functions whose IsUserVisible is false are never reported, even when no
                        // other code references them.
                        foreach (var f in package.FunctionScripts.Where(f => f.IsUserVisible))
                        {
                            // A function counts as used if either check finds a use: the
                            // package-wide IsFunctionScriptUsed test, or at least one script file
                            // name returned for its name. Only a function that fails both checks
                            // is reported.
                            if (package.IsFunctionScriptUsed(f) || package.GetFunctionUsedInScriptFileNames(f.Name).Count > 0)
                                continue;

                            functions.Add(new UnusedFunctionInfo { Name = f.Name });
                        }
                    }))
                    .Handle(() =>
                    {
                        if (functions.Count > 0)
                        {
                            UnusedFunctionsDialog dlg = new UnusedFunctionsDialog(functions);
                            dlg.Owner = this;
                            dlg.ShowDialog();
                        }
                        else
                            MessageBoxHelper.Show(ResourcesHelper.GetValue("_General_NoUnusedFunctionsFound"), MessageBoxDialog.MessageBoxType.Info, this, true, false);
                    });
            });
        }

        /// <summary>
        /// Gathers every place a data element is referenced: list elements, query list elements,
        /// flows, screens and controls, and non-event scripts. All of these go into one
        /// ShowReferencesDialog.
        /// </summary>
        private void OnShowAllReferencesCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                // The clicked tree item is expected to be a TreeViewBaseItem that wraps a
                // DataElementInfo.
                DataElementInfo element = (e.Item as TreeViewBaseItem).Object as DataElementInfo;
                PackageInfo package = ViewModel.Package;

                var listElements = package.GetListElementsUsingDataElement(element);
                var queryListElements = package.GetQueryListElementsUsingDataElement(element);
                var flows = package.GetFlowsUsingDataElement(element);

                Dictionary<ScreenInfo, List<ControlInfo>> screenReferencingMap = new();
                List<ScreenInfo> screens = new();
                List<ControlInfo> controls = new();
                // IsDataElementUsedByControl returns no collections, so the screen-to-controls
                // map, the screen list and the control list are registered in an ObjectContext
                // scope before the call. After the call, those same instances reach the dialog, so
                // they must be set before the call and read only after it. Disposing the scope at
                // the end of the using block limits the registration to this one call.
                using (ObjectContext.BeginScope(false))
                {
                    ObjectContext.Set(ObjectContextID.ScreenToControlsMap, screenReferencingMap);
                    ObjectContext.Set(ObjectContextID.ScreensCF, screens);
                    ObjectContext.Set(ObjectContextID.ControlsCF, controls);
                    // The return value is discarded. The call matters only for what it adds to the
                    // collections registered in the scope above.
                    ViewModel.Package.IsDataElementUsedByControl(element.Name);
                }

                // Only the third tuple item, the ScriptInfo, is collected from each script match.
                // The screen and the two InfoObject entries are not passed on.
                List<ScriptInfo> functions = new List<ScriptInfo>();
                package.GetElementUsedInScriptFileNames(element.Name, out List<Tuple<ScreenInfo, InfoObject, ScriptInfo, InfoObject>> scriptInfoList);
                if (scriptInfoList is not null && scriptInfoList.Count > 0)
                {
                    int count = 0;
                    // The loop iterates over a ToArray copy so that entries can be removed from
                    // scriptInfoList while it runs. Control event scripts are dropped, and count
                    // tallies what is left. For example, three matches with two
                    // ControlEventScriptInfo entries leave one entry and a count of 1.
                    foreach (var item in scriptInfoList.ToArray())
                    {
                        if (item.Item3 is ControlEventScriptInfo)
                            scriptInfoList.Remove(item);
                        else
                            count++;
                    }

                    // Once the control event entries are removed, count equals the number of
                    // remaining entries. A null ScriptInfo in a remaining tuple is still skipped.
                    if (count > 0)
                    {
                        foreach (var item in scriptInfoList)
                        {
                            if (item.Item3 != null)
                                functions.Add(item.Item3);
                        }
                    }
                }

                ShowReferencesDialog dlg = new ShowReferencesDialog
                (element.Name, screenReferencingMap, functions, queryListElements, listElements, flows,
                    screens, controls)
                {
                    Owner = this
                };
                dlg.ShowDialog();
            });
        }

        /// <summary>
        /// Looks up the resource whose id, path or source value matches the item's Data string. The
        /// helper opens the dialog for whatever the lookup returns.
        /// </summary>
        private void OnShowAllResourceReferencesCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this,
                () => { PackageResourcesHelper.ShowResourceReferencesDialog(ViewModel.Package.Resources.GetByIdOrPathOrSourceValue(e.Data)); });
        }

        /// <summary>
        /// Shows where a function script is referenced. e.Data carries the function name, and it is
        /// matched exactly against package.FunctionScripts.
        /// </summary>
        private void OnShowAllFunctionReferencesCommandExecuted(object sender, Core.TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                PackageInfo package = ViewModel.Package;
                var function = package.FunctionScripts.FirstOrDefault(f => f.Name == e.Data);

                var functions = new List<ScriptInfo>();

                var flows = package.GetFlowsUsingFunctionScript(function);

                // This overload returns the script file names directly and also returns, through
                // the out list, tuples whose ScriptInfo items are collected below. Unlike the
                // data-element path, control event scripts are not filtered out here.
                var scriptFiles = package.GetFunctionUsedInScriptFileNames(function.Name, out List<Tuple<ScreenInfo, InfoObject, ScriptInfo, InfoObject>> scriptInfoList);
                if (scriptInfoList is not null && scriptInfoList.Count > 0)
                {
                    foreach (var item in scriptInfoList)
                    {
                        if (item.Item3 != null)
                            functions.Add(item.Item3);
                    }
                }

                ShowFunctionReferencesDialog dlg = new(function.Name, functions, scriptFiles, flows)
                {
                    Owner = this
                };
                dlg.ShowDialog();
            });
        }

        /// <summary>
        /// Collects references to the clicked flow through GetReferenceDataForFlow and shows them
        /// only if at least one name came back. Otherwise a localized "no references" message is
        /// shown.
        /// </summary>
        private void OnShowAllFlowReferencesCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                // The clicked item is expected to be a TreeViewLeafItem that wraps a FlowInfo.
                FlowInfo flow = (e.Item as TreeViewLeafItem).Object as FlowInfo;

                // Item1 holds the referencing names and decides whether a dialog appears at all;
                // Item2 holds the detailed references passed to the dialog.
                var result = GetReferenceDataForFlow(flow);
                var names = result.Item1;
                var flowReferences = result.Item2;



                if (names.Count > 0)
                {
                    ShowFlowReferencesDialog dlg = new(_selectedFlow.Name, flowReferences, names)
                    {
                        Owner = this
                    };
                    dlg.ShowDialog();
                }
                else
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("MainWindow_NoFlowReferencesFound"));
            });
        }

        #endregion













        #region PackageExplorer item description

        /// <summary>
        /// Edits the description stored on a package-explorer item. If the item wraps a function
        /// script, the function's own Description is edited and both copies are kept equal.
        /// </summary>
        private void OnEditPackageExplorerItemDescriptionCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // Items that are not a TreeViewBaseItem are ignored without any message.
                if (e.Item is not TreeViewBaseItem item)
                    return;

                // A node item may not have explorer info yet, so it is built from the package on
                // first edit. Without this step, reading Description below would dereference a
                // null for such nodes.
                if (item is TreeViewNodeItem node && item.PackageExplorerItemInfo == null)
                    item.PackageExplorerItemInfo = PackageHelper.UpdatePackageExplorerItemInfo(ViewModel.Package, node);

                // The default value to edit is the explorer item's description. It is replaced
                // below only when the item wraps a function script.
                string editValue = item.PackageExplorerItemInfo.Description;
                var itemObjectType = item.Object?.GetType();
                bool isFunction = false;
                // Script items in the explorer wrap a ValueTuple<object, ScriptInfo>. The generic
                // type definition and both type arguments are checked before the cast, so any
                // other object type falls through with isFunction left false.
                if (itemObjectType is not null && itemObjectType.IsGenericType && itemObjectType.GetGenericTypeDefinition() == typeof(ValueTuple<,>))
                {
                    var genericTypeArguments = itemObjectType.GetGenericArguments();
                    if (genericTypeArguments[0] == typeof(object) && genericTypeArguments[1] == typeof(ScriptInfo))
                    {
                        // Only a FunctionScriptInfo in the tuple's second slot switches editing to
                        // the function's description. Other ScriptInfo kinds keep the explorer
                        // description.
                        if (((ValueTuple<object, ScriptInfo>)item.Object).Item2 is FunctionScriptInfo functionScript)
                        {
                            editValue = functionScript.Description;
                            isFunction = true;
                        }
                    }
                }

                // Opens the description editor with the current value prefilled. A cancelled or
                // closed dialog returns before anything changes.
                var dialog = new GeneralTextInputDialog(ResourcesHelper.GetValue("_General_Description"), editValue, ResourcesHelper.GetValue("_General_Description"), false, true, 200, 500) { Owner = this };
                if (dialog.ShowDialog() != true)
                    return;

                // The comparison ignores case, so changing only the letter case, such as "Pump" to
                // "pump", is treated as no change and nothing is saved.
                if (dialog.NewValue.Equals(editValue, StringComparison.InvariantCultureIgnoreCase))
                    return;

                // For a function, the new text is written both to the FunctionScriptInfo and to
                // the explorer info, so the two copies stay equal.
                if (isFunction)
                {
                    ((FunctionScriptInfo)((ValueTuple<object, ScriptInfo>)item.Object).Item2).Description = dialog.NewValue;
                    item.PackageExplorerItemInfo.Description = dialog.NewValue;
                }
                else
                {
                    item.PackageExplorerItemInfo.Description = dialog.NewValue;
                }

                // Raises a change notification for PackageExplorerInfo so that listeners refresh.
                // This line runs only after a real change has been written.
                ViewModel.Package.RaisePropertyChanged(nameof(PackageInfo.PackageExplorerInfo));
            });
        }

        #endregion

        #region Add Data

        /// <summary>
        /// Pastes a data element from the clipboard into the package. Four payload kinds are
        /// possible: a plain variable, a query list element, a variable with sub-queries and a
        /// query with sub-queries. Each has its own reader, and a read that fails or yields null
        /// stops with the same warning.
        /// </summary>
        private void OnAddVariableElementFromClipboardCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                bool isVariableWithChildElements = false;
                bool isQuery = false;
                bool isQueryWithChildElements = false;
                // The availability checks run in a fixed priority order: plain variable, then
                // query, then variable with child elements, then query with sub-queries. The first
                // kind available wins and sets at most one flag. With no flag set, the
                // plain-variable path is taken; if none of the four kinds is present, a warning is
                // shown and nothing is added.
                if (!ClipboardHelper.IsVariableElementAvailable())
                {
                    if (!ClipboardHelper.IsQueryListElementAvailable())
                    {
                        if (!ClipboardHelper.IsVariableElementWithSubElementsAvailable())
                        {
                            if (!ClipboardHelper.IsQueryListElementWithSubQueriesAvailable())
                            {
                                MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("_General_NoDataSourceAvailableInClipboard_"));
                                return;
                            }

                            isQueryWithChildElements = true;
                        }
                        else
                            isVariableWithChildElements = true;
                    }
                    else
                        isQuery = true;
                }

                DataElementInfo element = null;

                // Stays null except on the two with-child-elements paths, where the reader
                // supplies sub-queries paired with an int for each one.
                TupleList<DataElementInfo, int> subQueries = null;
                if (isQuery)
                {
                    if (!ClipboardHelper.TryGetQueryListElement(out QueryListElementInfo queryListElementInfo))
                    {
                        MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_UnableToReadVariableElementFromClipboard_"));
                        return;
                    }

                    if (queryListElementInfo is null)
                    {
                        MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_UnableToReadVariableElementFromClipboard_"));
                        return;
                    }

                    element = queryListElementInfo;
                }
                else
                {
                    if (isVariableWithChildElements)
                    {
                        // The trailing true is passed through to the clipboard reader; both a
                        // false return and a null element lead to the same warning.
                        if (!ClipboardHelper.TryGetDataElementWithSubQueries(out DataElementInfo ele, out var subQueryList, true))
                        {
                            MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_UnableToReadVariableElementFromClipboard_"));
                            return;
                        }

                        if (ele is null)
                        {
                            MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_UnableToReadVariableElementFromClipboard_"));
                            return;
                        }

                        element = ele;
                        subQueries = subQueryList;
                    }
                    else if (isQueryWithChildElements)
                    {
                        if (!ClipboardHelper.TryGetQueryListElementWithSubQueries(out DataElementInfo ele, out var subQueryList))
                        {
                            MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_UnableToReadVariableElementFromClipboard_"));
                            return;
                        }

                        if (ele is null)
                        {
                            MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_UnableToReadVariableElementFromClipboard_"));
                            return;
                        }

                        element = ele;
                        subQueries = subQueryList;
                    }
                    else
                    {
                        if (!ClipboardHelper.TryGetVariableElement(out DataElementInfo ele) || ele is null)
                        {
                            MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_UnableToReadVariableElementFromClipboard_"));
                            return;
                        }

                        element = ele;
                    }
                }

                // A non-null lookup means an element with this name already exists. The pasted
                // element then gets a unique name, and its events are repointed to the new name so
                // they stay linked. A null name is looked up as an empty string.
                if (ViewModel.Package.Data.Elements[element.Name ?? string.Empty] != null)
                {
                    element.Name = NameHelper.CreateUniqueName(element.Name, ViewModel.Package.Data.Elements.Select(s => s.Name).ToArray());
                    foreach (var ev in element.Events)
                    {
                        ev.DataElementInfoName = element.Name;
                    }
                }

                // In Data packages, pasted elements have their upload and save flags cleared. An
                // element that is IPersistableElement never reaches the ObdenixListElementInfo
                // branch.
                if (ViewModel.Package.Type == PackageInfoTypes.Data)
                {
                    if (element is IUploadDefinedVariable uploadDefinedVariable)
                        uploadDefinedVariable.SetValueOnUpload = false;

                    if (element is IPersistableElement persistableElement)
                        persistableElement.Save = false;
                    else if (element is ObdenixListElementInfo obdenixListElement)
                        obdenixListElement.Save = false;
                }

                // Query payloads must be attached under the tree node of their base source. The
                // source is read from the first applied step, and only when that step is an
                // add-source step.
                if (isQuery || isQueryWithChildElements)
                {
                    var queryListElement = element as QueryListElementInfo;
                    // The with-sub-queries reader returns a general DataElementInfo, so a payload
                    // that is not a QueryListElementInfo is rejected here.
                    if (queryListElement is null)
                    {
                        MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_UnableToReadVariableElementFromClipboard_"));
                        return;
                    }

                    string baseSource = null;
                    if (queryListElement.AppliedSteps is not null && queryListElement.AppliedSteps.Count > 0)
                    {
                        var firstStep = queryListElement.AppliedSteps[0] as QueryListElementAppliedStepAddSourceInfo;
                        baseSource = firstStep?.Source;
                    }

                    // If baseSource is still null because there were no steps or the first step
                    // was not an add-source step, or if no tree node matches it, the query is not
                    // added. A warning naming the source is shown instead.
                    var baseTvi = GetDataOrVariableOrQueryItem(baseSource) as TreeViewNodeItem;
                    if (baseTvi is not null)
                    {
                        var queryTvi = ViewModel.AddQuery(queryListElement, baseTvi);
                        // Sub-queries are attached under the query node that was just created, so
                        // AddQuery must run first.
                        if (isQueryWithChildElements && subQueries is not null && subQueries.Count > 0)
                            ViewModel.AddSubQueries(queryTvi, subQueries);
                    }
                    else
                    {
                        MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_UnableToAddQueryElement_0_FromClipboard", (object)baseSource));
                        return;
                    }
                }
                else if (isVariableWithChildElements)
                {
                    // AddVariable places the element under the clicked node, or gets null when the
                    // clicked item is not a TreeViewNodeItem. Sub-queries are added only if the
                    // result is a node.
                    var tvNode = ViewModel.AddVariable(element, e.Item as TreeViewNodeItem) as TreeViewNodeItem;
                    if (tvNode is not null && subQueries is not null && subQueries.Count > 0)
                        ViewModel.AddSubQueries(tvNode, subQueries);
                }
                else
                {
                    ViewModel.AddVariable(element, e.Item as TreeViewNodeItem);
                }

                // Every successful paste refreshes the hub flow editor when needed, updates the
                // script entries in the package explorer, and refreshes the tree items so the new
                // element appears.
                UpdateHubflowEditorIfRequired();
                ViewModel.UpdateScriptsInPackageExplorer();

                PackageExplorerTreeView.Items.Refresh();
            });
        }

        /// <summary>
        /// Each add-data handler below follows the same pattern: open a modal editor for one source
        /// type, and only if it returns true, add its Element under the clicked item. The item
        /// becomes null when it is not a TreeViewNodeItem.
        /// </summary>
        private void OnAddCSVDataCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                EditCsvDataDialog dlg = new EditCsvDataDialog();
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                    ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            });
        }

        private void OnAddBacNetDataCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                EditBacNetDataDialog dlg = new EditBacNetDataDialog();
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                    ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            });
        }

        private void OnAddObdenixDataCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                EditObdenixDataDialog dlg = new EditObdenixDataDialog();
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                    ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            });
        }

        private void OnAddObdenixHUBDataCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                // This editor takes a constructor argument, and null is passed because a new
                // element is being created.
                EditObdenixHUBDataDialog dlg = new EditObdenixHUBDataDialog(null);
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                    ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            });
        }

        private void OnAddObdenixHUBFilesCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                EditObdenixHUBFilesDataDialog dlg = new EditObdenixHUBFilesDataDialog(null);
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                    ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            });
        }

        private void OnAddMitsubishiDataCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                EditMitsubishiDataDialog dlg = new EditMitsubishiDataDialog();
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                    ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            });
        }

        private void OnAddEdgeDataCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                var dlg = new EditEdgeDataDialog();
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                    ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            });
        }

        /// <summary>
        /// Unlike the other add-data handlers, e.Item here is a three-item tuple. It carries the
        /// target tree node, the connector name and the element type, and the last two configure
        /// the editor.
        /// </summary>
        private void OnAddCustomListDataCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                // The cast yields null if the item is not a Tuple<object, string, string>, and the
                // next line reads Item1 from it.
                var tuple = e.Item as Tuple<object, string, string>;
                var tvNode = tuple.Item1 as TreeViewNodeItem;
                var connectorName = tuple.Item2;
                var elementType = tuple.Item3;

                var dlg = new EditCustomListDataDialog(connectorName, elementType);
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                    ViewModel.AddData(dlg.Element, tvNode);
            });
        }

        private void OnAddFeedDataCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                EditFeedDataDialog dlg = new EditFeedDataDialog();
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                    ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            });
        }

        private void OnAddNetworkFilesDataCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                var dlg = new EditNetworkFilesDataDialog();
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                    ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            });
        }

        private void OnAddJSonDataCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                var dlg = new EditJSonDataDialog();
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                    ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            });
        }

        private void OnAddExcelDataCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                var dlg = new EditExcelDataDialog();
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                    ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            });
        }

        private void OnAddSharepointListDataCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                var dlg = new EditSharepointListDataDialog();
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                    ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            });
        }

        private void OnAddGoogleSpreadsheetDataCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                var dlg = new EditGoogleSpreadsheetDataDialog();
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                    ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            });
        }

        private void OnAddGoogleSpreadsheet2DataCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                var dlg = new EditGoogleSpreadsheet2DataDialog();
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                    ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            });
        }

        private void OnAddSqlServerNativeDataCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                var dlg = new EditSqlServerNativeDataDialog();
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                    ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            });
        }

        private void OnAddOracleServerDataCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                var dlg = new EditOracleDataDialog();
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                    ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            });
        }

        private void OnAddOdbcDataCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                var dlg = new EditOdbcDataDialog();
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                    ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            });
        }

        private void OnAddOdataDataCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                var dlg = new EditOdataDataDialog();
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                    ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            });
        }

        private void OnAddSapDataCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                var dlg = new EditSapDataDialog();
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                    ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            });
        }

        private void OnAddS7DataCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                var dlg = new EditS7DataDialog();
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                    ViewModel.AddData(dlg.Element, e.Item as TreeViewNodeItem);
            });
        }

        #endregion
    }
}
