/*
 * Shows a device's data debugger as a tree, with a preview pane and an added script editor.
 * LoadDataAsync fetches a JSON tree from the device, converts it into node items through BuildNode
 * and inserts a Script Debugger node under the troubleshooting section. Selecting a previewable
 * node requests a preview and feeds it to the shared preview view model, while selecting the
 * Script Debugger node swaps the preview area for the editor. Action icons in the tree or the
 * preview run a node action, or the editor script, on the device. Two cancellation sources let a
 * newer selection or action replace an older one so late replies are dropped. The classes at the
 * end are the shapes the device JSON is deserialized into.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Text.Json;
using System.Globalization;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Text;
using Obdenix.Common.Logging;
using Obdenix.Controls.DataDebugger;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels.ManageBox;

namespace Obdenix.Designer.Views.Administration.ManageBoxViews
{
    /// <summary>
    /// Interaction logic for DataDebuggerTabView.xaml
    /// </summary>
    public partial class DataDebuggerTabView : BoxSettingsTabView
    {
        /// <summary>
        /// Replaced on each load. Handlers compare against it by reference and send it to the
        /// editor instead of to preview or action requests.
        /// </summary>
        private DataDebuggerTreeViewNodeItem? _scriptDebuggerNode;
        /// <summary>
        /// One instance is shared by the preview pane and the errors section, so both bind to the
        /// same preview state.
        /// </summary>
        private readonly DesignerDataDebuggerPreviewViewModel _previewViewModel = new();
        /// <summary>
        /// Errors reported by script runs, with the newest run on top. The list is cleared whenever
        /// the Script Debugger node is selected.
        /// </summary>
        private readonly ObservableCollection<LogEntryViewModel> _scriptDebuggerErrors = new();
        /// <summary>
        /// Cancelled on every selection change so that a slower, older preview reply cannot
        /// overwrite the current one.
        /// </summary>
        private CancellationTokenSource? _previewCancellation;
        /// <summary>
        /// Cancelled when any new node action starts, so only the latest action may update the
        /// preview or clear its busy flag.
        /// </summary>
        private CancellationTokenSource? _actionCancellation;

        public DataDebuggerTabView()
        {
            InitializeComponent();
            this.DataExplorerPreview.DataContext = this._previewViewModel;
            this.ErrorsSection.DataContext = this._previewViewModel;
            this.ScriptDebuggerErrors.ItemsSource = this._scriptDebuggerErrors;
            this.ScriptDebuggerEditor.Document.Language = new Designer.SyntaxEditor.LuaSyntaxLanguageEdited();
            this.DataExplorerTreeView.ItemActionInvoked += this.OnTreeItemActionInvoked;
            this.DataExplorerPreview.ActionInvoked += this.OnPreviewActionInvoked;
        }

        /// <summary>
        /// The fetch and deserialization run inside TaskRunner with a loading message, and the tree
        /// is only touched afterwards.
        /// </summary>
        public override async Task LoadDataAsync()
        {
            DataDebuggerTreeCaptureNode? dto = null;
            var runResult = await TaskRunner.RunAsync(
                ParentWindow!,
                ResourcesHelper.GetValue("_General_LoadingData_"),
                async (progress, cancellationToken) =>
                {
                    var jsonTree = await DeviceHelper.GetDataDebuggerTreeAsync(Device!, cancellationToken).ConfigureAwait(false);
                    // Case-insensitive matching lets JSON keys in other casing, such as camelCase,
                    // fill the PascalCase properties.
                    dto = JsonSerializer.Deserialize<DataDebuggerTreeCaptureNode>(jsonTree, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });
                }).ConfigureAwait(true);

            // If Handle() reports true, or the JSON was the literal null, the existing tree stays
            // as it was.
            if (runResult.Handle() || dto == null)
            {
                return;
            }

            // The script node is injected before binding, so it is present the first time the tree
            // renders.
            var root = BuildNode(dto);
            InjectScriptDebuggerNode(root);
            // The root is bound as the only top-level item.
            this.DataExplorerTreeView.ItemsSource = new[] { root };
            // The view resets to the preview area with nothing selected, because the old selection
            // belonged to the replaced tree.
            this.ShowScriptDebugger(false);
            this._previewViewModel.SelectedDataExplorerItem = null;
            this._previewViewModel.ClearPreview();
        }

        private async void DataExplorerTreeView_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var selected = e.NewValue as DataDebuggerTreeViewNodeItem;
            // Any earlier preview request is cancelled first, including when the new selection is
            // the Script Debugger node.
            this._previewCancellation?.Cancel();

            // Special debugger nodes should not preview data but show their dedicated views
            if (selected != null && ReferenceEquals(selected, this._scriptDebuggerNode))
            {
                this.ShowScriptDebugger(true);
                this._previewViewModel.SelectedDataExplorerItem = null;
                this._previewViewModel.ClearPreview();
                this._previewViewModel.IsInAction = false;
                // Opening the Script Debugger node starts with an empty error list.
                this._scriptDebuggerErrors.Clear();
                return;
            }

            this.ShowScriptDebugger(false);

            this._previewViewModel.SelectedDataExplorerItem = selected;
            this._previewViewModel.ClearPreview();

            // A cleared selection or a section or root node fetches nothing and turns the busy
            // flag off.
            if (selected == null || !IsPreviewable(selected.Type))
            {
                this._previewViewModel.IsInAction = false;
                return;
            }

            // Each request gets its own source, and only this request's token is checked after the
            // await.
            this._previewCancellation = new CancellationTokenSource();
            var token = this._previewCancellation.Token;
            this._previewViewModel.IsInAction = true;
            try
            {
                // Object holds the element id that BuildNode stored, and the type is sent as the
                // enum member name.
                var json = await DeviceHelper.GetDataDebuggerPreviewAsync(
                    this.Device!, (selected.Object as string)!, selected.Name, selected.Type.ToString(), token).ConfigureAwait(true);

                // A newer selection cancelled this request while it was waiting, so its reply is
                // discarded.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                var capture = JsonSerializer.Deserialize<DataDebuggerPreviewCapture>(json, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
                this._previewViewModel.ApplyPreview(capture);
            }
            catch (OperationCanceledException)
            {
                // selection changed, ignore
            }
            catch (System.Exception ex)
            {
                Log.Warning("Failed to load data debugger preview: {0}", ex.Message);
                // For any other failure only the message is logged, and ApplyPreview receives
                // null.
                this._previewViewModel.ApplyPreview(null);
            }
            finally
            {
                // When cancelled, the newer selection owns IsInAction, so this request must not
                // reset it.
                if (!token.IsCancellationRequested)
                {
                    this._previewViewModel.IsInAction = false;
                }
            }
        }

        /// <summary>
        /// Only these types have a preview and a runnable action. The injected Script Debugger node
        /// is also NodeScript, which is why both handlers test it by reference first.
        /// </summary>
        private static bool IsPreviewable(DataDebuggerTreeViewNodeItemTypes type)
        {
            return type == DataDebuggerTreeViewNodeItemTypes.NodeData
                || type == DataDebuggerTreeViewNodeItemTypes.NodeOutput
                || type == DataDebuggerTreeViewNodeItemTypes.NodeSourceSchema
                || type == DataDebuggerTreeViewNodeItemTypes.NodeSourceData
                || type == DataDebuggerTreeViewNodeItemTypes.NodeRecentData
                || type == DataDebuggerTreeViewNodeItemTypes.NodeScript
                || type == DataDebuggerTreeViewNodeItemTypes.NodeDataSourceItemDebug;
        }

        private void InjectScriptDebuggerNode(DataDebuggerTreeViewNodeItem root)
        {
            this._scriptDebuggerNode = new DataDebuggerTreeViewNodeItem("Script Debugger", DataDebuggerTreeViewNodeItemTypes.NodeScript)
            {
                IconName = "pb_icon_script",
                ActionIconName = "pb_icon_play",
                IsExpanded = false
            };

            // Insert the node as the first child of the troubleshooting section.
            var firstVisibleRoot = root.Children
                .OfType<DataDebuggerTreeViewNodeItem>()
                .FirstOrDefault(c => c.Type == DataDebuggerTreeViewNodeItemTypes.NodeTroubleshooting);
            // Only the root's direct children are searched. Without a troubleshooting child the
            // node is still created and referenced but never shown.
            firstVisibleRoot?.Children.Insert(0, this._scriptDebuggerNode);
        }

        /// <summary>
        /// Exactly one of the editor and the preview area is visible at a time.
        /// </summary>
        private void ShowScriptDebugger(bool show)
        {
            this.ScriptDebuggerView.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            this.PreviewArea.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
        }

        private async void RunScriptButton_OnClick(object sender, RoutedEventArgs e)
        {
            await this.RunScriptDebuggerScriptAsync();
        }

        private void OnScriptEditorClipBorderSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var w = e.NewSize.Width;
            var h = e.NewSize.Height;
            // A zero-sized border gets no clip, and a new geometry is built on every resize.
            if (w <= 0 || h <= 0)
            {
                this.ScriptEditorClipBorder.Clip = null;
                return;
            }
            // The radius is 10, capped at half the shorter side. For example, 300×14 gives min(10,
            // 7) = 7, so opposite corners never overlap.
            var radius = System.Math.Min(10d, System.Math.Min(w, h) / 2d);
            var clip = new System.Windows.Media.RectangleGeometry(new Rect(0, 0, w, h), radius, radius);
            // Frozen because the geometry is never modified after it is assigned.
            clip.Freeze();
            this.ScriptEditorClipBorder.Clip = clip;
        }

        private async Task RunScriptDebuggerScriptAsync()
        {
            var scriptContent = this.ScriptDebuggerEditor.Document.CurrentSnapshot.Text;
            // A blank or whitespace-only script is not sent.
            if (string.IsNullOrWhiteSpace(scriptContent))
            {
                return;
            }

            try
            {
                // The button stays disabled until the finally block, so a second click cannot
                // start a parallel run.
                this.RunScriptButton.IsEnabled = false;
                this.ScriptRunProgressBar.Visibility = Visibility.Visible;

                // CancellationToken.None means selection changes and node actions never cancel a
                // script run.
                var json = await DeviceHelper.RunDataDebuggerScriptAsync(
                    this.Device!, scriptContent, CancellationToken.None).ConfigureAwait(true);

                // An empty reply adds no errors.
                if (!string.IsNullOrWhiteSpace(json))
                {
                    var capture = JsonSerializer.Deserialize<DataDebuggerPreviewCapture>(json, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });

                    // Insert the reported errors at the top of the list, keeping their order
                    var scriptError = capture?.Errors;
                    if (scriptError != null)
                    {
                        // Errors [A, B] insert B at 0 and then A at 0, which leaves A, B above the
                        // older entries.
                        for (var errorIndex = scriptError.Count - 1; errorIndex >= 0; errorIndex--) {
                            this._scriptDebuggerErrors.Insert(
                                0,
                                new LogEntryViewModel(scriptError[errorIndex], LogSource.InstancePreview)
                            );
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Unlike preview and action failures, which are only logged, script failures are
                // shown to the user.
                MessageBoxHelper.ShowError(this.ParentWindow!, ex);
            }
            finally
            {
                // Runs on success and failure alike, so the progress bar and button are always
                // restored.
                this.ScriptRunProgressBar.Visibility = Visibility.Collapsed;
                this.RunScriptButton.IsEnabled = true;
            }
        }

        private void OnTreeItemActionInvoked(object sender, DataDebuggerTreeViewItemActionEventArgs e)
        {
            // Script debugger node runs the script from the debugger editor
            if (ReferenceEquals(e.Node, this._scriptDebuggerNode))
            {
                // The returned tasks are discarded, and both methods catch their own exceptions.
                _ = this.RunScriptDebuggerScriptAsync();
                return;
            }

            _ = this.RunNodeActionAsync(e.Node);
        }

        private void OnPreviewActionInvoked(object? sender, System.EventArgs e)
        {
            // Acts on the currently selected node, which may be null, and RunNodeActionAsync
            // returns early in that case.
            _ = this.RunNodeActionAsync(this._previewViewModel.SelectedDataExplorerItem);
        }

        private async Task RunNodeActionAsync(DataDebuggerTreeViewNodeItem? node)
        {
            if (node == null || !IsPreviewable(node.Type))
            {
                return;
            }
            // Only an action on the selected node updates the preview. Actions from other tree
            // rows run on the device without touching it.
            var updatePreview = ReferenceEquals(node, this._previewViewModel.SelectedDataExplorerItem);

            string? scriptParams = null;
            // Parameters are sent only for the selected script node, as a JSON array of
            // invariant-culture strings. For example, values 1.5 and true become ["1.5","True"].
            if (updatePreview && node.Type == DataDebuggerTreeViewNodeItemTypes.NodeScript && this._previewViewModel.ScriptParameters != null)
            {
                scriptParams = JsonSerializer.Serialize(
                    this._previewViewModel.ScriptParameters.Select(p => Convert.ToString(p.Value, CultureInfo.InvariantCulture)).ToList()
                );
            }

            // Cancels the previous action even if it targeted a different node.
            this._actionCancellation?.Cancel();
            this._actionCancellation = new CancellationTokenSource();
            var token = this._actionCancellation.Token;
            if (updatePreview)
            {
                this._previewViewModel.IsInAction = true;
            }
            try
            {
                var json = await DeviceHelper.RunDataDebuggerActionAsync(
                    this.Device!,
                    (node.Object as string)!,
                    node.Name,
                    node.Type.ToString(),
                    scriptParams,
                    token).ConfigureAwait(true);

                // A newer action replaced this one while it was waiting, so its reply is dropped.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                // The selection is checked again after the await, and the reply is dropped if the
                // user moved to another node meanwhile.
                if (updatePreview && ReferenceEquals(node, this._previewViewModel.SelectedDataExplorerItem))
                {
                    var capture = JsonSerializer.Deserialize<DataDebuggerPreviewCapture>(json, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });
                    this._previewViewModel.ApplyPreview(capture);
                }
            }
            catch (OperationCanceledException)
            {
                // Selection changed, ignore
            }
            catch (System.Exception ex)
            {
                Log.Warning("Failed to run data debugger action: {0}", ex.Message);
            }
            finally
            {
                // IsInAction is cleared only while this action still owns it, meaning it was not
                // replaced and its node is still selected. Otherwise a newer selection or action
                // manages the flag.
                if (updatePreview && !token.IsCancellationRequested
                    && ReferenceEquals(node, this._previewViewModel.SelectedDataExplorerItem))
                {
                    this._previewViewModel.IsInAction = false;
                }
            }
        }

        /// <summary>
        /// Recursively converts the DTO tree, so the depth follows the JSON nesting.
        /// </summary>
        private static DataDebuggerTreeViewNodeItem BuildNode(DataDebuggerTreeCaptureNode dto)
        {
            // A missing or unknown type string falls back to NodeData, which is previewable.
            var type = Enum.TryParse<DataDebuggerTreeViewNodeItemTypes>(dto.Type, out var t)
                ? t
                : DataDebuggerTreeViewNodeItemTypes.NodeData;

            // NodeRoot becomes the hidden root and the three section types become root items that
            // carry IsFirstItem. Every other type becomes a plain node.
            DataDebuggerTreeViewNodeItem node = type switch
            {
                DataDebuggerTreeViewNodeItemTypes.NodeRoot =>
                    new DataDebuggerTreeViewHiddenRootNodeItem(dto.Name, type),
                DataDebuggerTreeViewNodeItemTypes.NodeDataRoot or
                    DataDebuggerTreeViewNodeItemTypes.NodeOutputRoot or
                    DataDebuggerTreeViewNodeItemTypes.NodeTroubleshooting =>
                    new DataDebuggerTreeViewRootNodeItem(dto.Name, type) { IsFirstItem = dto.IsFirstItem },
                _ => new DataDebuggerTreeViewNodeItem(dto.Name, type)
            };

            // Icon names overwrite the item's own values only when non-empty.
            if (!string.IsNullOrEmpty(dto.IconName))
            {
                node.IconName = dto.IconName;
            }
            if (!string.IsNullOrEmpty(dto.ActionIconName))
            {
                node.ActionIconName = dto.ActionIconName;
            }
            node.IsExpanded = dto.IsExpanded;
            // The element id is kept as the node's Object so the preview and action requests can refer to it.
            node.Object = dto.Id;

            foreach (var child in dto.Children)
            {
                node.Children.Add(BuildNode(child));
            }
            return node;
        }
    }

    // DTOs matching the JSON tree returned by the device.
    public class DataDebuggerTreeCaptureNode
    {
        /// <summary>
        /// Stored as the node's Object and sent back to the device in preview and action requests.
        /// </summary>
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public string? IconName { get; set; }
        public string? ActionIconName { get; set; }
        public bool IsExpanded { get; set; }
        public bool IsFirstItem { get; set; }
        /// <summary>
        /// Initialized so that a node without a children key becomes a leaf.
        /// </summary>
        public List<DataDebuggerTreeCaptureNode> Children { get; set; } = new();
    }

    // DTOs matching the JSON preview returned by the device.
    public class DataDebuggerPreviewCapture
    {
        public DataDebuggerGridCapture? Grid { get; set; }
        public DataDebuggerGridCapture? VariablesGrid { get; set; }
        public string? ScriptContent { get; set; }
        public List<DataDebuggerScriptParamCapture>? ScriptParameters { get; set; }
        public string? AverageLoadTime { get; set; }
        public string? LastLoadTime { get; set; }
        public string? LastReloadTime { get; set; }
        public int? RowsCount { get; set; }
        /// <summary>
        /// Read by the script run and turned into log entries for the error list.
        /// </summary>
        public List<LogEntry>? Errors { get; set; }
    }

    public class DataDebuggerGridCapture
    {
        public List<DataDebuggerGridColumnCapture> Columns { get; set; } = new();
        public List<List<string?>> Rows { get; set; } = new();
    }

    public class DataDebuggerGridColumnCapture
    {
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Used when the JSON leaves the type name out.
        /// </summary>
        public string TypeName { get; set; } = "System.String";
    }

    public class DataDebuggerScriptParamCapture
    {
        public string ParameterName { get; set; } = string.Empty;
        public string ParameterType { get; set; } = string.Empty;
    }
}
