/*
 * Context-menu handlers for the package explorer tree that manage variable and script folders,
 * queries (dataflows) and timers through dialogs. Each handler passes its work as a lambda to
 * TryRunWithDispatcher. It reads the clicked tree item from TreeViewItemEventArgs, opens a modal
 * dialog owned by this window, and continues only when ShowDialog returns true. Changes go through
 * ViewModel.Package and ViewModel, and then the views that show queries by name are refreshed:
 * UpdateHubflowEditorIfRequired, the script entries in the package explorer and, where needed, the
 * tree items. The five timer commands differ only in the mode they pass to AddSpecificTimer, which
 * builds the timer and hooks the script editor events.
 */
namespace Obdenix.Designer
{
    using Obdenix.Common.Helpers;
    using Obdenix.Designer.Controls;
    using Obdenix.Designer.Core;
    using Obdenix.Designer.DataModels;
    using Obdenix.Designer.Helpers;
    using Obdenix.Designer.ViewModels;
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// This is the main window.
    /// </summary>
    public partial class MainWindow : ObdenixWindow
    {
        #region Methods

        /// <summary>
        /// Add variable folder command to context menu on package explorer
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TreeViewItemEventArgs"/> instance containing the event data.</param>
        private void OnAddVariableFolderCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(
                () =>
                {
                    // The clicked item must be a TreeViewNodeItem, because its Children are read
                    // directly on the next lines.
                    var parent = e.Item as TreeViewNodeItem;
                    // The scope opened here stays open until the dialog has closed and the folder
                    // has been added, so the "Names" value set inside it is present during both
                    // steps.
                    using (ObjectContext.BeginScope(false))
                    {
                        // The names of all current children of the parent are stored under "Names"
                        // before the dialog is built with the ValidateFolderName validator.
                        ObjectContext.Set("Names", parent.Children.Cast<TreeViewBaseItem>().Select(i => i.Name).ToArray());
                        var dialog = new GeneralTextInputDialog(ResourcesHelper.GetValue("_General_AddFolder"), ResourcesHelper.GetValue("_General_Name"), ValidateFolderName, true) { Owner = this };

                        // ShowDialog returns a nullable bool, so comparing with true treats both
                        // false and null as a cancel, and nothing is added.
                        if (dialog.ShowDialog() == true)
                        {
                            this.ViewModel.AddVariableFolder(parent, dialog.NewValue);
                        }
                    }
                });
        }

        /// <summary>
        /// Add script folder command to context menu on package explorer
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TreeViewItemEventArgs"/> instance containing the event data.</param>
        private void OnAddScriptFolderCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(
                () =>
                {
                    // Works the same way as the variable folder handler above; only the view-model
                    // call on acceptance differs.
                    var parent = e.Item as TreeViewNodeItem;
                    using (ObjectContext.BeginScope(false))
                    {
                        ObjectContext.Set("Names", parent.Children.Cast<TreeViewBaseItem>().Select(i => i.Name).ToArray());
                        var dialog = new GeneralTextInputDialog(ResourcesHelper.GetValue("_General_AddFolder"), ResourcesHelper.GetValue("_General_Name"), ValidateFolderName, true) { Owner = this };

                        if (dialog.ShowDialog() == true)
                        {
                            this.ViewModel.AddScriptFolder(parent, dialog.NewValue);
                        }
                    }
                });
        }

        /// <summary>
        /// Deletes script folder command to context menu on package explorer
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TreeViewItemEventArgs"/> instance containing the event data.</param>
        private void OnDeleteScriptFolderCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(
                () =>
                {
                    var nodeItem = e.Item as TreeViewNodeItem;

                    // A folder that still holds scripts gets a two-part confirmation that also
                    // names the parent folder. If the user accepts, its scripts are moved to the
                    // parent before the folder is deleted, so that they are kept.
                    if (!this.ViewModel.IsScriptFolderEmpty(nodeItem))
                    {

                        var stringBuilder = new StringBuilder();
                        stringBuilder.AppendLine(string.Format(ResourcesHelper.GetValue("_General_DoYouReallyWantToDeleteTheFolder_0_"), nodeItem.Name));
                        stringBuilder.AppendLine();
                        // nodeItem.Parent is read here, so a folder that still holds content must
                        // have a parent item.
                        stringBuilder.AppendLine(string.Format(ResourcesHelper.GetValue("MainWindow_TheElementsInsideTheFolderWillBeMovedToItsParentFolder_0_"), nodeItem.Parent.Name));

                        // Declining returns before anything is moved or deleted, so the folder and
                        // its scripts stay unchanged.
                        if (!MessageBoxHelper.Confirm(this, stringBuilder.ToString()))
                        {
                            return;
                        }

                        this.ViewModel.MoveScriptsToTheParentFolder(nodeItem);
                    }
                    else
                    {
                        // An empty folder only needs the short question. Declining again leaves
                        // everything as it is.
                        if (!MessageBoxHelper.Confirm(this,
                                string.Format(ResourcesHelper.GetValue("_General_DoYouReallyWantToDeleteTheFolder_0_"), nodeItem.Name)))
                        {
                            return;
                        }
                    }

                    // The folder is removed from the model first. The tree items are changed
                    // afterwards to match it.
                    this.ViewModel.DeleteScriptFolder(nodeItem);

                    // A named folder is taken out of its parent and the parent becomes the
                    // selection. A folder with a null name is kept in the tree and only emptied.
                    if (nodeItem.Name != null)
                    {
                        nodeItem.Parent.Children.Remove(nodeItem);
                        nodeItem.Parent.IsSelected = true;
                    }
                    else
                    {
                        // The children are copied into an array first, because removing items from
                        // the collection that is being enumerated would throw.
                        foreach (var child in nodeItem.Children.ToArray())
                        {
                            nodeItem.Children.Remove(child);
                        }
                    }

                    // Runs on both branches once the tree has been updated.
                    this.ViewModel.CleanupPackageExplorerFoldersInfo();
                });
        }

        /// <summary>
        /// Add query command to context menu on package explorer
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TreeViewItemEventArgs"/> instance containing the event data.</param>
        private void OnAddQueryCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(
                () =>
                {
                    // The new query is built entirely in the dialog. Nothing is added to the
                    // package when the dialog is cancelled.
                    var dialog = new EditQueryDialog(isNew: true) { Owner = this };
                    if (dialog.ShowDialog() == true)
                    {
                        // The new query is placed under the clicked item. If that item is not a
                        // TreeViewNodeItem, null is passed as the parent.
                        this.ViewModel.AddQuery(dialog.InnerQuery, e.Item as TreeViewNodeItem);
                        this.UpdateHubflowEditorIfRequired();
                    }
                });
        }

        /// <summary>
        /// Add query on top command to context menu on package explorer
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TreeViewItemEventArgs"/> instance containing the event data.</param>
        private void OnAddQueryOnTopCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(
                () =>
                {
                    var dialog = new EditQueryDialog(isNew: true) { Owner = this };
                    if (dialog.ShowDialog() == true)
                    {
                        var query = dialog.InnerQuery;
                        // The parent is not the clicked item here. It is the tree item of the
                        // source named by the query's first applied step, when that step is an
                        // add-source step.
                        string source = null;
                        if (query.AppliedSteps != null && query.AppliedSteps.Count > 0)
                        {
                            // For a query without steps, or whose first step is another kind,
                            // source stays null and the lookup below decides whether a parent is
                            // found.
                            source = (query.AppliedSteps[0] as QueryListElementAppliedStepAddSourceInfo)?.Source;
                        }
                        // If no node matches the source, the accepted query is not added and the
                        // flow editor is not updated.
                        if (this.GetDataOrVariableOrQueryItem(source) is TreeViewNodeItem parent)
                        {
                            this.ViewModel.AddQuery(query, parent);
                            this.UpdateHubflowEditorIfRequired();
                        }
                    }
                });
        }

        /// <summary>
        /// Copy query as a new object command to context menu on package explorer
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TreeViewItemEventArgs"/> instance containing the event data.</param>
        private void OnAddQueryElementFromClipboardCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(
                () =>
                {
                    // Two separate checks give two different warnings: one when the clipboard
                    // holds no query element, and one when it holds one that cannot be read.
                    if (!ClipboardHelper.IsQueryListElementAvailable())
                    {
                        MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_NoDataflowAvailableInClipboard_"));
                        return;
                    }

                    // A successful read that still yields null is treated the same way as a failed
                    // read.
                    if (!ClipboardHelper.TryGetQueryListElement(out var queryElement) || queryElement == null)
                    {
                        MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_UnableToReadDataflowFromClipboard_"));
                        return;
                    }

                    // The indexer is given an empty string for a null name, and a non-null result
                    // means the name is already taken. In that case the name is passed with all
                    // existing element names to NameHelper.CreateUniqueName before the query is
                    // added.
                    if (this.ViewModel.Package.Data.Elements[queryElement.Name ?? string.Empty] != null)
                    {
                        queryElement.Name = NameHelper.CreateUniqueName(queryElement.Name, this.ViewModel.Package.Data.Elements.Select(s => s.Name).ToArray());
                    }

                    this.ViewModel.AddQuery(queryElement, e.Item as TreeViewNodeItem);
                    this.UpdateHubflowEditorIfRequired();
                    // A pasted query can bring its own scripts, so the script entries are rebuilt
                    // and the tree items are refreshed after the query has been added.
                    this.ViewModel.UpdateScriptsInPackageExplorer();
                    this.PackageExplorerTreeView.Items.Refresh();

                });
        }

        /// <summary>
        /// Edit query command to context menu on package explorer
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TreeViewItemEventArgs"/> instance containing the event data.</param>
        private void OnEditQueryCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(
                () =>
                {
                    // The overload taking a TreeViewNodeItem is chosen here, so the tree node is
                    // moved as well when the query's source changes.
                    var node = e.Item as TreeViewNodeItem;
                    this.EditQuery(node);
                });
        }
        /// <summary>
        /// Edits a query given as an element rather than a tree node. It returns at once on null,
        /// and on acceptance it stores the edited query without moving any tree node.
        /// </summary>
        internal void EditQuery(QueryListElementInfo query)
        {
            if (query == null)
                return;
            var dialogDataflow = new EditQueryDialog(query) { Owner = this };
            if (dialogDataflow.ShowDialog() == true)
            {
                // The edited result is read from dialog.Query, not from the object passed in. A
                // null result leaves the package unchanged.
                var runtimeQuery = dialogDataflow.Query;
                if (runtimeQuery != null)
                {
                    // AddOrUpdate stores the query under its name. The change notification carries
                    // the query name, and the script entry for that name is refreshed afterwards.
                    this.ViewModel.Package.Data.AddOrUpdate(runtimeQuery);
                    this.ViewModel.Package.Data.RaisePropertyChanged(runtimeQuery.Name);
                    this.UpdateHubflowEditorIfRequired();
                    this.ViewModel.UpdateRefreshedScriptObjectInPackageExplorer(runtimeQuery.Name);
                }
            }
        }
        internal void EditQuery(TreeViewNodeItem node)
        {
            if (node != null)
            {
                // Only nodes of type QueryNode are handled. Any other node type, or a null node,
                // returns without opening a dialog.
                if (node.Type == TreeViewNodeItemTypes.QueryNode)
                {
                    // node.Data is the element name used as the key into the package elements.
                    var query = ViewModel.Package.Data.Elements[node.Data] as QueryListElementInfo;
                    string source = null;
                    var dialogDataflow = new EditQueryDialog(query) { Owner = this };
                    // The source of the first add-source step is read before ShowDialog runs, so
                    // it holds the value from before the edit and can be compared with the edited
                    // query below.
                    if (query.AppliedSteps != null && query.AppliedSteps.Count > 0)
                    {
                        source = (query.AppliedSteps[0] as QueryListElementAppliedStepAddSourceInfo)?.Source;
                    }
                    if (dialogDataflow.ShowDialog() == true)
                    {
                        var runtimeQuery = dialogDataflow.Query;
                        if (runtimeQuery != null)
                        {
                            this.ViewModel.Package.Data.AddOrUpdate(runtimeQuery);
                            this.ViewModel.Package.Data.RaisePropertyChanged(runtimeQuery.Name);
                            this.UpdateHubflowEditorIfRequired();
                            this.ViewModel.UpdateRefreshedScriptObjectInPackageExplorer(runtimeQuery.Name);
                            // The source of the edited query is found the same way as the source
                            // read before the edit. A null on either side counts as a value in the
                            // comparison.
                            string speceficSource = null;
                            if (runtimeQuery.AppliedSteps != null && runtimeQuery.AppliedSteps.Count > 0)
                            {
                                speceficSource = (runtimeQuery.AppliedSteps[0] as QueryListElementAppliedStepAddSourceInfo)?.Source;
                            }
                            // Example: the first step read from "Orders" before the edit and from
                            // "Customers" after it. The node is removed from the item for "Orders"
                            // and added in sorted order under the item for "Customers", which is
                            // expanded so the node stays visible.
                            if (source != speceficSource)
                            {
                                var formerParent = this.GetDataOrVariableOrQueryItem(source) as TreeViewNodeItem;
                                // The node is moved only when both the former parent and the new
                                // parent items are found. Otherwise it stays where it is, even
                                // though the query itself was already updated.
                                if (formerParent != null)
                                {
                                    var newParent = this.GetDataOrVariableOrQueryItem(speceficSource) as TreeViewNodeItem;
                                    if (newParent != null)
                                    {
                                        formerParent.Children.Remove(node);
                                        // The node's Parent is set before AddNodeSorted, so the
                                        // node points to its new parent when it is inserted.
                                        node.Parent = newParent;
                                        newParent.AddNodeSorted(node);
                                        if (!newParent.IsExpanded)
                                        {
                                            newParent.IsExpanded = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Edits query name command to context menu on package explorer
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TreeViewItemEventArgs"/> instance containing the event data.</param>
        private void OnEditQueryNameCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(
                () =>
                {
                    // This command is raised on a leaf item, and the node being renamed is the
                    // leaf's parent, which is the query node.
                    var queryNode = ((TreeViewLeafItem)e.Item).Parent as TreeViewNodeItem;
                    var dialog = new EditNameDialog(queryNode.Name) { Owner = this };
                    // A name is valid when no sibling of the query node, other than one sharing
                    // its current name, gives the same result from
                    // ConvertHelper.ConvertToValidName as the new name. Two names that differ only
                    // in ways that conversion removes therefore count as a clash.
                    dialog.ValidateName += (s, args) => args.Valid = queryNode.Parent.Children
                        .Select(child => ((TreeViewBaseItem)child).Name)
                        .Where(name => name != queryNode.Name)
                        .All(name => ConvertHelper.ConvertToValidName(name) != ConvertHelper.ConvertToValidName(args.Name));

                    if (dialog.ShowDialog() == true)
                    {
                        // The element is looked up by the leaf's Object, which is cast to string
                        // and used as the element key.
                        var element = this.ViewModel.Package.Data.Elements[(string)(e.Item as TreeViewBaseItem).Object];
                        // The cast to object forces a plain reference check, so any == operator
                        // defined on the element type is bypassed.
                        if ((object)element != null)
                        {
                            // The old name is saved because the screen controls are updated from
                            // the old name to the new one further down.
                            string oldName = element.Name;
                            // The elements are keyed by name, so the entry is removed under the
                            // old name before the name changes and added again under the new one.
                            // Renaming in place would leave the entry under its old key.
                            this.ViewModel.Package.Data.Remove(element.Name);
                            element.Name = dialog.Value;
                            this.ViewModel.Package.Data.AddOrUpdate(element);
                            this.ViewModel.Package.Data.RaisePropertyChanged("Elements");

                            // The tree node takes the new name only after the model has been
                            // updated.
                            queryNode.Name = dialog.Value;

                            // The screens' controls, the flow editor and the script entries all
                            // refer to queries by name, so each of them is updated after a rename.
                            this.ViewModel.Package.UpdateDataElementInControls(oldName, element.Name);
                            // The flow editor and the script entries also refer to the query by
                            // name, so they are refreshed after the controls.
                            this.UpdateHubflowEditorIfRequired();
                            this.ViewModel.UpdateScriptsInPackageExplorer();
                            this.ViewModel.UpdateRefreshedScriptObjectInPackageExplorer(element.Name);
                        }
                    }
                });
        }

        #region Edit Query Events

        /// <summary>
        /// Edits query events command to context menu on package explorer
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TreeViewItemEventArgs"/> instance containing the event data.</param>
        private void OnEditQueryEventsCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(
                () =>
                {
                    // Opens the editor for the query's "Refreshed" event script. node.Data is the
                    // element key.
                    var queryNode = e.Item as TreeViewNodeItem;
                    var element = this.ViewModel.Package.Data.Elements[queryNode.Data] as QueryListElementInfo;

                    // When the query has no "Refreshed" event yet, a new one is created for the
                    // query's name but not added. It is stored only once the editor reports a
                    // non-blank script.
                    var eventInfo = element?.Events["Refreshed"] as DataEventScriptInfo;
                    if (eventInfo == null)
                    {
                        eventInfo = new DataEventScriptInfo(element.Name);
                        eventInfo.Name = "Refreshed";
                    }

                    // The query element is passed to the dialog along with the event script.
                    var dialog = new EditScriptDataDialog(eventInfo, null, null, true, false, element) { Owner = this };
                    dialog.ScriptEditorControl.UpdatedOrAddedScript += (scriptEditorControl, eventArgs) =>
                    {
                        // Only reports that belong to this event are handled: a newly added
                        // script, or an update of the same script object.
                        if (eventArgs.IsAdded || eventArgs.Script.Equals(eventInfo))
                        {
                            // A non-blank script is added to or updated in the query's events.
                            if (!string.IsNullOrWhiteSpace(eventArgs.Script.Script))
                            {
                                element.Events.AddOrUpdate(eventInfo);
                            }
                            else if (!eventArgs.IsAdded)
                            {
                                // A script that was cleared, and is not a new one, is removed by
                                // deleting the leaf with the same name under the refreshed-script
                                // root. This leaf is matched by name only.
                                if (this.GetRefreshedScriptRoot().Children.FirstOrDefault(c => (c as TreeViewLeafItem)?.Name?.Equals(eventArgs.Script.Name) == true) is TreeViewLeafItem script)
                                {
                                    this.ViewModel.DeleteScript(script);
                                }
                            }

                            this.ViewModel.UpdateScriptsInPackageExplorer();
                            // The Events property change is raised after the script entries have
                            // been rebuilt, on every handled report.
                            element.RaisePropertyChanged(nameof(element.Events));
                        }
                    };
                    // The handler stays attached for as long as the dialog is open, so each save
                    // inside the dialog goes through the logic above.
                    dialog.ShowDialog();
                });
        }

        #endregion

        /// <summary>
        /// Deletes query command to context menu on package explorer
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TreeViewItemEventArgs"/> instance containing the event data.</param>
        private void OnDeleteQueryCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(
                () =>
                {
                    var queryItem = e.Item as TreeViewNodeItem;

                    // A query still bound somewhere is refused with a message, and no confirmation
                    // is asked.
                    if (this.IsItemReferenced(queryItem))
                    {
                        MessageBoxHelper.Show(this, ResourcesHelper.GetValue("MainWindow_DataflowElementCannotBeDeleted_SinceTheElementIsStillBounded_"));
                        return;
                    }

                    // Queries below this one that are still referenced also block the delete.
                    // Example: with referenced children A and B, the message lists "- A" and "- B"
                    // on separate lines.
                    var children = this.GetAllReferencedChildren(queryItem);
                    if (children.Any())
                    {
                        var messageText = string.Format(
                            ResourcesHelper.GetValue("MainWindow_DataFlowCannotBeDeleted_SinceDataflows_AreStillBounded"),
                            "- " + string.Join("\n- ", children.Select(c => c.Name)));

                        MessageBoxHelper.Show(this, messageText);
                        return;
                    }

                    string messageQuestion = null;
                    // A query with child nodes gets the question that mentions its dependent
                    // dataflows, because the children are deleted with it.
                    if (queryItem.Children.Count > 0)
                    {
                        messageQuestion = ResourcesHelper.GetValue("MainWindow_DoYouWantToDeleteTheCurrentDataflowElement_DF");
                    }
                    else
                    {
                        messageQuestion = ResourcesHelper.GetValue("MainWindow_DoYouWantToDeleteTheCurrentDataflowElement_");
                    }

                    // The usage message for the element's name goes in front of the question, so
                    // the user sees where scripts still use the query before confirming.
                    if (!MessageBoxHelper.Confirm(this, GetElementInScriptsUsageMessage(queryItem.Data) + messageQuestion))
                    {
                        return;
                    }

                    // The query and its child nodes are deleted together, and the flow editor is
                    // refreshed afterwards.
                    this.ViewModel.DeleteQueryWithChildren(queryItem);
                    this.UpdateHubflowEditorIfRequired();
                });
        }

        /// <summary>
        /// Duplicates query command to context menu on package explorer
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TreeViewItemEventArgs"/> instance containing the event data.</param>
        private void OnDuplicateQueryCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(
                () =>
                {
                    // The proposed name is checked against every data element in the package, not
                    // only the query's siblings.
                    var names = this.ViewModel.Package.Data.Elements.Select(i => i.Name).ToArray();
                    // When the event carries no data, "Dataflow1" is the starting name passed to
                    // NameHelper.CreateUniqueName.
                    var newName = NameHelper.CreateUniqueName(e.Data == null ? "Dataflow1" : e.Data, names);

                    var dialog = new GeneralTextInputDialog(ResourcesHelper.GetValue("MainWindow_DuplicateDataflow"), newName, ResourcesHelper.GetValue("_General_Name"), ValidateDataName, true) { Owner = this };
                    if (dialog.ShowDialog() == true)
                    {
                        // When the duplicate is created, its edit dialog opens at once through the
                        // same handler used by the edit command.
                        if (this.ViewModel.DuplicateQuery(e.Item as TreeViewNodeItem, out var queryNodeItem, dialog.NewValue))
                        {
                            this.OnEditQueryCommandExecuted(sender, new TreeViewItemEventArgs(queryNodeItem));
                        }

                        // These refreshes run after an accepted dialog even when DuplicateQuery
                        // returns false.
                        this.UpdateHubflowEditorIfRequired();
                        this.ViewModel.UpdateScriptsInPackageExplorer();
                        this.PackageExplorerTreeView.Items.Refresh();
                    }
                });
        }

        /// <summary>
        /// Copy query as a new object command to context menu on package explorer
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TreeViewItemEventArgs"/> instance containing the event data.</param>
        private void OnCopyQueryCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(
                () =>
                {
                    // Only a QueryListElementInfo is copied. Any other element found under the
                    // key, or none, leaves the clipboard as it is.
                    var queryListElement = this.ViewModel.Package.Data.Elements[e.Data] as QueryListElementInfo;
                    if (queryListElement != null)
                    {
                        ClipboardHelper.SetQueryListElement(queryListElement);
                    }
                });
        }


        /// <summary>
        /// Copy query as a new object command to context menu on package explorer
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TreeViewItemEventArgs"/> instance containing the event data.</param>
        private void OnCopyQueryWithSubQueriesCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(
                () =>
                {
                    // Copies the query together with the data elements of every sub-node below the
                    // clicked node. Nothing is copied unless the element is a query and the
                    // clicked item is a node.
                    var dataElementItem = this.ViewModel.Package.Data.Elements[e.Data];
                    if (dataElementItem is QueryListElementInfo queryListElement)
                    {
                        if (e.Item is TreeViewNodeItem parentNode)
                        {
                            var tupleList = new TupleList<DataElementInfo, int>();
                            // Each sub-node whose Object is a DataElementInfo is recorded with the
                            // level that IterateSubNodes passes for it. Sub-nodes holding anything
                            // else are skipped.
                            parentNode.IterateSubNodes((subNode, level) =>
                            {
                                if (subNode.Object is DataElementInfo info)
                                    tupleList.Add(info, level);
                            });
                            ClipboardHelper.SetQueryListElementWithSubQueries(queryListElement, tupleList);
                        }
                    }
                });
        }

        /// <summary>
        /// Adds a timer with the given mode (null for standard) to the configuration.
        /// </summary>
        /// <param name="node">The node where the current context menu command was triggered.</param>
        /// <param name="mode">Gives the initial mode of the new timer. In case of null, the standard mode is appllied.</param>
        private void AddSpecificTimer(TreeViewNodeItem node, TimerScriptInfoModes? mode = null)
        {
            this.TryRunWithDispatcher(
                () =>
                {
                    // The proposed name comes from NameHelper.CreateUniqueName, which is given
                    // "Timer1" and the names of the existing timers only.
                    var names = this.ViewModel.Package.Timers.Select(t => t.Name).ToArray();
                    TimerScriptInfo timerInfo = null;
                    const string id = "Timer1";
                    string newName = NameHelper.CreateUniqueName(id, names);
                    // A null mode uses the parameterless constructor; any other mode is passed to
                    // the constructor. Both start with an interval of 1000 and a path built from
                    // the node relative to the timer script root.
                    if (!mode.HasValue)
                    {
                        timerInfo = new TimerScriptInfo()
                        {
                            Name = newName,
                            Interval = 1000,
                            Path = node.GetFullPathFromNode(GetTimerScriptRoot())
                        };
                    }
                    else
                    {
                        timerInfo = new TimerScriptInfo(mode.Value)
                        {
                            Name = newName,
                            Interval = 1000,
                            Path = node.GetFullPathFromNode(GetTimerScriptRoot())
                        };
                    }

                    // The timer is not added when the dialog opens. It is added to the clicked
                    // node only when the editor raises AddedNewScript, so a cancelled dialog adds
                    // nothing.
                    var dialog = new EditScriptDataDialog(timerInfo, null, null, true) { Owner = this };
                    // The tuple's first element is null, and the timer is taken from the script in
                    // the event, cast to TimerScriptInfo.
                    dialog.ScriptEditorControl.AddedNewScript += (scriptEditorControl, eventArgs) => { this.ViewModel.AddScript(node, (null, eventArgs.Script as TimerScriptInfo)); };
                    dialog.ScriptEditorControl.UpdatedScript += (scriptEditorControl, eventArgs) =>
                    {
                        // An update that clears the script removes the timer's leaf, which is
                        // found by name under the timer script root.
                        if (string.IsNullOrWhiteSpace(eventArgs.Script.Script))
                        {
                            if (this.GetTimerScriptRoot().Children.FirstOrDefault(c => (c as TreeViewLeafItem)?.Name?.Equals(eventArgs.Script.Name) == true) is TreeViewLeafItem script)
                            {
                                this.ViewModel.DeleteScript(script);
                            }
                        }
                    };

                    dialog.ShowDialog();
                });
        }

        /// <summary>
        /// Adds a time in the standard mode.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The given arguments for the execution.</param>
        private void OnAddTimerCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(
                () =>
                {
                    // Nothing happens unless the event is for a node and its item is a
                    // TreeViewNodeItem. AddSpecificTimer then wraps its own work in
                    // TryRunWithDispatcher again.
                    if (e.IsNode)
                    {
                        if (e.Item is TreeViewNodeItem node)
                        {
                            // Passing null selects the parameterless TimerScriptInfo constructor,
                            // which is the standard mode.
                            AddSpecificTimer(node, null);
                        }
                    }
                });
        }

        /// <summary>
        /// Adds a timer with the mode endless to the configuration.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The given arguments for the execution.</param>
        private void OnAddEndlessTimerCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(
                () =>
                {
                    if (e.IsNode)
                    {
                        if (e.Item is TreeViewNodeItem node)
                        {
                            // Differs from the standard command only in the mode passed, here
                            // TimerScriptInfoModes.Endless.
                            AddSpecificTimer(node, TimerScriptInfoModes.Endless);
                        }
                    }
                });
        }

        /// <summary>
        /// Adds a timer with the mode once after a dealy to the configuration.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The given arguments for the execution.</param>
        private void OnAddOnceAfterDelayTimerCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(
                () =>
                {
                    if (e.IsNode)
                    {
                        if (e.Item is TreeViewNodeItem node)
                        {
                            // Differs from the standard command only in the mode passed, here
                            // TimerScriptInfoModes.Once.
                            AddSpecificTimer(node, TimerScriptInfoModes.Once);
                        }
                    }
                });
        }

        /// <summary>
        /// Adds a timer with the mode on schedule to the configuration.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The given arguments for the execution.</param>
        private void OnAddScheduledTimerCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(
                () =>
                {
                    if (e.IsNode)
                    {
                        if (e.Item is TreeViewNodeItem node)
                        {
                            // Differs from the standard command only in the mode passed, here
                            // TimerScriptInfoModes.OnSchedule.
                            AddSpecificTimer(node, TimerScriptInfoModes.OnSchedule);
                        }
                    }
                });
        }

        /// <summary>
        /// Adds a timer with the mode manual to the configuration.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The given arguments for the execution.</param>
        private void OnAddManualTimerCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(
                () =>
                {
                    if (e.IsNode)
                    {
                        if (e.Item is TreeViewNodeItem node)
                        {
                            // Differs from the standard command only in the mode passed, here
                            // TimerScriptInfoModes.Manual.
                            AddSpecificTimer(node, TimerScriptInfoModes.Manual);
                        }
                    }
                });
        }

        #endregion
    }
}
