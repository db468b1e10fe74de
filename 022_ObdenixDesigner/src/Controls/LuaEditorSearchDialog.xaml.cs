/*
 * Pairs a name with the snippet nodes filed under it.
 */
using ActiproSoftware.Text;
using Obdenix.Designer.Scripting;

namespace Obdenix.Designer.Controls
{
    internal class FilteredSnippet
    {
        internal string Name { get; set; }

        internal SnippetNodeItem[] Snippets { get; set; }
    }
}
