/*
 * Script-box snippet group node whose own Lua snippet is an empty string; unlike the first-level
 * variant, it does not set NewBlockTree.
 */
namespace Obdenix.Designer.Scripting;

internal class BlockGroupSnippetNodeItem : GroupSnippetNodeItem
{
    public BlockGroupSnippetNodeItem(string name, string description) : base(name, description, null, SnippetScope.ScriptBox)
    {
    }

    public override string GetLuaScriptBoxSnippet()
    {
        return string.Empty;
    }
}
