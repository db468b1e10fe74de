using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using Obdenix.Common.Logging;
using Obdenix.Controls.DataDebugger;
using Obdenix.ExtensionKit;
using Obdenix.Runtime.RuntimePageControls.ViewModels;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime.RuntimePageControls;

/// <summary>
/// View model of the RuntimePage-Debugger. It builds the node tree
/// (DataDebuggerTreeViewNodeItem) and serializes the tree and node previews
/// to JSON; button clicks come back as node id + action.
/// </summary>
public class DataDebuggerPanelViewModel : INotifyPropertyChanged
{
    #region JSON DTOs

    private sealed class DataDebuggerTreeNodeDto
    {
        public string Id { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string Type { get; set; } = string.Empty;

        public string IconName { get; set; }

        public string ActionIconName { get; set; }

        public bool IsExpanded { get; set; }

        public bool IsFirstItem { get; set; }

        public List<DataDebuggerTreeNodeDto> Children { get; set; } = new();
    }

    private sealed class DataDebuggerPreviewDto
    {
        public DataDebuggerGridDto Grid { get; set; }

        public DataDebuggerGridDto VariablesGrid { get; set; }

        public string ScriptContent { get; set; }

        public List<DataDebuggerScriptParamDto> ScriptParameters { get; set; }

        public string AverageLoadTime { get; set; }

        public string LastLoadTime { get; set; }

        public string LastReloadTime { get; set; }

        public int? RowsCount { get; set; }

        public List<LogEntry> Errors { get; set; }
    }

    private sealed class DataDebuggerGridDto
    {
        public List<DataDebuggerGridColumnDto> Columns { get; set; } = new();

        public List<List<string>> Rows { get; set; } = new();
    }

    private sealed class DataDebuggerGridColumnDto
    {
        public string Name { get; set; } = string.Empty;

        public string TypeName { get; set; } = "System.String";
    }

    private sealed class DataDebuggerScriptParamDto
    {
        public string ParameterName { get; set; } = string.Empty;

        public string ParameterType { get; set; } = string.Empty;
    }

    #endregion

    private bool _isDetached;
    private ObservableCollection<DataDebuggerTreeViewNodeItem> _dataExplorerItems;

    private const int MaxPreviewRows = 100;
    private const int MaxErrorEntries = 200;

    /// <summary>Synthetic script name under which the script debugger records and filters its own errors.</summary>
    public const string ScriptDebuggerScriptName = "UserEnteredScript";

    /// <summary>
    /// The list of all DataExplorerItems
    /// </summary>
    public ObservableCollection<DataDebuggerTreeViewNodeItem> DataExplorerItems
    {
        get => _dataExplorerItems;
        set
        {
            // The change event is raised only when a different collection is assigned.
            if (Equals(value, _dataExplorerItems))
                return;
            _dataExplorerItems = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets the Debugger-Panel visibility.
    /// </summary>
    /// <value>
    /// The Debugger-Panel visibility.
    /// </value>
    public Visibility DataDebuggerPanelVisibility
    {
        get => _dataDebuggerPanelVisibility;
        set
        {
            _dataDebuggerPanelVisibility = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the debugger panel has been detached into its own window.
    /// </summary>
    public bool IsDetached
    {
        get => _isDetached;
        set
        {
            if (value == _isDetached) return;
            _isDetached = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Builds a hierarchical tree from a list of DataElements.
    /// Each node represents a DataElement and holds its children.
    /// These children are populated based on the source definition(s) of the element,
    /// which can reference one or multiple items in a comma-separated string.
    /// Only the first item is considered.
    /// When no relationship exists, the node remains a standalone root.
    /// </summary>
    /// <param name="elements">The list of DataElement instances to convert into a tree structure.</param>
    /// <returns>
    /// A collection of root <see cref="TreeItem"/> instances, where each node contains its related child nodes.
    /// </returns>
    private static List<TreeItem> BuildElementTree(DataElementCollection elements)
    {
        var all = elements.OfType<ListElement>().ToList();
        // ToDictionary throws on two ListElements with the same name, so element names must be
        // unique here.
        var byName = all.ToDictionary(e => e.Name);

        // element.Name -> parent Name
        var parentByChild = new Dictionary<string, string>();

        // element.Name -> TreeItem
        var nodes = new Dictionary<string, TreeItem>();

        foreach (var el in all)
        {
            nodes[el.Name] = new TreeItem { Element = el };

            if (el is QueryListElement leafElement)
            {
                if (!string.IsNullOrWhiteSpace(leafElement.Definition?.Source))
                {
                    // Only the first comma-separated source counts, so "A, B" makes the element a
                    // child of A. A source that names no ListElement leaves the element as a root.
                    var firstSource = leafElement.Definition.Source.Split(',')[0].Trim();
                    if (byName.ContainsKey(firstSource))
                    {
                        parentByChild[el.Name] = firstSource;
                    }
                }
            }
        }

        // Build tree-structure
        var roots = new List<TreeItem>();
        
        foreach (var (name, node) in nodes)
        {
            if (parentByChild.TryGetValue(name, out var parentName))
            {
                // Every parent name was checked against byName, and nodes holds the same names, so
                // this lookup cannot miss. A cycle between sources, for example A from B and B
                // from A, leaves both out of roots.
                nodes[parentName].Children.Add(node);
            }
            else
            {
                roots.Add(node);
            }
        }

        return roots;
    }
    
    /// <summary>
    /// Converts a <see cref="TreeItem"/> and its entire child hierarchy into a
    /// <see cref="DataDebuggerTreeViewNodeItem"/> structure, recursively setting parent-child relationships.
    /// </summary>
    /// <param name="item">The source tree node to convert and populate.</param>
    /// <param name="parent">Parent node for this item.</param>
    /// <param name="type">Node type of this node.</param>
    /// <returns>The converted <see cref="DataDebuggerTreeViewNodeItem"/> with its fully populated descendants.</returns>
    private static DataDebuggerTreeViewNodeItem ConvertToTreeViewNode(TreeItem item, DataDebuggerTreeViewNodeItem parent, DataDebuggerTreeViewNodeItemTypes type)
    {
        var node = new DataDebuggerTreeViewNodeItem(item.Element.Name, type, item.Element.Name)
        {
            Parent = parent,
            IconName = GetDisplayIcon(item.Element),
            Object = item.Element,
            IsExpanded = true,
            ToolTip = item.Element.Name
        };

        foreach (var childNode in item.Children.Select(child => ConvertToTreeViewNode(child, node, DataDebuggerTreeViewNodeItemTypes.DataElementChild)))
        {
            node.AddNodeSorted(childNode);
        }
        
        return node;
    }

    /// <summary>
    /// Returns the display icon for a given ListElement based on its type.
    /// </summary>
    /// <param name="itemElement">The ListElement instance.</param>
    /// <returns>A string representing the icon name.</returns>
    private static string GetDisplayIcon(ListElement itemElement)
    {
        return itemElement switch
        {
            QueryListElement => "pb_icon_dataflow",
            ObdenixHUBDsListElement => "pb_icon_product_hub",
            _ => "pb_datasource_staticlist"
        };
    }

    /// <summary>
    /// Builds a hierarchical tree structure representing the data elements in the current runtime environment,
    /// which is intended for display in a TreeView control.
    /// The method filters elements based on specific type conditions and structures them into parent-child relationships
    /// for proper visual representation.
    /// </summary>
    /// <returns>
    /// A <see cref="DataDebuggerTreeViewNodeItem"/> instance representing the root node of the constructed tree. Each node is structured to
    /// display the hierarchy of data elements, with their respective properties and child items.
    /// </returns>
    public DataDebuggerTreeViewHiddenRootNodeItem BuildDataExplorerTree()
    {
        var hiddenRoot = new DataDebuggerTreeViewHiddenRootNodeItem("DataExplorer", DataDebuggerTreeViewNodeItemTypes.Root);

        var data = RuntimePage.Current.ViewerEngine.Obdenix.Data;

        var roots = BuildElementTree(data.Elements);

        // exclude pure variables for now
        var elementsToExclude = roots.Where(p => p.Element is not ReloadableListElement).ToList();

        var variables = data.Elements
            .Where(p => p is VariableDataElement<double> or VariableDataElement<string> or VariableDataElement<bool>)
            .ToList();

        foreach (var rootElementsToRemove in elementsToExclude)
        {
            roots.Remove(rootElementsToRemove);
        }

        var dataRoot = new DataDebuggerTreeViewRootNodeItem("Data", DataDebuggerTreeViewNodeItemTypes.DataRoot)
        {
            Parent = hiddenRoot,
            ToolTip = null,
            IsFirstItem = true,
            ActionIconName = null
        };
        
        var variablesRoot = new DataDebuggerTreeViewRootNodeItem("Variables", DataDebuggerTreeViewNodeItemTypes.VariablesRoot)
        {
            Parent = hiddenRoot,
            ToolTip = null,
            IsFirstItem = false,
            ActionIconName = null
        };
        
        var scriptsRoot = new DataDebuggerTreeViewRootNodeItem("Scripts", DataDebuggerTreeViewNodeItemTypes.ConfigurationRoot)
        {
            Parent = hiddenRoot,
            ToolTip = null,
            IsFirstItem = false,
            ActionIconName = null
        };

        foreach (var rootNodeItem in roots.Select(item => ConvertToTreeViewNode(item, dataRoot, DataDebuggerTreeViewNodeItemTypes.DataElement)))
        {
            dataRoot.AddNodeSorted(rootNodeItem);
        }
        
        foreach (var rootNodeItem in elementsToExclude.Select(item => ConvertToTreeViewNode(item, variablesRoot, DataDebuggerTreeViewNodeItemTypes.DataVariableElement)))
        {
            variablesRoot.AddNodeSorted(rootNodeItem);
        }

        var allVariables = new DataDebuggerTreeViewNodeItem("Variables", DataDebuggerTreeViewNodeItemTypes.DataVariableList)
        {
            Parent = variablesRoot,
            IconName = "pb_icon_variable",
            Object = variables,
            IsExpanded = true,
            ToolTip = "Variables"
        };
        
        // The combined variables node goes first so it keeps index 0 under the Variables root.
        // This puts it ahead of the sorted element nodes, and its id is "1.0".
        variablesRoot.Children.Insert(0, allVariables);

        var functions = RuntimePage.Current.ViewerEngine.Obdenix.FunctionScriptCollection
            .Where(p => p.IsUserVisible).ToList().OrderBy(p => p.Name);

        var timers = RuntimePage.Current.ViewerEngine.Obdenix.Timers
            .OrderBy(p => p.Name);

        // An element with several events yields one pair per event. The pairs are ordered by
        // element name only, so events of one element keep their original order.
        var events = RuntimePage.Current.ViewerEngine.Obdenix.Data.Elements
            .Where(p => p.Events?.Any() == true)
            .SelectMany(p => p.Events.Select(ev => (p.Name, ev)))
            .OrderBy(p => p.Item1)
            .ToList();

        foreach (var nodeItem in timers.Select(timer => new DataDebuggerTreeViewNodeItem(timer.Name, DataDebuggerTreeViewNodeItemTypes.Timer, timer.Name)
        {
            Parent = scriptsRoot,
            IconName = "pb_icon_timer",
            ActionIconName = "pb_icon_play",
            ToolTip = timer.Name,
            Object = timer,
            IsExpanded = false
        }))
        {
            scriptsRoot.Children.Add(nodeItem);
        }

        foreach (var nodeItem in functions.Select(func => new DataDebuggerTreeViewNodeItem(func.Name, DataDebuggerTreeViewNodeItemTypes.Function, func.Name)
        {
            Parent = scriptsRoot,
            IconName = "pb_icon_function",
            ActionIconName = "pb_icon_play",
            ToolTip = func.Name,
            Object = func,
            IsExpanded = false
        }))
        {
            scriptsRoot.Children.Add(nodeItem);
        }

        foreach (var (name, ev) in events)
        {
            var nodeItem = new DataDebuggerTreeViewNodeItem(name, DataDebuggerTreeViewNodeItemTypes.DataEvent, name)
            {
                Parent = scriptsRoot,
                IconName = "pb_icon_synchronize",
                ActionIconName = "pb_icon_play",
                ToolTip = name,
                Object = ev,
                IsExpanded = false
            };
            scriptsRoot.Children.Add(nodeItem);
        }
        
        // Add combined roots to this objects DataExplorerItems holder
        hiddenRoot.Children.Add(dataRoot);
        hiddenRoot.Children.Add(variablesRoot);
        hiddenRoot.Children.Add(scriptsRoot);

        return hiddenRoot;
    }
    
    /// <summary>
    /// Rebuilds the DataExplorerItems by creating a new tree structure.
    /// </summary>
    public void CreateDataExplorerItems()
    {
        // The collection is replaced, not mutated, which raises one property change for the whole
        // tree.
        DataExplorerItems = new ObservableCollection<DataDebuggerTreeViewNodeItem> { BuildDataExplorerTree() };
    }

    #region Serialization

    /// <summary>
    /// Serializes the current node tree into JSON.
    /// </summary>
    public string SerializeDataExplorerTree()
    {
        var dto = ToCaptureDto(BuildDataExplorerTree(), string.Empty);
        return JsonSerializer.Serialize(dto, new JsonSerializerOptions { WriteIndented = false });
    }

    /// <summary>
    /// Serializes the preview properties of a node;
    /// "null" when the id doesn't resolve to a node.
    /// </summary>
    public string SerializeNodePreview(string id, string name, string type)
    {
        // The tree is rebuilt on every request, so an id is only a position in the current tree.
        // If elements were added or removed since the tree was sent, the same id can land on a
        // different node. Checking the name and type guards against acting on the wrong node.
        var root = BuildDataExplorerTree();
        var node = ResolveNode(root, id);
        if (node == null || node.Name != name || node.Type.ToString() != type)
            return "null";

        // The preview view model is disposable, so it is scoped to this call after its values are
        // copied into the DTO.
        using var vm = new DataDebuggerPreviewViewModel();
        vm.SetSelectedItem(node);
        var dto = BuildPreviewDto(node.Type, vm);
        dto.Errors = BuildNodeErrors(node);
        return JsonSerializer.Serialize(dto, new JsonSerializerOptions { WriteIndented = false });
    }

    /// <summary>
    /// Executes an action (play/reload) and returns the updated preview.
    /// </summary>
    public async Task<string> SerializeNodeActionAsync(string id, string name, string type, IReadOnlyList<string> functionArgs)
    {
        // This uses the same rebuild-and-verify step as the preview, so a stale id can never run
        // or reload an unrelated node. On a mismatch it returns the JSON literal "null" and no
        // action is run.
        var root = BuildDataExplorerTree();
        var node = ResolveNode(root, id);
        if (node == null || node.Name != name || node.Type.ToString() != type)
            return "null";

        // The continuation stays on the captured context because the preview view model and the
        // DataTable reads below are built after the action. The ConfigureAwait(false) calls inside
        // PerformActionAsync only affect its own awaits.
        await PerformActionAsync(node, functionArgs).ConfigureAwait(true);

        using var vm = new DataDebuggerPreviewViewModel();
        vm.SetSelectedItem(node);
        var dto = BuildPreviewDto(node.Type, vm);
        dto.Errors = BuildNodeErrors(node);
        return JsonSerializer.Serialize(dto, new JsonSerializerOptions { WriteIndented = false });
    }

    /// <summary>
    /// Collects the recent ERROR/TRACE log entries of a function or dataflow node.
    /// Function nodes match on the script function name, dataflow nodes on the
    /// dataflow name (LogEntry.ErrorDetails holds it in its parameters).
    /// </summary>
    private static List<LogEntry> BuildNodeErrors(DataDebuggerTreeViewNodeItem node)
    {
        string expectedFunction = null;
        string expectedDataFlow = null;

        switch (node.Type)
        {
            case DataDebuggerTreeViewNodeItemTypes.Timer:
                if (node.Object is Timer timer)
                    expectedFunction = timer.ScriptFuncName;
                break;

            case DataDebuggerTreeViewNodeItemTypes.Function:
                if (node.Object is FunctionScript func)
                    expectedFunction = func.Name;
                break;

            case DataDebuggerTreeViewNodeItemTypes.DataEvent:
                if (node.Object is Event ev)
                    expectedFunction = ev.ScriptFuncName;
                break;

            case DataDebuggerTreeViewNodeItemTypes.DataElementChild:
                if (node.Object is QueryListElement dataFlow)
                    expectedDataFlow = dataFlow.Name;
                break;
        }

        // Data elements at root level, variable nodes and root nodes get an empty list, not null.
        // Only nested dataflows (DataElementChild) match by flow name.
        if (string.IsNullOrWhiteSpace(expectedFunction) && string.IsNullOrWhiteSpace(expectedDataFlow))
            return new List<LogEntry>();

        var matched = new List<LogEntry>();

        // GetRecentEntries are all in order from oldest ->hence iteration from back is used
        var entries = Log.GetRecentEntries();

        // The scan walks from the newest entry backwards and stops after MaxErrorEntries matches.
        // The result is therefore newest first, and older matches beyond 200 are dropped.
        for (var i = entries.Count - 1; i >= 0 && matched.Count < MaxErrorEntries; i--)
        {
            var log = entries[i];

            // Only ERROR and TRACE entries with error parameters are considered. This also makes
            // the ErrorParameters dereferences below non-null.
            var isMatched = log.Level is LogLevel.Error or LogLevel.Trace &&
                log.ErrorDetails?.ErrorParameters != null;

            if (isMatched)
            {
                var functionMatched = !string.IsNullOrWhiteSpace(expectedFunction) &&
                    log.ErrorDetails.ErrorParameters.TryGetValue("FunctionName", out var functionName) &&
                    functionName is string sFunctionName && expectedFunction == sFunctionName;


                var isFlowMatched = !string.IsNullOrWhiteSpace(expectedDataFlow) &&
                    log.ErrorDetails.ErrorParameters.TryGetValue("DataFlowName", out var flowName) &&
                    flowName is string sFlowName && expectedDataFlow == sFlowName;

                if (functionMatched || isFlowMatched)
                {
                    matched.Add(ProjectError(log));
                }
            }
        }

        return matched;
    }
    /// <summary>
    /// Serializes the script debugger's own errors (recorded under the synthetic
    /// <see cref="ScriptDebuggerScriptName"/> name, i.e. from <paramref name="since"/>
    /// of the run on) for the script-debugger panel.
    /// </summary>
    public static string SerializeScriptDebuggerErrors(DateTime since)
    {
        var dto = new DataDebuggerPreviewDto { Errors = BuildScriptErrors(ScriptDebuggerScriptName, since) };
        return JsonSerializer.Serialize(dto, new JsonSerializerOptions { WriteIndented = false });
    }

    /// <summary>
    /// ERROR and TRACE log entries of the runtime session since <paramref name="since"/>
    /// whose LogEntry.ErrorDetails carries the given script name.
    /// </summary>
    private static List<LogEntry> BuildScriptErrors(string name, DateTime since)
    {
        var errors = new List<LogEntry>();
        var entries = Log.GetRecentEntries();

        for (var i = entries.Count - 1; i >= 0 && errors.Count < MaxErrorEntries; i--)
        {
            var log = entries[i];
            if (log.Level is not (LogLevel.Error or LogLevel.Trace))
                continue;
            // Entries created before the given run start are skipped. With DateTime.MinValue every
            // retained entry qualifies.
            if (log.Created < since)
                continue;
            if (log.ErrorDetails?.Name != name)
                continue;

            errors.Add(ProjectError(log));
        }

        return errors;
    }

    /// <summary>
    /// This is a copy for display: LogSource is forced to User and Message takes the combined
    /// message. The log's own entry is left unchanged.
    /// </summary>
    private static LogEntry ProjectError(LogEntry log)
        => new LogEntry
        {
            Created = log.Created,
            Level = log.Level,
            LogSource = LogSource.User,
            Message = log.CombinedMessage,
            ErrorDetails = log.ErrorDetails
        };

    #endregion

    #region Actions (play / reload)

    /// <summary>
    /// Executes the action of a node (play/reload).
    /// </summary>
    private static async Task PerformActionAsync(DataDebuggerTreeViewNodeItem node, IReadOnlyList<string> functionArgs)
    {
        switch (node.Type)
        {
            case DataDebuggerTreeViewNodeItemTypes.Timer:
                if (node.Object is Timer timer)
                    await ScriptHelper.EvalFuncAsync(timer.ScriptFuncName, new TimerContextUserData(new TimerContext(timer.Name, timer.CurrentRunCount))).ConfigureAwait(false);
                break;

            case DataDebuggerTreeViewNodeItemTypes.DataEvent:
                if (node.Object is Event evt)
                    await ScriptHelper.EvalFuncAsync(evt.ScriptFuncName).ConfigureAwait(false);
                break;

            case DataDebuggerTreeViewNodeItemTypes.Function:
                if (node.Object is FunctionScript func)
                    await ScriptHelper.EvalFuncAsync(func.Name, BuildFunctionArgs(func, functionArgs)).ConfigureAwait(false);
                break;

            case DataDebuggerTreeViewNodeItemTypes.DataElement:
            case DataDebuggerTreeViewNodeItemTypes.DataElementChild:
            case DataDebuggerTreeViewNodeItemTypes.DataVariableElement:
                // Only reloadable elements are reloaded; other elements do nothing.
                if (node.Object is ReloadableListElement element)
                    await element.ReloadAsync().ConfigureAwait(false);
                break;
        }
    }

    /// <summary>
    /// Builds the function call arguments in the declared parameter order, converting
    /// the raw input strings to the declared type.
    /// </summary>
    private static object[] BuildFunctionArgs(FunctionScript func, IReadOnlyList<string> functionArgs)
    {
        // Arguments are matched to parameters by position. Missing input becomes null, which
        // ConvertFunctionArg turns into a default, and extra inputs are ignored.
        return func.Parameters.Select((p, i) =>
            ConvertFunctionArg(functionArgs != null && i < functionArgs.Count ? functionArgs[i] : null, p.ParameterType)).ToArray();
    }

    private static object ConvertFunctionArg(string raw, FunctionScriptParameterType parameterType)
    {
        switch (parameterType)
        {
            case FunctionScriptParameterType.Number:
                // Numbers are parsed invariantly, so "1.5" works and "1,5" does not. Text that
                // fails to parse becomes 0 instead of raising an error.
                return double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0d;
            case FunctionScriptParameterType.Boolean:
                // Unparseable or null text becomes false. bool.TryParse accepts "true" and "True"
                // but not "1".
                return bool.TryParse(raw, out var b) && b;
            default:
                // Any other parameter type is passed as the raw string, with null becoming the
                // empty string.
                return raw ?? string.Empty;
        }
    }

    #endregion

    /// <summary>
    /// Resolves a node by its id path (for example "0.3.1" -> children of child 0 -> child 3 -> child 1).
    /// </summary>
    private static DataDebuggerTreeViewNodeItem ResolveNode(DataDebuggerTreeViewNodeItem root, string id)
    {
        if (string.IsNullOrEmpty(id)) return null;
        var node = root;
        // The id is a dot-separated list of child indexes taken from the hidden root, so "0" is
        // the Data root and "1.0" is the Variables list node. An empty id would otherwise resolve
        // to the hidden root itself, so it is rejected. A non-numeric, negative or out-of-range
        // part also yields null instead of throwing.
        foreach (var part in id.Split('.'))
        {
            if (!int.TryParse(part, out var index) || index < 0 || index >= node.Children.Count)
                return null;
            if (node.Children[index] is not DataDebuggerTreeViewNodeItem child)
                return null;
            node = child;
        }
        return node;
    }

    /// <summary>
    /// Tree model as DTO including the path id used for the button action round trip.
    /// </summary>
    private static DataDebuggerTreeNodeDto ToCaptureDto(DataDebuggerTreeViewNodeItem node, string id)
    {
        var dto = new DataDebuggerTreeNodeDto
        {
            Id = id,
            Name = node.Name,
            Type = node.Type.ToString(),
            IconName = node.IconName,
            ActionIconName = node.ActionIconName,
            IsExpanded = node.IsExpanded,
            IsFirstItem = node is DataDebuggerTreeViewRootNodeItem { IsFirstItem: true }
        };

        // The index advances for every child, including any that are not
        // DataDebuggerTreeViewNodeItem. This keeps ids aligned with the raw Children positions
        // that ResolveNode indexes into.
        var index = 0;
        foreach (var child in node.Children)
        {
            if (child is DataDebuggerTreeViewNodeItem childNode)
            {
                // Top-level children get a bare index such as "2", and deeper nodes append to the
                // parent's id, for example "2" then "2.5". The hidden root keeps the empty id,
                // which ResolveNode refuses.
                var childId = string.IsNullOrEmpty(id) ? index.ToString(CultureInfo.InvariantCulture) : $"{id}.{index.ToString(CultureInfo.InvariantCulture)}";
                dto.Children.Add(ToCaptureDto(childNode, childId));
            }
            index++;
        }

        return dto;
    }

    /// <summary>
    /// Preview model for the currently selected node
    /// </summary>
    private static DataDebuggerPreviewDto BuildPreviewDto(DataDebuggerTreeViewNodeItemTypes type, DataDebuggerPreviewViewModel vm)
    {
        switch (type)
        {
            case DataDebuggerTreeViewNodeItemTypes.DataElement:
            case DataDebuggerTreeViewNodeItemTypes.DataElementChild:
            case DataDebuggerTreeViewNodeItemTypes.DataVariableElement:
                return new DataDebuggerPreviewDto
                {
                    Grid = CaptureGrid(vm.GridDataTable),
                    AverageLoadTime = vm.AverageLoadTime?.ToString(),
                    LastLoadTime = vm.LastLoadTime?.ToString(),
                    LastReloadTime = vm.LastReloadTime?.ToString(),
                    RowsCount = vm.RowsCount
                };

            case DataDebuggerTreeViewNodeItemTypes.DataVariableList:
                return new DataDebuggerPreviewDto
                {
                    VariablesGrid = CaptureGrid(vm.VariablesGridDataTable)
                };

            case DataDebuggerTreeViewNodeItemTypes.Timer:
            case DataDebuggerTreeViewNodeItemTypes.Function:
            case DataDebuggerTreeViewNodeItemTypes.DataEvent:
                return new DataDebuggerPreviewDto
                {
                    ScriptContent = vm.ScriptContent,
                    AverageLoadTime = vm.AverageLoadTime?.ToString(),
                    LastLoadTime = vm.LastLoadTime?.ToString(),
                    LastReloadTime = vm.LastReloadTime?.ToString(),
                    ScriptParameters = type == DataDebuggerTreeViewNodeItemTypes.Function
                        ? vm.ScriptParameters?.Select(p => new DataDebuggerScriptParamDto
                        {
                            ParameterName = p.ParameterName,
                            ParameterType = p.ParameterType.ToString()
                        }).ToList()
                        : null
                };

            default:
                return new DataDebuggerPreviewDto();
        }
    }

    /// <summary>
    /// Serializes a DataTable for the grid (strings only,
    /// values in invariant format, capped at MaxPreviewRows).
    /// </summary>
    private static DataDebuggerGridDto CaptureGrid(DataTable table)
    {
        // A missing table gives a null grid instead of an empty one.
        if (table == null) return null;

        var dto = new DataDebuggerGridDto();
        foreach (DataColumn column in table.Columns)
        {
            dto.Columns.Add(new DataDebuggerGridColumnDto
            {
                Name = column.ColumnName,
                TypeName = column.DataType?.FullName ?? typeof(string).FullName
            });
        }

        // Rows are capped at MaxPreviewRows, so a 5000-row table sends 100 rows while RowsCount
        // still reports the full count.
        var rows = Math.Min(table.Rows.Count, MaxPreviewRows);
        for (var r = 0; r < rows; r++)
        {
            var row = table.Rows[r];
            var cells = new List<string>(dto.Columns.Count);
            foreach (DataColumn column in table.Columns)
            {
                var value = row[column];
                // DBNull and null both serialize as JSON null. Every other value becomes an
                // invariant string, so 1.5 is sent as "1.5" under any UI culture.
                cells.Add(value == null || value == DBNull.Value
                    ? null
                    : Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            dto.Rows.Add(cells);
        }

        return dto;
    }

    // notify the data binding system of the changes made to an object-property.
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    private Visibility _dataDebuggerPanelVisibility = Visibility.Collapsed;

    // Create the OnPropertyChanged method to raise the event
    // The calling member's name will be used as the parameter.
    private void OnPropertyChanged([CallerMemberName] string name = null)
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
    }
}
