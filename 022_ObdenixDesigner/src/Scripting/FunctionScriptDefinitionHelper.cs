namespace Obdenix.Designer.Scripting;

/// <summary>
/// Declarations of the runtime's script functions as the method blocks call them.
/// </summary>
internal static class FunctionScriptDefinitionHelper
{
    /// <summary>
    /// Gets the declaration a method block calls for a runtime function: its Lua name, which the
    /// runtime modules register in lower case (for example "bringtofront" for
    /// runtime.bringtofront()).
    /// </summary>
    public static string GetBlockDefinitionDeclaration(string functionName)
    {
        functionName.ThrowIfNullOrWhiteSpace(nameof(functionName));
        return functionName.Trim().ToLowerInvariant();
    }
}
