using System.Data;
using System.Globalization;
using System.Text.Json;
using Obdenix.Common.Logging;
using Obdenix.Runtime.Scripting;
using Log = Obdenix.Common.Logging.Log;

namespace Obdenix.Runtime.Web.Core;

/// <summary>
/// Data source debugger backend: serializes the board runtime's data explorer tree and
/// element previews (columns, rows, script content, statistics and errors) as JSON for the
/// web UI, and executes debugger actions (script execution, list reload).
///
/// Nodes are addressed by a dotted path of child indices through the tree, e.g. "1.0.2.0".
///
/// All runtime data is read on the runtime's data thread, so every read/write funnels
/// through a synchronous dispatcher round-trip when a dispatcher is available.
/// </summary>
internal static class WebDataDebugger
{
    /// <summary>Maximum number of preview rows that are serialized.</summary>
    private const int MaxPreviewRows = 100;

    /// <summary>Maximum number of error entries returned for an error list.</summary>
    private const int MaxErrorEntries = 200;

    /// <summary>Name of script executions triggered directly from the web UI.</summary>
    public const string ScriptDebuggerScriptName = "UserEnteredScript";

    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        WriteIndented = false
    };

    /// <summary>Builds the debugger tree and serializes it.</summary>
    public static string SerializeDataExplorerTree(BoardRuntime runtime)
        => OnDataThread(() => JsonSerializer.Serialize(ToCaptureDto(BuildTree(runtime), string.Empty), _jsonOptions));

    /// <summary>
    /// Returns the preview for a tree node as JSON, identified by its dotted backend id.
    /// The node's name and type are verified against the freshly built tree; the preview is
    /// "null" if they no longer match (deleted, renamed or reordered element).
    /// </summary>
    public static string SerializeNodePreview(BoardRuntime runtime, string id, string name, string type)
        => OnDataThread(() =>
        {
            // The tree is rebuilt on every request and ids are positional, so an id can point at a
            // different node once elements are added, removed or renamed. The name and type check
            // rejects such a shifted id instead of previewing the wrong element.
            Node? node = ResolveNode(BuildTree(runtime), id);
            return node != null && node.Name == name && node.Type == type
                ? JsonSerializer.Serialize(BuildPreviewDto(node), _jsonOptions)
                : "null";
        });

    /// <summary>Executes a debugger action, then rebuilds the tree on the data thread and serializes the refreshed preview.</summary>
    public static async Task<string> SerializeNodeActionAsync(BoardRuntime runtime, string id, string name, string type, IReadOnlyList<string> functionArgs)
    {
        // Only the lookup runs on the data thread. The action is awaited outside the dispatcher
        // round-trip, so the dispatcher is not held while a script or reload runs.
        Node? node = OnDataThread(() =>
        {
            Node? resolved = ResolveNode(BuildTree(runtime), id);
            return resolved != null && resolved.Name == name && resolved.Type == type ? resolved : null;
        });
        if (node is null)
        {
            return "null";
        }

        // The node found before the action is used here, even if the tree changes while the action
        // runs.
        await PerformActionAsync(runtime, node, functionArgs).ConfigureAwait(false);
        // The preview resolves the id again against a fresh tree. If the action added, removed or
        // renamed elements, this can return "null" even though the action ran.
        return SerializeNodePreview(runtime, id, name, type);
    }

    /// <summary>Returns the errors of the web UI script execution for the debugger's error list, as JSON.</summary>
    public static string SerializeScriptDebuggerErrors(DateTime since)
    {
        // Only Errors is set. All other preview fields serialize as null.
        PreviewDto dto = new()
        {
            Errors = BuildScriptErrors(ScriptDebuggerScriptName, since)
        };
        return JsonSerializer.Serialize(dto, _jsonOptions);
    }

    /// <summary>
    /// Without a dispatcher, the read runs directly on the calling thread.
    /// </summary>
    private static TResult OnDataThread<TResult>(Func<TResult> read)
        => RuntimeApplication.Current?.DispatcherManager is { } dispatcherManager
            ? dispatcherManager.Run(read)
            : read();

    // === Tree model ===

    private sealed class Node(string name, string type)
    {
        public List<Node> Children { get; } = [];

        public string Name { get; } = name;

        public string Type { get; } = type;

        public string? IconName { get; set; }

        public string? ActionIconName { get; set; }

        public bool IsExpanded { get; set; }

        public bool IsFirstItem { get; set; }

        public object? Object { get; set; }

        public string? ScriptFunctionName { get; set; }

        /// <summary>
        /// Inserts before the first child whose name sorts after the new item, using the invariant
        /// culture. Equal names keep their insertion order, and the list stays sorted only if every
        /// child is added this way.
        /// </summary>
        public void AddSorted(Node item)
        {
            int index = 0;
            foreach (Node child in Children)
            {
                if (string.Compare(child.Name, item.Name, StringComparison.InvariantCulture) > 0)
                {
                    break;
                }

                index++;
            }

            Children.Insert(index, item);
        }
    }

    private sealed class TreeItem
    {
        public ListElement? Element
        {
            get; set;
        }

        public List<TreeItem> Children { get; } = [];
    }

    /// <summary>Tree with backend ids, serialized for the debugger.</summary>
    private sealed class TreeNodeDto
    {
        public string Id { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string Type { get; set; } = string.Empty;

        public string? IconName { get; set; }

        public string? ActionIconName { get; set; }

        public bool IsExpanded { get; set; }

        public bool IsFirstItem { get; set; }

        public List<TreeNodeDto> Children { get; set; } = [];
    }

    /// <summary>
    /// Preview for a node: variables grid, data grid, script content, script parameters and statistics
    /// (all optional). Errors are included in every response as a uniform contract.
    /// </summary>
    private sealed class PreviewDto
    {
        public GridDto? Grid { get; set; }

        public GridDto? VariablesGrid { get; set; }

        public string? ScriptContent { get; set; }

        public List<ScriptParamDto>? ScriptParameters { get; set; }

        public string? AverageLoadTime { get; set; }

        public string? LastLoadTime { get; set; }

        public string? LastReloadTime { get; set; }

        public int? RowsCount { get; set; }

        public List<LogEntry>? Errors { get; set; }
    }

    /// <summary>DataTable in a flat form with all values as text.</summary>
    private sealed class GridDto
    {
        public List<GridColumnDto> Columns { get; set; } = [];

        public List<List<string?>> Rows { get; set; } = [];
    }

    private sealed class GridColumnDto
    {
        public string Name { get; set; } = string.Empty;

        public string TypeName { get; set; } = typeof(string).FullName!;
    }

    private sealed class ScriptParamDto
    {
        public string ParameterName { get; set; } = string.Empty;

        public string ParameterType { get; set; } = string.Empty;
    }

    private static Node BuildTree(BoardRuntime runtime)
    {
        Node root = new("DataExplorer", "Root");

        if (RuntimeApplication.Current?.Data is not { } data)
        {
            return root;
        }

        // First build a tree of elements which contains all parents and all children lists.
        List<TreeItem> elementTree = BuildElementTree(data.Elements);

        // Find all parents that are not reloadable: they are shown as variable lists.
        List<TreeItem> nonSharedParents = elementTree.Where(item => item.Element is not ReloadableListElement).ToList();
        // Only number, string and boolean variables are listed. Other DataElement types never
        // appear in the Variables node.
        List<DataElement> variables = data.Elements.Where(element => element is VariableDataElement<double> or VariableDataElement<string> or VariableDataElement<bool>).ToList();

        // The remaining top-level items form the data source list.
        foreach (TreeItem nonSharedParent in nonSharedParents)
        {
            // After this loop, elementTree holds only reloadable top-level lists, which become the
            // data sources.
            elementTree.Remove(nonSharedParent);
        }

        // Data root: DataSourceList + DataFlowList.
        Node dataRoot = new("Data", "DataRoot") { IsFirstItem = true };
        // Variable root: Variables + VariableList.
        Node variableRoot = new("Variables", "VariableRoot");
        // Script root: timers, functions and reloads.
        Node scriptRoot = new("Scripts", "ScriptRoot");

        foreach (TreeItem parentItem in elementTree)
        {
            dataRoot.AddSorted(ToNode(parentItem, "DataSource"));
        }

        foreach (TreeItem parentItem in nonSharedParents)
        {
            variableRoot.AddSorted(ToNode(parentItem, "VariableList"));
        }

        // Inserted at index 0 after the sorted lists, so the Variables node always has id "1.0"
        // and pushes every variable list down by one.
        variableRoot.Children.Insert(0, new Node("Variables", "Variables") { IconName = "pb_icon_variable", Object = variables, IsExpanded = true });

        // Timers, then functions, then reloads, each group ordered by name. Changing this order
        // changes every script node id.
        foreach (WebTimer timer in runtime.Timers.OrderBy(t => t.Name))
        {
            scriptRoot.Children.Add(new Node(timer.Name, "ScriptTimer")
            {
                IconName = "pb_icon_timer",
                ActionIconName = "pb_icon_play",
                Object = timer,
                ScriptFunctionName = runtime.GetScriptFunctionName("timer_" + timer.Name)
            });
        }

        // User visible functions, and reloads with their function name.
        IEnumerable<FunctionScript> functionScripts = runtime.FunctionScripts?.Where(function => function.IsUserVisible).OrderBy(function => function.Name) ?? Enumerable.Empty<FunctionScript>();
        // One entry per event, so an element with several events yields several ScriptReload nodes
        // with the same name. Their relative order follows the element's event order.
        List<(string DataElementName, Event ReloadEvent)> reloadEntries = data.Elements
            .Where(element => element.Events?.Any() == true)
            .SelectMany(element => element.Events.Select(reloadEvent => (DataElementName: element.Name, ReloadEvent: reloadEvent))).OrderBy(entry => entry.DataElementName)
            .ToList();

        foreach (FunctionScript function in functionScripts)
        {
            scriptRoot.Children.Add(new Node(function.Name, "ScriptFunction")
            {
                IconName = "pb_icon_function",
                ActionIconName = "pb_icon_play",
                Object = function,
                ScriptFunctionName = function.Name
            });
        }

        foreach ((string elementName, Event reloadEvent) in reloadEntries)
        {
            scriptRoot.Children.Add(new Node(elementName, "ScriptReload")
            {
                IconName = "pb_icon_synchronize",
                ActionIconName = "pb_icon_play",
                Object = reloadEvent,
                ScriptFunctionName = reloadEvent.ScriptFuncName
            });
        }

        // Root child order fixes the first id segment: "0" data, "1" variables, "2" scripts. The
        // web UI addresses nodes by these positions.
        root.Children.Add(dataRoot);
        root.Children.Add(variableRoot);
        root.Children.Add(scriptRoot);

        return root;
    }

    private static List<TreeItem> BuildElementTree(DataElementCollection elements)
    {
        List<ListElement> listElements = elements.OfType<ListElement>().ToList();
        // ToDictionary throws on duplicate element names, which fails the whole tree build.
        Dictionary<string, ListElement> listElementsByName = listElements.ToDictionary(element => element.Name);

        // Assignment of a child to its parent based on its source.
        Dictionary<string, string> childParentMappings = new();
        Dictionary<string, TreeItem> lookup = new();

        // Tree item for every list element.
        foreach (ListElement listElement in listElements)
        {
            lookup[listElement.Name] = new TreeItem { Element = listElement };
            if (listElement is QueryListElement queryElement)
            {
                if (!string.IsNullOrWhiteSpace(queryElement.Definition?.Source))
                {
                    // Only the first comma-separated token of the source names the parent. For
                    // example, a source of "Sales, Region" makes "Sales" the parent.
                    string sourceStart = queryElement.Definition.Source.Split(',')[0].Trim();
                    // A source that is not a list element leaves the query as a top-level item.
                    if (listElementsByName.ContainsKey(sourceStart))
                    {
                        childParentMappings[listElement.Name] = sourceStart;
                    }
                }
            }
        }

        List<TreeItem> treeItems = [];
        // Enumeration follows dictionary order. Both levels are re-sorted later by AddSorted, so
        // this order does not reach the ids.
        foreach ((string elementName, TreeItem treeItem) in lookup)
        {
            if (childParentMappings.TryGetValue(elementName, out string? parentName))
            {
                // The parent is always present in lookup, because the mapping was only recorded
                // for names found in listElementsByName.
                lookup[parentName].Children.Add(treeItem);
            }
            else
            {
                treeItems.Add(treeItem);
            }
        }

        return treeItems;
    }

    /// <summary>Creates the datasource node (recursively with children datasources) from a tree item.</summary>
    private static Node ToNode(TreeItem item, string type)
    {
        // Element is always set here, since BuildElementTree creates every TreeItem with an
        // element.
        Node node = new(item.Element!.Name, type)
        {
            IconName = item.Element is QueryListElement
                ? "pb_icon_dataflow"
                : item.Element is ObdenixHUBDsListElement
                    ? "pb_icon_product_hub"
                    : "pb_datasource_staticlist",
            Object = item.Element,
            IsExpanded = true
        };

        // Children become DataFlow nodes at any depth, so only top-level items keep the type
        // passed in.
        foreach (TreeItem child in item.Children)
        {
            node.AddSorted(ToNode(child, "DataFlow"));
        }

        return node;
    }

    /// <summary>
    /// Resolves a dotted backend node id (e.g. "1.0.2.0"; one child index per level) to its node.
    /// Returns null if the id is empty or malformed, or the tree changed since the id was handed out.
    /// </summary>
    private static Node? ResolveNode(Node root, string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        Node node = root;
        foreach (string segment in id.Split('.'))
        {
            // A non-numeric, negative or out-of-range segment fails the whole lookup. An empty
            // segment, as in "1..2", also fails to parse.
            if (!int.TryParse(segment, out int index) || index < 0 || index >= node.Children.Count)
            {
                return null;
            }
            node = node.Children[index];
        }

        return node;
    }

    private static TreeNodeDto ToCaptureDto(Node node, string id)
    {
        TreeNodeDto dto = new()
        {
            Id = id,
            Name = node.Name,
            Type = node.Type,
            IconName = node.IconName,
            ActionIconName = node.ActionIconName,
            IsExpanded = node.IsExpanded,
            IsFirstItem = node.IsFirstItem
        };

        for (int i = 0; i < node.Children.Count; i++)
        {
            // The root carries an empty id, so its children get "0", "1", "2" with no leading dot.
            string childId = string.IsNullOrEmpty(id) ? i.ToString(CultureInfo.InvariantCulture) : id + "." + i.ToString(CultureInfo.InvariantCulture);
            dto.Children.Add(ToCaptureDto(node.Children[i], childId));
        }

        return dto;
    }

    private static PreviewDto BuildPreviewDto(Node node)
    {
        PreviewDto dto = new();

        switch (node.Type)
        {
            case "Variables":
                // A Variables node whose Object is not a List<DataElement> produces a null grid.
                dto.VariablesGrid = CaptureGrid(BuildVariablesTable(node.Object as List<DataElement>));
                break;

            case "DataSource":
            case "DataFlow":
            case "VariableList":
                if (node.Object is ListElement listElement)
                {
                    dto.Grid = CaptureGrid(listElement.ToDataTable());
                    // RowsCount is the full item count, while the grid holds at most
                    // MaxPreviewRows rows. The two can differ.
                    dto.RowsCount = listElement.Items?.Count;

                    if (listElement is ReloadableListElement reloadableListElement)
                    {
                        dto.AverageLoadTime = reloadableListElement.AverageLoadTime.ToString();
                        dto.LastLoadTime = reloadableListElement.LastLoadTime.ToString();
                        dto.LastReloadTime = reloadableListElement.LastReloadTime?.ToString();
                    }
                }
                break;

            case "ScriptTimer":
            case "ScriptFunction":
            case "ScriptReload":
                switch (node.Object)
                {
                    case WebTimer timer:
                        dto.ScriptContent = timer.Script;
                        break;

                    case FunctionScript function:
                        dto.ScriptContent = function.ExecutableScript;
                        dto.ScriptParameters = function.Parameters
                            .Select(parameter => new ScriptParamDto { ParameterName = parameter.ParameterName, ParameterType = parameter.ParameterType.ToString() })
                            .ToList();
                        break;

                    case Event reloadEvent:
                        dto.ScriptContent = reloadEvent.Script;
                        break;
                }

                // With no function name, the lookup runs with an empty string.
                FunctionLoadStats? stats = FunctionStatsManager.GetStatsByFunctionName(node.ScriptFunctionName ?? string.Empty);
                dto.AverageLoadTime = stats?.AverageLoadingTime.ToString();
                dto.LastLoadTime = stats?.LastReloadLoadingTime.ToString();
                dto.LastReloadTime = stats?.LastReload.ToString();
                break;
        }

        // Errors are attached for every node type. Nodes with nothing to match get an empty list.
        dto.Errors = BuildNodeErrors(node);
        return dto;
    }

    /// <summary>VariableDataElements with type, name, value and last change for the variables list UI.</summary>
    private static DataTable? BuildVariablesTable(List<DataElement>? variables)
    {
        if (variables == null)
        {
            return null;
        }

        DataTable output = new();
        output.Columns.Add("Type", typeof(string));
        output.Columns.Add("Name", typeof(string));
        output.Columns.Add("Value", typeof(string));
        output.Columns.Add("Last change", typeof(string));

        foreach (DataElement variable in variables)
        {
            string type = variable switch
            {
                ObdenixNumberElement => "Number",
                ObdenixStringElement => "String",
                ObdenixBooleanElement => "Boolean",
                _ => "Unknown"
            };

            // Missing values and change times become empty strings, not null, unlike cells in
            // CaptureGrid.
            output.Rows.Add(type, variable.Name, variable.Value?.ToString() ?? string.Empty, variable.LastChange?.ToString() ?? string.Empty);
        }

        return output;
    }

    /// <summary>
    /// Captures the data grid: column names and types as well as up to MaxPreviewRows rows of
    /// values converted to invariant text; null cells are serialized as null.
    /// </summary>
    private static GridDto? CaptureGrid(DataTable? table)
    {
        if (table == null)
        {
            return null;
        }

        GridDto dto = new();
        foreach (DataColumn column in table.Columns)
        {
            // A column with no data type is reported as string.
            dto.Columns.Add(new GridColumnDto { Name = column.ColumnName, TypeName = column.DataType?.FullName ?? typeof(string).FullName! });
        }

        // Rows beyond MaxPreviewRows are silently dropped, e.g. a 250-row table yields 100 rows.
        int rowCount = Math.Min(table.Rows.Count, MaxPreviewRows);
        for (int r = 0; r < rowCount; r++)
        {
            DataRow row = table.Rows[r];
            List<string?> cells = new(dto.Columns.Count);
            foreach (DataColumn column in table.Columns)
            {
                object value = row[column];
                // Both null and DBNull cells serialize as JSON null. Other values use invariant
                // formatting, so 1.5 is "1.5" in any locale.
                cells.Add(value is null or DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            dto.Rows.Add(cells);
        }

        return dto;
    }

    // === Actions (triggered by the web UI) ===

    /// <summary>
    /// Executes the debugger action for the node: script nodes run their script, list nodes
    /// reload themselves.
    /// </summary>
    private static async Task PerformActionAsync(BoardRuntime runtime, Node node, IReadOnlyList<string> functionArgs)
    {
        switch (node.Type)
        {
            // The when clauses make a type/object mismatch fall through and do nothing.
            case "ScriptTimer" when node.Object is WebTimer timer:
                await runtime.RunScriptActionAsync("timer", timer.Name).ConfigureAwait(false);
                break;

            case "ScriptReload" when node.Object is Event reloadEvent:
                await ScriptHelper.EvalFuncAsync(reloadEvent.ScriptFuncName).ConfigureAwait(false);
                break;

            case "ScriptFunction" when node.Object is FunctionScript function:
                await ScriptHelper.EvalFuncAsync(function.Name, BuildFunctionArgs(function, functionArgs)).ConfigureAwait(false);
                break;

            case "DataSource":
            case "DataFlow":
            case "VariableList":
                // Non-reloadable lists ignore the action. The refreshed preview then shows
                // unchanged data.
                if (node.Object is ReloadableListElement reloadableListElement)
                {
                    await reloadableListElement.ReloadAsync().ConfigureAwait(false);
                }
                break;
        }
    }

    /// <summary>Converts the web UI's string arguments into the declared parameter types (locale-invariant).</summary>
    private static object[] BuildFunctionArgs(FunctionScript function, IReadOnlyList<string> functionArgs)
        => function.Parameters.Select((parameter, index) =>
                ConvertFunctionArg(functionArgs != null && index < functionArgs.Count ? functionArgs[index] : null, parameter.ParameterType))
            .ToArray();

    private static object ConvertFunctionArg(string? raw, FunctionScriptParameterType parameterType)
        => parameterType switch
        {
            FunctionScriptParameterType.Number => double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number : 0d,
            FunctionScriptParameterType.Boolean => bool.TryParse(raw, out bool boolean) && boolean,
            _ => raw ?? string.Empty
        };

    // === Errors ===

    /// <summary>
    /// Lookback-limited search of the recent log entries for error entries of a node:
    /// ScriptReload/ScriptTimer/ScriptFunction → ErrorParameters["FunctionName"] == function name,
    /// DataFlow → ErrorParameters["DataFlowName"] == element name, newest first.
    /// </summary>
    private static List<LogEntry> BuildNodeErrors(Node node)
    {
        string functionName = node.ScriptFunctionName ?? string.Empty;
        // Data flow matching applies only to query lists placed under another list.
        string dataFlowName = node.Type == "DataFlow" && node.Object is QueryListElement queryElement ? queryElement.Name : string.Empty;
        // Nodes with neither a function name nor a data flow name skip the log scan entirely.
        if (string.IsNullOrWhiteSpace(functionName) && string.IsNullOrWhiteSpace(dataFlowName))
        {
            return [];
        }

        List<LogEntry> output = [];
        List<LogEntry> entries = Log.GetRecentEntries();
        // The scan runs from the end of the list to return newest entries first, and stops after
        // MaxErrorEntries matches.
        for (int i = entries.Count - 1; i >= 0 && output.Count < MaxErrorEntries; i--)
        {
            LogEntry entry = entries[i];
            // Only errors and fatals that carry ErrorDetails can match.
            if (entry.Level is LogLevel.Error or LogLevel.Fatal && entry.ErrorDetails != null)
            {
                // When a function name exists it takes precedence, and the data flow name is not
                // checked.
                bool matches = string.IsNullOrWhiteSpace(functionName)
                    ? entry.ErrorDetails.ErrorParameters?.TryGetValue("DataFlowName", out object? dataFlowNameObject) == true && dataFlowNameObject is string dataFlowNameValue && dataFlowName == dataFlowNameValue
                    : entry.ErrorDetails.ErrorParameters?.TryGetValue("FunctionName", out object? functionNameObject) == true && functionNameObject is string functionNameValue && functionName == functionNameValue;
                if (matches)
                {
                    output.Add(ProjectError(entry));
                }
            }
        }

        return output;
    }

    /// <summary>
    /// Lookback-limited search of the recent log entries for error entries of the web
    /// UI script execution (ErrorDetails.Name == name): everything not older than `since` (newest first).
    /// </summary>
    private static List<LogEntry> BuildScriptErrors(string name, DateTime since)
    {
        List<LogEntry> output = [];
        List<LogEntry> entries = Log.GetRecentEntries();
        for (int i = entries.Count - 1; i >= 0 && output.Count < MaxErrorEntries; i--)
        {
            LogEntry entry = entries[i];
            // Entries created before `since` are skipped. Unlike node errors, this matches on
            // ErrorDetails.Name rather than on error parameters.
            if (entry.Level is LogLevel.Error or LogLevel.Fatal && entry.Created >= since && entry.ErrorDetails?.Name == name)
            {
                output.Add(ProjectError(entry));
            }
        }

        return output;
    }

    /// <summary>Copy of a log entry with its combined message and error details for the JSON contract.</summary>
    private static LogEntry ProjectError(LogEntry entry) => new()
    {
        Created = entry.Created,
        Level = entry.Level,
        LogSource = LogSource.Runtime,
        Message = entry.CombinedMessage,
        ErrorDetails = entry.ErrorDetails
    };
}
