/*
 * Runs a modal editor over a working copy of the project's flows. The caller's collection is
 * cloned so every add, duplicate, paste, delete and edit happens on the copy while the original
 * stays untouched for comparison. Selecting a flow in the list validates the one being left and
 * loads the new one into the flow editor, with a guard flag that stops the handler from
 * re-entering when it resets the selection. On OK, the copy is validated and compared with the
 * original as JSON. If it differs, renamed flows are updated in scripts and the reload state of
 * lists loaded by flow steps is adjusted before the copy is exposed through Flows.
 */
using Obdenix.Common.DataReload;
using Obdenix.Common;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using Action = System.Action;

namespace Obdenix.Designer
{
   public partial class  ManageFlowsDialog : ObdenixWindow
   {
      /// <summary>
      /// The collection passed in by the caller; it is only read, to detect changes, to find which
      /// flows existed before, and to see which lists its steps loaded.
      /// </summary>
      private readonly FlowInfoCollection _originalFlows;
      /// <summary>
      /// Working copy bound to the list box; all edits in the dialog land here.
      /// </summary>
      private readonly FlowInfoCollection _flows;
      /// <summary>
      /// Maps each flow ID to the name it had when the dialog opened. Deleted flows are removed
      /// from it, and flows added during the session are never entered, so only pre-existing flows
      /// get their renames pushed into scripts.
      /// </summary>
      private readonly Dictionary<Guid, string> _flowsToRename;
      /// <summary>
      /// The flow currently loaded in the editor; ValidateCurrentFlow checks this one, and a
      /// rejected selection change falls back to it.
      /// </summary>
      private FlowInfo                          _selectedFlow;
      /// <summary>
      /// Set while OnFlowSelectionChanged changes the selection itself, so the resulting nested
      /// SelectionChanged event is ignored.
      /// </summary>
      private bool                              _ignoreFlowSelectionChangeEvent;
      /// <summary>
      /// Cache of script file names that reference a flow, keyed by flow ID and filled lazily by
      /// GetReferenceDataForSelectedFlow.
      /// </summary>
      private readonly Dictionary<Guid, List<string>>     _selectedFlowUsedInScriptNamesMap = new Dictionary<Guid, List<string>>();
      /// <summary>
      /// Cache of the script objects referencing a flow, keyed by flow ID; filled together with the
      /// name cache so both always hold the same keys.
      /// </summary>
      private readonly Dictionary<Guid, List<ScriptInfo>> _selectedFlowUsedInScriptsMap = new Dictionary<Guid, List<ScriptInfo>>();

      /// <summary>
      /// Set to the working copy only when OK accepts changes; stays null when the dialog is
      /// cancelled or nothing changed.
      /// </summary>
      public FlowInfoCollection Flows { get; private set; }

      internal ManageFlowsDialog() : this(new FlowInfoCollection(), null)
      {
      }

      internal ManageFlowsDialog(FlowInfoCollection flows) : this(flows, null)
      {
      }

      /// <summary>
      /// The optional selectedFlow picks which flow is shown first.
      /// </summary>
      internal ManageFlowsDialog(FlowInfoCollection flows, FlowInfo selectedFlow)
      {
            InitializeComponent();

            _originalFlows = flows.GetOrThrowIfNull(nameof(flows));
            // Cloning lets Cancel discard every edit and lets OK compare the result with the
            // untouched original.
            _flows         = flows.Clone() as FlowInfoCollection;

            var package = ObdenixProject.Package;
            // Supplies the editor with the list, time element and function names from the current
            // package that its pickers offer.
            FlowEditor.SetData(
               FlowHelper.GetAllOrSpecialListNames(package),
               FlowHelper.GetAllListNames(package),
               FlowHelper.GetTimeElementNames(package),
               FlowHelper.GetReloadableListNames(package),
               FlowHelper.GetFailureFunctionNames(package),
               FlowHelper.GetTriggerFunctionNames(package),
               FlowHelper.GetExecuteFunctionNames(package));

            FlowListBox.ItemsSource = _flows;
            if (_flows.Count > 0)
            {
                // The position is looked up in the caller's collection and then used to index the
                // working copy; a flow that is not found (-1) falls back to the first entry.
                var index = selectedFlow != null ? flows.IndexOf(selectedFlow) : 0;
                FlowListBox.SelectedItem = index >= 0 ? _flows[index] : _flows[0];
            }

            // Initialize dictionary for renaming flows.
            _flowsToRename = _flows.ToDictionary(ks => ks.ID, k => k.Name);

            // Update visibility of "Paste flow from clipboard" button according to current contents of clipboard.
            UpdateVisibilityOfPasteFlowFromClipboardButton();
            // The paste button follows clipboard changes while the dialog is open.
            ClipboardNotifier.ClipboardUpdated += OnClipboardUpdated;
            Closing += (s, e) =>
            {
               // Detaches the handler on close so clipboard changes no longer reach a closed
               // dialog.
               ClipboardNotifier.ClipboardUpdated -= OnClipboardUpdated;
            };
        }

        #region Event Handling

        private void OnClipboardUpdated(object sender, EventArgs e)
        {
            UpdateVisibilityOfPasteFlowFromClipboardButton();
        }

        private void OnFlowListBoxMenuButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Determine button and select parent list box item
                var button = sender as Button;
                // Selecting the row raises OnFlowSelectionChanged, which validates the previously
                // selected flow before the menu opens on this one.
                button.GetParent<ListBoxItem>().IsSelected = true;

                // Determine context menu of button, set placement properties and open it
                var contextMenu = button.ContextMenu;
                contextMenu.PlacementTarget = button;
                contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                contextMenu.IsOpen = true;
            });
        }

        private void OnFlowListBoxMenuItemClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (sender is MenuItem menuItem)
                {
                    if (FlowListBox.SelectedItem is FlowInfo flow)
                    {
                        // Determine button tag
                        var tag = menuItem.Tag as string;
                        if (tag != null)
                        {
                            // Delete: an empty flow (no triggers and no steps) is removed without
                            // asking; otherwise the confirmation text starts with a note on which
                            // scripts use the flow.
                            if (tag == "DEL")
                            {
                                var isEmptyFlow = flow.Triggers.Count == 0 && flow.Steps.Count == 0;

                                var message = ScriptHelper.GetFlowInScriptsUsageMessage(ObdenixProject.Package, flow.Name, out _);
                                if (isEmptyFlow || MessageBoxHelper.Confirm(this, message + string.Format(ResourcesHelper.GetValue("MainWindow_DoYouReallyWantToDeleteTheFlowWithName_0_"), flow.Name)))
                                {
                                    // The deleted flow drops out of the rename map so no script
                                    // update is attempted for it.
                                    _flowsToRename.Remove(flow.ID);
                                    _flows.Remove(flow);
                                    // Cleared before reselecting so the selection handler does not
                                    // validate the flow that was just removed; ValidateCurrentFlow
                                    // returns true when nothing is selected.
                                    _selectedFlow = null;
                                    OkButton.IsEnabled = true;

                                    // With no flows left, the editor is replaced by the
                                    // empty-state panel; otherwise the first flow is shown.
                                    if (_flows.Count == 0)
                                    {
                                        FlowListBox.SelectedItem = null;
                                        FlowEditor.Visibility = Visibility.Collapsed;
                                        EmptyState.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        FlowListBox.SelectedItem = _flows[0];
                                    }
                                }
                            }
                            else if (tag == "DUP")
                            {
                                // Clone flow info
                                var clone = flow.Clone() as FlowInfo;
                                // A fresh ID keeps the clone apart from its source in the ID-keyed
                                // caches and collection.
                                clone.ID  = Guid.NewGuid();
                                // The clone is always named from the base "Flow1", made unique
                                // against the current names, not from the source flow's name.
                                clone.Name = NameHelper.CreateUniqueName("Flow1", _flows.Select(f => f.Name).ToArray());

                                // Add flow info clone to data
                                _flows.Add(clone);

                                // Select added flow
                                _selectedFlow = clone;
                                // Because _selectedFlow already points to the clone, the selection
                                // handler validates the clone rather than the flow being left.
                                FlowListBox.SelectedItem = clone;
                                OkButton.IsEnabled = true;
                            }
                            else if (tag == "CPY")
                            {
                                // Set currently selected flow as contents in clipboard
                                ClipboardHelper.SetFlow(_selectedFlow);

                                // Update visibility of "Paste flow from clipboard" button
                                UpdateVisibilityOfPasteFlowFromClipboardButton();
                            }
                            else if (tag == "SAR" )
                            {
                                // Shows the scripts cached for the selected flow, or a "no
                                // references" message.
                                ShowFlowReferencesDialog();
                            }
                        }
                    }
                }
            });
        }

        private void OnPasteFlowFromClipboardButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Get flow from clipboard
                if (ClipboardHelper.TryGetFlow(out FlowInfo flow))
                {
                    // Assign a new ID and rename flow if necessary
                    flow.ID   = Guid.NewGuid();
                    // Unlike a duplicate, a pasted flow keeps its clipboard name, changed only
                    // when it clashes with an existing one.
                    flow.Name = NameHelper.CreateUniqueName(flow.Name, _flows.Select(f => f.Name).ToArray());

                    // Add flow info to data
                    _flows.Add(flow);

                    // Select added flow
                    _selectedFlow = flow;
                    // As with a duplicate, _selectedFlow is set first so the selection handler
                    // validates the pasted flow.
                    FlowListBox.SelectedItem = flow;
                    OkButton.IsEnabled = true;
                }
            });
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                // Validate flows.
                if (_flows.Count > 0)
                {
                    // Validation problems are shown in a dialog; continuing past it accepts them,
                    // closing it otherwise keeps the user here.
                    var results = new ValidationResultCollection();
                    _flows.Validate(results);
                    if (results.Count > 0)
                    {
                        var messagesDialog = new MessagesDialog(results) { Owner = this };
                        // A false or null result from the messages dialog means the user chose not
                        // to continue.
                        if (!messagesDialog.ShowDialog().GetValueOrDefault())
                        {
                            // Stay in dialog
                            return;
                        }
                    }
                }

                // Check if anything changed
                if (_flows.Count == _originalFlows.Count)
                {
                    // Same count plus identical JSON means no edits. For example, editing a step
                    // and then restoring it gives equal JSON, so the dialog closes with false and
                    // the caller keeps its flows.
                    var json = JsonHelper.SerializeObject(_flows, false);
                    var originalJson = JsonHelper.SerializeObject(_originalFlows, false);
                    if (json == originalJson)
                    {
                        // Nothing changed.
                        DialogResult = false;
                        // Returning here skips the script and reload-state updates below, which
                        // would otherwise touch the package.
                        return;
                    }
                }

                // Update flow usage in scripts
                UpdateFlowReferencesInScripts();

                //Update Reload State of referenced lists
                UpdateReloadStateForReferencedLists();

                // Set new flows.
                Flows = _flows;

                // Close dialog.
                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                // Closes without touching Flows, so the caller's collection stays as it was.
                DialogResult = false;
            });
        }

        private void OnAddFlowButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                // A new flow is added only if the current one passes validation or the user
                // accepts its messages.
                if (ValidateCurrentFlow())
                {
                    // Create new flow and add it to data
                    FlowInfo flow = new FlowInfo
                    {
                        Name = NameHelper.CreateUniqueName("Flow1", _flows.Select(f => f.Name).ToArray())
                    };
                    _flows.Add(flow);
                    // Selecting it loads the new, empty flow into the editor through
                    // OnFlowSelectionChanged.
                    FlowListBox.SelectedItem = flow;
                }
            });
        }

        private void OnRemoveFlowButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                if (sender is Button button)
                {
                    // The flow comes from the button's data context, i.e. the row that was
                    // clicked, which need not be the selected one.
                    var flow = button.DataContext as FlowInfo;
                    if (flow != null)
                    {
                        //Show prompt, if flow is not empty
                        var isEmptyFlow = flow.Triggers.Count == 0 && flow.Steps.Count == 0;

                        string message = ScriptHelper.GetFlowInScriptsUsageMessage(ObdenixProject.Package, flow.Name, out _);
                        if (isEmptyFlow || MessageBoxHelper.Confirm(this, message + string.Format(ResourcesHelper.GetValue("MainWindow_DoYouReallyWantToDeleteTheFlowWithName_0_"), flow.Name)))
                        {
                            _flowsToRename.Remove(flow.ID);
                            _flows.Remove(flow);
                            // _selectedFlow is cleared only when the removed row was the one in
                            // the editor, so reselection does not validate a flow that no longer
                            // exists.
                            if (flow == _selectedFlow)
                            {
                                _selectedFlow = null;
                            }
                            OkButton.IsEnabled = true;

                            if (_flows.Count == 0)
                            {
                                FlowListBox.SelectedItem = null;
                                FlowEditor.Visibility = Visibility.Collapsed;
                                EmptyState.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                FlowListBox.SelectedItem = _flows[0];
                            }
                        }
                    }
                }
            });
        }

        private void OnFlowSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            this.TryRun(() =>
            {
                // Skips events raised by this handler's own reset of SelectedItem.
                if (!_ignoreFlowSelectionChangeEvent)
                {
                    if (FlowListBox.SelectedIndex >= 0)
                    {
                        try
                        {
                            if (sender is ListBox lb)
                            {
                                // Set before validation because the code below may assign
                                // SelectedItem, which raises this event again.
                                _ignoreFlowSelectionChangeEvent = true;

                                // Validates the flow being left; if the user rejects the messages,
                                // the selection is reset below.
                                if (ValidateCurrentFlow())
                                {
                                    if (lb.SelectedItem is FlowInfo flow)
                                    {
                                        _selectedFlow = flow;
                                        // Only the script list is needed here, to tell the editor
                                        // whether the flow is used in any script.
                                        var (_, scripts) = GetReferenceDataForSelectedFlow();

                                        FlowEditor.SetFlow(flow, _flows, scripts != null && scripts.Count > 0);
                                        OkButton.IsEnabled = true;
                                        FlowEditor.Visibility = Visibility.Visible;
                                        EmptyState.Visibility = Visibility.Collapsed;
                                        // Returning inside try still runs the finally block, so
                                        // the guard flag is always cleared.
                                        return;
                                    }
                                }

                                // Validation failed or the item was not a flow: the list goes back
                                // to the flow still in the editor.
                                FlowListBox.SelectedItem = _selectedFlow;
                            }
                        }
                        finally
                        {
                            // Cleared on every path, including exceptions, so later user
                            // selections are handled again.
                            _ignoreFlowSelectionChangeEvent = false;
                        }
                    }
                }
            });
        }


        private void OnShowFlowReferencesClicked(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                ShowFlowReferencesDialog();
            });
        }

        private void OnCreateFailureFunctionClicked(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Existing function script names, used to make the default name unique.
                var names = ObdenixProject.Package.FunctionScripts.Select(f => f.Name).ToArray();
                // Prepares a failure function with three parameters: flowName, stepIndex (typed
                // Number) and message, and no return value.
                var funcScript = new FunctionScriptInfo
                {
                    Name = NameHelper.CreateUniqueName("FlowFailureFunc", names),
                    IsUserVisible = true,
                    Parameters = new FunctionScriptParameterInfoCollection()
                    {
                        new FunctionScriptParameterInfo()
                        {
                            ParameterName = "flowName",
                        },
                        new FunctionScriptParameterInfo()
                        {
                            ParameterName = "stepIndex",
                            ParameterType = FunctionScriptParameterType.Number,
                        },
                        new FunctionScriptParameterInfo()
                        {
                            ParameterName = "message",
                        }
                    },
                    ReturnType = FunctionScriptParameterType.None
                };

                var dialog = new EditFunctionScriptSettingsDialog(funcScript) { Owner = this };
                // A null dialog result counts as accepted here because of the true default.
                if (dialog.ShowDialog().GetValueOrDefault(true))
                {
                    funcScript = dialog.Script;

                    var mainWindow       = MainWindow.Current;
                    var globalScriptRoot = mainWindow.GetGlobalFunctionsScriptRoot();
                    // The add is started without awaiting; the returned task is discarded.
                    _ = mainWindow.ViewModel.AddFunctionScriptAsync(funcScript, globalScriptRoot);

                    // Refreshes the failure function names in the editor and passes the new
                    // function's name along with them.
                    FlowEditor.SetData(FlowHelper.GetFailureFunctionNames(ObdenixProject.Package), funcScript.Name);
                }
            });
        }
        #endregion

        /// <summary>
        /// Called from the constructor and from clipboard and copy events; errors are logged so a
        /// clipboard failure does not break those callers.
        /// </summary>
        private void UpdateVisibilityOfPasteFlowFromClipboardButton()
        {
            try
            {
                PasteFlowFromClipboardButton.Visibility = ClipboardHelper.IsFlowAvailable() ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

      private void ShowFlowReferencesDialog()
      {
         // Works only from the caches filled by GetReferenceDataForSelectedFlow. A flow never
         // selected, or one not in the original collection, has no entry and gets the "no
         // references found" message.
         if (_selectedFlow != null &&
            _selectedFlowUsedInScriptNamesMap.TryGetValue(_selectedFlow.ID, out var scriptNames) &&
            _selectedFlowUsedInScriptsMap.TryGetValue(_selectedFlow.ID, out var scripts))
         {
            var d = new ShowFlowReferencesDialog(_selectedFlow.Name, scripts, scriptNames) { Owner = this };
            // The dialog's result is not used.
            _ = d.ShowDialog();
            return;
         }

         MessageBoxHelper.Show(this, ResourcesHelper.GetValue("ManageFlowsDialog_NoReferencesFound"));
      }


      #region Event Handling

      private void HyperlinkRequestNavigate(object sender, RequestNavigateEventArgs args)
        {
            this.TryRun(() =>
            {
                // Open URL of hyperlink.
            ProcessHelper.OpenPath(args.Uri.AbsoluteUri);

                // Set handled to true to prevent exception.
                args.Handled = true;
            });
        }
        #endregion

        #region Helper Functions

        /// <summary>
        /// Validates the currently selected element.
        /// </summary>
        /// <returns>True: element is valid, false: element is invalid.</returns>
        private bool ValidateCurrentFlow()
        {
            // With no selected flow there is nothing to check, so the result is true.
            if (_selectedFlow != null)
            {
                var results = new ValidationResultCollection();

                // Validate flow.
                _selectedFlow.Validate(results);

                // Check if flow name is unique
                if (_selectedFlow.Name.IsNotNullOrWhiteSpace())
                {
                    // Uniqueness is checked against all other flows, ignoring case; "Flow1" and
                    // "flow1" count as a clash.
                    if (!_flows.Where(f => !f.Equals(_selectedFlow)).ToList().IsUnique(_selectedFlow.Name, e => e.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        // Inserted at index 0 so the name clash is listed before the flow's own
                        // validation results.
                        results.InsertError(0, ResourcesHelper.GetValue("ManageFlowsDialog_FlowNameMustBeUnique"));
                    }
                }

                if (results.Count > 0)
                {
                    var messagesDialog = new MessagesDialog(results) { Owner = this };
                    // Returns the messages dialog's answer: true lets the caller go on despite the
                    // problems, false or null blocks it.
                    return messagesDialog.ShowDialog().GetValueOrDefault();
                }
            }

            // Reached when nothing is selected or validation produced no results.
            return true;
        }

        /// <summary>
        /// Returns null for both parts when no flow is selected or the flow does not exist in the
        /// original collection, such as a newly added or pasted flow.
        /// </summary>
        private (List<string> Names, List<ScriptInfo> Scripts) GetReferenceDataForSelectedFlow()
        {
            List<string> names = null;
            List<ScriptInfo> scripts = null;

            if (_selectedFlow != null)
            {
                // Reference search runs only for flows that existed when the dialog opened.
                if (_originalFlows[_selectedFlow.ID] != null)
                {
                    // On a cache hit, names comes from the out value and scripts from the second
                    // cache.
                    if (!_selectedFlowUsedInScriptNamesMap.TryGetValue(_selectedFlow.ID, out names))
                    {
                        // The search uses the selected flow's current name; the result is then
                        // cached by ID, so later renames in this dialog do not trigger a new
                        // search.
                        names = ObdenixProject.Package.GetFlowUsedInScriptFileNames(_selectedFlow.Name, out var references);
                        scripts = new List<ScriptInfo>();
                        if (references != null && references.Count > 0)
                        {
                            foreach (var reference in references)
                            {
                                // Only references that carry a script object (Item3) are kept for
                                // the scripts list.
                                if (reference.Item3 != null)
                                {
                                    scripts.Add(reference.Item3);
                                }
                            }
                        }

                        _selectedFlowUsedInScriptNamesMap.Add(_selectedFlow.ID, names);
                        _selectedFlowUsedInScriptsMap.Add(_selectedFlow.ID, scripts);
                    }
                    else
                    {
                        // The two caches are filled together, so this key exists whenever the name
                        // cache has it.
                        scripts = _selectedFlowUsedInScriptsMap[_selectedFlow.ID];
                    }
                }
            }

            return (names, scripts);
        }

        private void UpdateFlowReferencesInScripts()
        {
            var package = ObdenixProject.Package;
            foreach (var flow in _flows)
            {
                // Only flows that existed at opening have an old name; new flows are skipped.
                if (_flowsToRename.TryGetValue(flow.ID, out string oldName))
                {
                    var newName = flow?.Name;
                    // Renames are compared ignoring case: "Flow1" to "Startup" updates scripts
                    // from "Flow1" to "Startup", while "flow1" to "Flow1" updates nothing.
                    if (newName != null && !newName.Equals(oldName, StringComparison.OrdinalIgnoreCase))
                    {
                        package.UpdateFlowInScripts(oldName, newName);
                    }
                }
            }
        }

        /// <summary>
        /// Lists no longer loaded by any flow step lose the Always reload state, and lists loaded
        /// by current steps get it.
        /// </summary>
        private void UpdateReloadStateForReferencedLists()
        {
            // Starts as the lists loaded by steps in the original flows; entries still loaded
            // after editing are removed below.
            var onLoadListNames = new List<string>();
            var referencedListNames = new List<string>();

            // Collects each distinct list name loaded by a load-list step in the original flows.
            foreach (var flowInfo in _originalFlows)
            {
                foreach (var stepInfo in flowInfo.Steps.OfType<LoadListFlowStepInfo>())
                {
                    if (!onLoadListNames.Contains(stepInfo.Name))
                    {
                        onLoadListNames.Add(stepInfo.Name);
                    }
                }
            }

            // Removes names still loaded by the edited flows and collects every list they load.
            foreach (var flowInfo in _flows)
            {
                foreach (var stepInfo in flowInfo.Steps.OfType<LoadListFlowStepInfo>())
                {
                    if (onLoadListNames.Contains(stepInfo.Name))
                    {
                        onLoadListNames.Remove(stepInfo.Name);
                    }

                    if (!referencedListNames.Contains(stepInfo.Name))
                    {
                        referencedListNames.Add(stepInfo.Name);
                    }
                }
            }

            // Ensures no referenced name remains in the list of names losing Always.
            foreach (var nameInRefenced in referencedListNames)
            {
                if (onLoadListNames.Contains(nameInRefenced))
                {
                    onLoadListNames.Remove(nameInRefenced);
                }
            }

            var data = ObdenixProject.Package.Data;

            // Example: original flows load A and B, edited flows load B and C. A is left here, and
            // if it was Always it becomes QueryChanged for a query list or OnDemand otherwise.
            foreach (var name in onLoadListNames)
            {
                if (data.Elements[name] is ReloadableListElementInfo rlei && rlei.ReloadState == ReloadState.Always)
                {
                    // Only lists currently set to Always are downgraded; other reload states are
                    // kept.
                    rlei.ReloadState = rlei is QueryListElementInfo ? ReloadState.QueryChanged : ReloadState.OnDemand;
                }
            }

            // Continuing the example, B and C are set to Always when they hold another state.
            foreach (var referencedName in referencedListNames)
            {
                if (data.Elements[referencedName] is ReloadableListElementInfo rlei && rlei.ReloadState != ReloadState.Always)
                {
                    rlei.ReloadState = ReloadState.Always;
                }
            }
        }
        #endregion
    }
}
