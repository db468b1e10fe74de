/*
 * A dialog that lists the project's hub lists and MQTT-shared variables, checks each against what
 * the hub already holds, and lets the user rename, choose preview data handling and select rows
 * before pushing them to the hub. SetHubParameters has to be called before the window loads,
 * because OnLoaded hands the stored URL and key to LoadItemsAsync. LoadItemsAsync builds one
 * TransferToHubItem per row with an initial status and fills the two existing-name sets. The edit
 * handlers rework a row's status from those sets and saved snapshots. The transfer click then
 * sends the qualifying rows one by one and reports the outcome in a summary box.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.DataClients;
using Obdenix.Designer.Core.DataClients.MQTT;
using Obdenix.Designer.Core.DataClients.MQTT.HubVariables;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data;
using Obdenix.Designer.Helpers;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer
{
    /// <summary>
    /// Dialog to transfer local variables and lists to a ObdeNix HUB.
    /// </summary>
    internal partial class TransferToHubDialog : Controls.ObdenixWindow
    {
        /// <summary>
        /// ShowTransferSummary looks up a label by casting a PreviewDataTransferMode to int, so
        /// these entries must stay in the same order as that enum's values.
        /// </summary>
        public static readonly string[] PreviewDataTransferOptions =
        {
            ResourcesHelper.GetValue("_General_None"),
            ResourcesHelper.GetValue("OutputToListFlowStepUserControl_Action_Append"),
            ResourcesHelper.GetValue("_General_Replace"),
        };
        public static readonly string[] NewItemDataTransferOptions =
        {
            ResourcesHelper.GetValue("_General_None"),
            ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferToHub_Transfer"),
        };

        /// <summary>
        /// Bound to the grid in the constructor; every status change made by the handlers below
        /// goes through these row objects.
        /// </summary>
        public ObservableCollection<TransferToHubItem> Items { get; } = new();
        /// <summary>
        /// Hub list names already on the hub, compared case-insensitively. It starts empty, so a
        /// rename made before loading finishes, or after a failed load, never reports a conflict.
        /// </summary>
        private HashSet<string> _existingListNames = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Hub variable topics already on the hub. It is only replaced when variables were fetched,
        /// which happens only if the project has shared variables.
        /// </summary>
        private HashSet<string> _existingVariableNames = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Used only for the first load; the transfer itself reads the URL and key from the
        /// package's hub info.
        /// </summary>
        private string _hubUrl;
        private string _userGroupKey;

        internal TransferToHubDialog()
        {
            InitializeComponent();
            TransferDataGrid.ItemsSource = Items;
            // The load waits for Loaded so the progress runner has a visible window to attach to.
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Must be called before the dialog is shown, otherwise OnLoaded loads with null URL and
        /// key.
        /// </summary>
        internal void SetHubParameters(string hubUrl, string userGroupKey)
        {
            _hubUrl = hubUrl;
            _userGroupKey = userGroupKey;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes the load run once even if WPF raises Loaded again.
            Loaded -= OnLoaded;
            await LoadItemsAsync(_hubUrl, _userGroupKey);
        }

        /// <summary>
        /// Checks if there are any local variables or lists that can be transferred to a HUB.
        /// </summary>
        internal static bool HasTransferableItems()
        {
            // The null-conditional chain returns false when there is no main window, view model or
            // package.
            PackageInfo package = MainWindow.Current?.ViewModel?.Package;
            if (package == null)
            {
                return false;
            }

            // Uses the same filters as LoadItemsAsync, without the per-name grouping, so it
            // answers true exactly when the dialog would have rows to show.
            var hubListElements = package.Data.Elements.OfType<ObdenixHUBDsListElementInfo>()
                .Where(el => !string.IsNullOrEmpty(el.DataSource?.Name)).ToList();
            var connectedVariables = package.Data.Elements.OfType<IPersistableElement>()
                .Where(el => el.ShareWithObdenixHubMqtt && !el.HubMqttTopic.IsNullOrEmpty()).ToList();

            return hubListElements.Any() || connectedVariables.Any();
        }

        private async Task LoadItemsAsync(string hubUrl, string userGroupKey)
        {
            // Load hub list elements in the project
            List<ObdenixHUBDsListElementInfo> hubListElements = MainWindow.Current.ViewModel.Package.Data.Elements
                .OfType<ObdenixHUBDsListElementInfo>()
                .Where(el => !string.IsNullOrEmpty(el.DataSource?.Name))
                .GroupBy(el => el.DataSource.Name, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.FirstOrDefault(el =>
                {
                    // LoadedColumns wins when present and SelectedColumns is the fallback; the
                    // same rule is used when comparing and when transferring.
                    var cols = el.LoadedColumns ?? el.SelectedColumns;
                    return cols != null && cols.Count > 0;
                }) ?? g.First())
                .ToList();

            // Load connected variables in the project
            List<IPersistableElement> connectedVariables = MainWindow.Current.ViewModel.Package.Data.Elements
                .OfType<IPersistableElement>()
                .Where(el => el.ShareWithObdenixHubMqtt && !el.HubMqttTopic.IsNullOrEmpty()).ToList();
            // When nothing qualifies, the empty-state text replaces the grid and the method
            // returns before any hub request.
            if (hubListElements.Count == 0 && connectedVariables.Count == 0)
            {
                TransferDataGrid.Visibility = Visibility.Collapsed;
                EmptyStateText.Visibility = Visibility.Visible;
                TransferButton.IsEnabled = false;
                return;
            }

            List<ObdenixHUBDataSource> existingLists = null;
            MqttVariable[] existingVariables = null;
            // The lambda fills the two captured locals. ConfigureAwait(true) brings execution back
            // to the UI thread, because Items and controls are touched afterwards.
            TaskRunnerResult listAndVariableLoadResult = await Core.TaskRunner.RunAsync(this,
                ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferToHub"),
                async cancellationToken =>
                {
                    existingLists = await ObdenixHUBHelper.GetVariableListsAsync(hubUrl, userGroupKey, cancellationToken).ConfigureAwait(false);

                    // Fetch existing HUB variables only if there are variables to transfer
                    if (connectedVariables.Count > 0)
                    {
                        // When the project has no shared variables, this is skipped.
                        // existingVariables stays null and the topic map stays empty.
                        existingVariables = await Controls.EditSingleVariableDialog.GetObdenixHubVariablesAsync(cancellationToken).ConfigureAwait(false);
                    }
                }).ConfigureAwait(true);

            if (listAndVariableLoadResult.IsFaulted)
            {
                // On failure the error is shown and Items stays empty, so no row can be
                // transferred against unknown hub state.
                MessageBoxHelper.ShowError(this, listAndVariableLoadResult.Error?.Message);
                return;
            }

            // A null result from the hub is treated as no existing lists.
            _existingListNames = existingLists?.Select(l => l.Name).ToHashSet(StringComparer.OrdinalIgnoreCase) ??
                                 new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Maps topic to hub data type for the per-variable check below. The indexer lets a
            // later duplicate topic overwrite an earlier one instead of throwing.
            var existingVariableMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (existingVariables != null)
            {
                _existingVariableNames = existingVariables.Select(v => v.Topic).ToHashSet(StringComparer.OrdinalIgnoreCase);

                foreach (MqttVariable variable in existingVariables)
                {
                    existingVariableMap[variable.Topic] = variable.DataType;
                }
            }

            // Each list becomes New with Append preselected when its name is absent. If it exists
            // and the project has columns, it is Found when the columns match and Conflict
            // otherwise. If it exists and the project has no columns, it is Found without
            // comparison.
            foreach (ObdenixHUBDsListElementInfo hubListElement in hubListElements)
            {
                string hubName = hubListElement.DataSource.Name;
                var item = new TransferToHubItem
                {
                    Name = hubName,
                    NewName = hubName,
                    ItemType = ResourcesHelper.GetValue("General_ObdenixHubList"),
                    TypeIcon = "pb_icon_hub_lists",
                    IsHubList = true,
                    PreviewDataTransfer = PreviewDataTransferMode.None,
                    HubListElement = hubListElement,
                };

                if (_existingListNames.Contains(hubName))
                {
                    List<ObdenixHUBDataSourceColumn> projectColumns = hubListElement.LoadedColumns ?? hubListElement.SelectedColumns;
                    if (projectColumns != null && projectColumns.Count > 0)
                    {
                        // Cannot be null here: the name set is empty whenever existingLists is
                        // null, so Contains would have failed.
                        var existingHubList = existingLists.FirstOrDefault(l => string.Equals(l.Name, hubName, StringComparison.OrdinalIgnoreCase));
                        // One column request per existing list, awaited one after another. A null
                        // result (request failed) falls through to Conflict.
                        List<ObdenixHUBDataSourceColumn> hubColumns = await GetHubListColumnsAsync(hubUrl, existingHubList, userGroupKey);
                        if (hubColumns != null && ColumnsMatch(projectColumns, hubColumns))
                        {
                            item.Status = TransferItemStatus.Found;
                            item.StatusText = ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferToHub_Found");
                        }
                        else
                        {
                            item.Status = TransferItemStatus.Conflict;
                            item.StatusText = ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferToHub_ConflictStructure");
                        }
                    }
                    else
                    {
                        item.Status = TransferItemStatus.Found;
                        item.StatusText = ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferToHub_Found");
                    }
                }
                else
                {
                    item.Status = TransferItemStatus.New;
                    item.StatusText = ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferToHub_WillBeCreated");
                    item.PreviewDataTransfer = PreviewDataTransferMode.Append;
                }

                // Snapshot used by OnNameTextBoxLostFocus to restore the row when the user types
                // the original name back.
                item.OriginalStatus = item.Status;
                item.OriginalStatusText = item.StatusText;
                Items.Add(item);
            }

            foreach (IPersistableElement variable in connectedVariables)
            {
                string topic = variable.HubMqttTopic;
                // These strings are compared case-insensitively with the hub's DataType. Elements
                // of any other type produce no row.
                string dataType = variable switch
                {
                    ObdenixBooleanElementInfo => "bool",
                    ObdenixNumberElementInfo => "number",
                    ObdenixStringElementInfo => "string",
                    _ => null
                };
                // Skipping here keeps unsupported element types out of the grid, although
                // HasTransferableItems still counts them.
                if (dataType == null)
                {
                    continue;
                }

                string iconKind = variable switch
                {
                    ObdenixBooleanElementInfo => "pb_datasource_boolean",
                    ObdenixNumberElementInfo => "pb_datasource_number",
                    ObdenixStringElementInfo => "pb_datasource_string",
                    _ => "pb_icon_variable"
                };

                var item = new TransferToHubItem
                {
                    Name = topic,
                    NewName = topic,
                    ItemType = ResourcesHelper.GetValue("EditSingleVariableDialog_Variable"),
                    TypeIcon = iconKind,
                    VariableElement = variable,
                    VariableDataType = dataType,
                };

                // Found when the topic exists with the same type, Conflict when it exists with
                // another type, New when it is absent.
                if (existingVariableMap.TryGetValue(topic, out string existingType))
                {
                    if (string.Equals(existingType, dataType, StringComparison.OrdinalIgnoreCase))
                    {
                        item.Status = TransferItemStatus.Found;
                        item.StatusText = ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferToHub_Found");
                    }
                    else
                    {
                        item.Status = TransferItemStatus.Conflict;
                        item.StatusText = ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferToHub_ConflictType");
                    }
                }
                else
                {
                    item.Status = TransferItemStatus.New;
                    item.StatusText = ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferToHub_WillBeCreated");
                }

                item.OriginalStatus = item.Status;
                item.OriginalStatusText = item.StatusText;
                Items.Add(item);
            }

            // Sets the button once all rows exist, using their initial selection and status.
            UpdateTransferButtonState();
        }

        /// <summary>
        /// Any exception from the column request becomes null, which the caller treats as a
        /// structure conflict. CancellationToken.None means this request cannot be cancelled.
        /// </summary>
        private async Task<List<ObdenixHUBDataSourceColumn>> GetHubListColumnsAsync(string hubUrl, ObdenixHUBDataSource hubList, string userGroupKey)
        {
            try
            {
                return await ObdenixHUBHelper.GetVariableListColumnsAsync(hubUrl, hubList, userGroupKey, CancellationToken.None);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Counts must be equal, then every project column must exist on the hub with the same
        /// type, with names compared case-insensitively. Example: project [A:Text, B:Number]
        /// against hub [a:Text, b:Number] gives true, and against hub [A:Text, B:Text] gives false.
        /// </summary>
        private static bool ColumnsMatch(List<ObdenixHUBDataSourceColumn> projectColumns, List<ObdenixHUBDataSourceColumn> hubColumns)
        {
            if (projectColumns.Count != hubColumns.Count) return false;
            var hubDict = hubColumns.ToDictionary(c => c.Name, c => c.Type, StringComparer.OrdinalIgnoreCase);
            foreach (var col in projectColumns)
            {
                if (!hubDict.TryGetValue(col.Name, out ListElementColumnInfoDataType hubType) || hubType != col.Type)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// A blank name reverts to the original. Renaming to a name already on the hub gives
        /// Conflict, and any other new name gives New. Changing only letter case counts as
        /// unchanged.
        /// </summary>
        private void OnNameTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is not FrameworkElement { DataContext: TransferToHubItem item })
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(item.NewName))
            {
                item.NewName = item.Name;
            }

            bool nameChanged = !string.Equals(item.NewName, item.Name, StringComparison.OrdinalIgnoreCase);
            // Lists and variables are checked against their own hub name sets, so a list may share
            // a name with a variable topic.
            HashSet<string> existingNames = item.IsHubList ? _existingListNames : _existingVariableNames;
            if (nameChanged)
            {
                if (existingNames.Contains(item.NewName))
                {
                    item.ErrorMessage = null;
                    item.Status = TransferItemStatus.Conflict;
                    // The second format argument is "?" because the hub type of the other topic is
                    // not known here; the topic-to-type map was local to LoadItemsAsync.
                    item.StatusText = item.IsHubList
                        ? ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferToHub_ConflictStructure")
                        : string.Format(ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferToHub_ConflictType"), item.VariableDataType, "?");
                }
                else
                {
                    item.ErrorMessage = null;
                    item.Status = TransferItemStatus.New;
                    item.StatusText = ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferToHub_WillBeCreated");
                    if (item.IsHubList)
                    {
                        // A renamed list will be created fresh, so it gets the same Append default
                        // as a new list at load time.
                        item.PreviewDataTransfer = PreviewDataTransferMode.Append;
                    }
                }
            }
            else if (item.Status != TransferItemStatus.Created)
            {
                // Restore original status unless the item was already transferred
                item.ErrorMessage = null;
                // Created rows are left alone so a finished transfer is not shown as pending
                // again.
                item.Status = item.OriginalStatus;
                item.StatusText = item.OriginalStatusText;
                if (item.IsHubList && item.OriginalStatus == TransferItemStatus.Conflict)
                {
                    // A conflicting list goes back to no data transfer rather than keeping a mode
                    // chosen while it was renamed.
                    item.PreviewDataTransfer = PreviewDataTransferMode.None;
                }
            }

            UpdateTransferButtonState();
        }

        /// <summary>
        /// Choosing a mode on a Found, Created or Transferred row saves its status and switches it
        /// to DataTransfer. Choosing None on a DataTransfer row restores the saved status. New and
        /// Conflict rows keep their status, and their mode is applied when they are created.
        /// Example: Found, then Append gives DataTransfer with Found saved; Replace keeps
        /// DataTransfer; None gives Found again.
        /// </summary>
        private void OnPreviewDataTransferChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is not FrameworkElement { DataContext: TransferToHubItem item })
            {
                return;
            }

            bool resetData = item.Status is TransferItemStatus.Found or TransferItemStatus.Created or TransferItemStatus.Transferred;
            bool isDataTransfer = item.PreviewDataTransfer != PreviewDataTransferMode.None;
            if (isDataTransfer && (resetData || item.Status == TransferItemStatus.DataTransfer))
            {
                if (resetData)
                {
                    // Saved only on the first switch, so moving between Append and Replace does
                    // not overwrite the real prior status with DataTransfer.
                    item._statusBeforeDataTransfer = item.Status;
                    item._statusTextBeforeDataTransfer = item.StatusText;
                }
                item.Status = TransferItemStatus.DataTransfer;
                item.StatusText = ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferToHub_DataWillBeTransferred");
            }
            else if (item.Status == TransferItemStatus.DataTransfer && item.PreviewDataTransfer == PreviewDataTransferMode.None)
            {
                item.Status = item._statusBeforeDataTransfer;
                item.StatusText = item._statusTextBeforeDataTransfer;
            }

            UpdateTransferButtonState();
        }

        private void UpdateTransferButtonState()
        {
            // Only New, Conflict and DataTransfer rows need hub work. This is the same filter
            // OnTransferButtonClick applies, so the button is enabled exactly when a click would
            // send something.
            bool anySelected = Items.Any(i => i.IsSelected &&
                                              (i.Status == TransferItemStatus.New ||
                                               i.Status == TransferItemStatus.Conflict ||
                                               i.Status == TransferItemStatus.DataTransfer));
            TransferButton.IsEnabled = anySelected;
        }

        private async void OnTransferButtonClick(object sender, RoutedEventArgs e)
        {
            // Reads the current package hub info rather than the values passed to
            // SetHubParameters. Without a URL the click does nothing.
            ObdenixHubInfo hubInfo = MainWindow.Current.ViewModel.Package.ObdenixHubInfo;
            if (hubInfo == null || hubInfo.HubUrl.IsNullOrEmpty())
            {
                return;
            }

            var itemsToTransfer = Items.Where(i => i.IsSelected &&
                                                   (i.Status == TransferItemStatus.New ||
                                                    i.Status == TransferItemStatus.Conflict ||
                                                    i.Status == TransferItemStatus.DataTransfer)).ToList();
            if (itemsToTransfer.Count == 0)
            {
                return;
            }

            // Disabled for the whole run and re-evaluated afterwards from the updated statuses.
            TransferButton.IsEnabled = false;

            // Captures status and mode before any change so each result can be classified by what
            // the row was. The dispatcher callback later resets PreviewDataTransfer to None.
            var preTransferState = itemsToTransfer.ToDictionary(i => i,
                i => (i.Status, i.PreviewDataTransfer));
            var createdItems = new List<(string Name, bool HasData)>();
            var dataTransferredItems = new List<(string Name, PreviewDataTransferMode Mode)>();
            var failedItems = new List<(string Name, string Error)>();

            TaskRunnerResult transferResult = await Core.TaskRunner.RunAsync(this,
                ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferToHub"),
                async cancellationToken =>
                {
                    // Items are sent one at a time, each in its own try, so one failure does not
                    // stop the rest.
                    foreach (TransferToHubItem item in itemsToTransfer)
                    {
                        var pre = preTransferState[item];
                        try
                        {
                            if (item.HubListElement != null)
                            {
                                await TransferHubListAsync(item, hubInfo.HubUrl, hubInfo.UserGroupKey, cancellationToken);
                            }
                            else if (item.VariableElement != null)
                            {
                                await TransferVariableAsync(item, hubInfo.HubUrl, hubInfo.UserGroupKey, cancellationToken);
                            }

                            // The helper awaits use ConfigureAwait(false), so this may run off the
                            // UI thread. Invoke marshals the row updates and list additions to the
                            // UI thread and waits for them.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // The project element's topic or data source name is changed only
                                // after the hub call succeeded, so a failed rename leaves the
                                // project untouched.
                                if (item.VariableElement != null &&
                                    !string.Equals(item.NewName, item.Name, StringComparison.OrdinalIgnoreCase))
                                {
                                    item.VariableElement.HubMqttTopic = item.NewName;
                                }
                                if (item.HubListElement != null &&
                                    !string.Equals(item.NewName, item.Name, StringComparison.OrdinalIgnoreCase))
                                {
                                    item.HubListElement.DataSource.Name = item.NewName;
                                }

                                item.ErrorMessage = null;
                                string resultName = !string.IsNullOrWhiteSpace(item.NewName)
                                    ? item.NewName
                                    : item.Name;
                                // Rows that were Found or DataTransfer become Transferred and are
                                // reported with their data mode. New and Conflict rows become
                                // Created, and HasData is true only for lists sent with a mode
                                // other than None.
                                if (pre.Status is TransferItemStatus.Found or TransferItemStatus.DataTransfer)
                                {
                                    item.Status = TransferItemStatus.Transferred;
                                    item.StatusText = ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferToHub_Transferred");
                                    item.PreviewDataTransfer = PreviewDataTransferMode.None;
                                    dataTransferredItems.Add((resultName, pre.PreviewDataTransfer));
                                }
                                else
                                {
                                    item.Status = TransferItemStatus.Created;
                                    item.StatusText = ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferToHub_Created");
                                    item.PreviewDataTransfer = PreviewDataTransferMode.None;
                                    createdItems.Add((resultName, item.IsHubList && pre.PreviewDataTransfer != PreviewDataTransferMode.None));
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                item.ErrorMessage = ex.Message;
                                // A failed row becomes Conflict with the exception message, which
                                // keeps it inside the transfer filter so the user can retry it.
                                item.Status = TransferItemStatus.Conflict;
                                item.StatusText = ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferToHub_CreationFailed");
                                string resultName = !string.IsNullOrWhiteSpace(item.NewName)
                                    ? item.NewName
                                    : item.Name;
                                failedItems.Add((resultName, ex.Message));
                            });
                        }
                    }
                }).ConfigureAwait(true);

            // Recomputed from the new statuses: rows that became Created or Transferred no longer
            // enable the button.
            UpdateTransferButtonState();
            ShowTransferSummary(createdItems, dataTransferredItems, failedItems);
        }

        /// <summary>
        /// Throws when the list has no columns, which the caller records as a failed row. An "Id"
        /// column, matched case-insensitively, is dropped before sending; for example Id, Name, Qty
        /// becomes Name, Qty.
        /// </summary>
        private static async Task TransferHubListAsync(TransferToHubItem item, string hubUrl, string userGroupKey, CancellationToken cancellationToken)
        {
            var hubListElement = item.HubListElement;
            List<ObdenixHUBDataSourceColumn> loadedColumns = hubListElement.LoadedColumns ?? hubListElement.SelectedColumns;
            var loadedDataColumns = loadedColumns?.ToArray();
            if (loadedDataColumns == null || loadedDataColumns.Length == 0)
            {
                throw new Exception("No columns defined");
            }

            loadedDataColumns = loadedDataColumns.Where(c =>
                !c.Name.Equals("Id", StringComparison.OrdinalIgnoreCase)).ToArray();

            // The blank-name fallback mirrors the one in the dialog, so the hub name and the
            // reported name agree.
            string targetName = !string.IsNullOrWhiteSpace(item.NewName) ? item.NewName : item.Name;
            bool transferData = item.PreviewDataTransfer != PreviewDataTransferMode.None;

            // An existing list only gets its rows saved, and only when a mode is chosen and the
            // element has items. Otherwise no call is made and the row still counts as
            // transferred.
            if (item.Status == TransferItemStatus.DataTransfer ||
                item.Status == TransferItemStatus.Found)
            {
                if (transferData && hubListElement.Items != null && hubListElement.Items.Count > 0)
                {
                    await ObdenixHUBHelper.SaveVariableListDataAsync(
                        hubUrl, userGroupKey, targetName, loadedDataColumns, hubListElement.Items, cancellationToken).ConfigureAwait(false);
                }
            }
            else
            {
                // New and Conflict rows go through creation, with transferData telling the helper
                // whether to send rows as well.
                await ObdenixHUBHelper.CreateHubListOnHubAsync(
                    hubUrl, userGroupKey, hubListElement, targetName, loadedDataColumns, transferData, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Every variable row, including a type conflict, results in a create call with the target
        /// name and the project's data type.
        /// </summary>
        private static async Task TransferVariableAsync(TransferToHubItem item, string hubUrl, string userGroupKey, CancellationToken cancellationToken)
        {
            string targetName = !string.IsNullOrWhiteSpace(item.NewName) ? item.NewName : item.Name;
            await ObdenixHUBHelper.CreateMqttVariableAsync(
                hubUrl, userGroupKey, targetName, item.VariableDataType, cancellationToken).ConfigureAwait(false);
        }

        private void ShowTransferSummary(List<(string Name, bool HasData)> createdItems,
            List<(string Name, PreviewDataTransferMode Mode)> dataTransferredItems,
            List<(string Name, string Error)> failedItems)
        {
            // Nothing is shown when no item was processed.
            if (createdItems.Count == 0 && dataTransferredItems.Count == 0 && failedItems.Count == 0) return;

            var sb = new StringBuilder();

            string dataLabel = ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferToHub_SummaryWithData");

            if (createdItems.Count > 0)
            {
                sb.AppendLine(ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferToHub_SummaryCreated") + ":");
                foreach ((string name, bool hasData) in createdItems)
                {
                    sb.Append("  - ").Append(name);
                    if (hasData) sb.Append(" (").Append(dataLabel).Append(')');
                    sb.AppendLine();
                }
            }

            if (dataTransferredItems.Count > 0)
            {
                // A blank line separates sections only when an earlier section wrote something.
                if (sb.Length > 0) sb.AppendLine();
                sb.AppendLine(ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferToHub_SummaryDataTransferred") + ":");
                foreach ((string name, PreviewDataTransferMode mode) in dataTransferredItems)
                {
                    // The mode indexes PreviewDataTransferOptions, which gives the localized
                    // Append or Replace label.
                    sb.Append("  - ").Append(name).Append(" (").Append(PreviewDataTransferOptions[(int)mode]).Append(')').AppendLine();
                }
            }

            if (failedItems.Count > 0)
            {
                if (sb.Length > 0) sb.AppendLine();
                sb.AppendLine(ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferToHub_SummaryFailed") + ":");
                foreach ((string name, string error) in failedItems)
                {
                    sb.Append("  - ").Append(name).Append(": ").AppendLine(error);
                }
            }

            string title = ResourcesHelper.GetValue("EditObdenixHubInfoDialog_TransferToHub_SummaryTitle");
            // The error box is used only when every processed item failed; any success uses the
            // normal message box.
            if (failedItems.Count > 0 && createdItems.Count == 0 && dataTransferredItems.Count == 0)
            {
                MessageBoxHelper.ShowError(this, sb.ToString());
            }
            else
            {
                MessageBoxHelper.Show(this, sb.ToString());
            }
        }

        private void OnItemSelectionChanged(object sender, RoutedEventArgs e)
        {
            // Selection changes feed the same button rule as status changes.
            UpdateTransferButtonState();
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            // The dialog result is true only when at least one row ended as Created. Rows whose
            // data was only sent (Transferred) do not count.
            DialogResult = Items.Any(i => i.Status == TransferItemStatus.Created);
            Close();
        }
    }
}
