namespace Obdenix.Controls.DataDebugger;

/// <summary>
/// Numeric values do not follow declaration order, so code that compares or stores values should
/// use the explicit numbers, not positions. The numbers run from 0 to 10 with no gaps.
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
    VariableList = 6
}
