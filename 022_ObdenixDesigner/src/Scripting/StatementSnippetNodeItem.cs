/*
 * A snippet tree node that holds a literal Lua statement and returns it unchanged as its
 * script-box snippet, with ScriptBox as the default scope.
 */
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Scripting
{
    internal class StatementSnippetNodeItem : SnippetNodeItem
    {
        public string Snippet { get; set; }

        /// <summary>
        /// Reuses the name as the description.
        /// </summary>
        public StatementSnippetNodeItem(string name, string snippet, SnippetScope scope = SnippetScope.ScriptBox) : this(name, name, snippet, scope)
        {
        }

        public StatementSnippetNodeItem(string name, string description, string snippet, SnippetScope scope = SnippetScope.ScriptBox) : base(name, description, scope)
        {
            this.Snippet = snippet;
        }

        public override string GetLuaScriptBoxSnippet()
        {
            return Snippet;
        }
    }
}
