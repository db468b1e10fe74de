namespace Obdenix.Controls.DataDebugger;

/// <summary>
/// Numeric values do not follow declaration order, so code that compares or stores values should
/// use the explicit numbers, not positions. The numbers run from 0 to 26 with no gaps; the names
/// other parts use for the same kinds share their values.
/// </summary>
public enum DataDebuggerTreeViewNodeItemTypes
{
    // Base nodes
    Root = 0,
    DataRoot = 1,
    VariableRoot = 4,
    ScriptRoot = 7,
    ScriptFunction = 9,
    ScriptTimer = 8,
    ScriptReload = 10,
    
    // Dynamic nodes
    DataSource = 2,
    Variables = 5,
    DataFlow = 3,
    VariableList = 6,

    // The same node kinds under the names the runtime's debugger panel, preview and log filter
    // use: a node made under one name is read under the other.
    VariablesRoot = VariableRoot,
    ConfigurationRoot = ScriptRoot,
    Function = ScriptFunction,
    PageFunctionNode = ScriptFunction,
    Timer = ScriptTimer,
    ScriptTimerNode = ScriptTimer,
    DataVariableList = Variables,
    DataElement = DataFlow,
    DataflowQueryListElementNode = DataFlow,

    // Further node kinds of the runtime's debugger (events, element children, variables,
    // connections) and of the Designer's box debugger (Node*).
    FunctionEvent = 11,
    DataEvent = FunctionEvent,
    PageEventNode = FunctionEvent,
    DataElementChild = 12,
    DataVariableElement = 13,
    Channel = 14,
    Connection = 15,
    NodeRoot = 16,
    NodeDataRoot = 17,
    NodeData = 18,
    NodeOutputRoot = 19,
    NodeOutput = 20,
    NodeScript = 21,
    NodeSourceData = 22,
    NodeSourceSchema = 23,
    NodeRecentData = 24,
    NodeDataSourceItemDebug = 25,
    NodeTroubleshooting = 26
}
