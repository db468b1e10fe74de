/*
 * Script-box snippet group node that sets NewBlockTree when constructed and contributes an empty
 * Lua snippet; the one-argument constructor reuses the name as its description.
 */
namespace Obdenix.Designer.Scripting;

internal class BlockFirstLevelSnippetNodeItem : GroupSnippetNodeItem
{
    public BlockFirstLevelSnippetNodeItem(string name) : this(name, name)
    {
    }

    public BlockFirstLevelSnippetNodeItem(string name, string description) : base(name, description, null, SnippetScope.ScriptBox)
    {
        NewBlockTree = true;
    }

    public override string GetLuaScriptBoxSnippet()
    {
        return string.Empty;
    }
}
