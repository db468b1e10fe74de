/*
 * Chooses the style for a tree item from its node type. It tests the four specific styles in order
 * and uses each one only when it is set. Group nodes and nodes with a parent get DefaultStyle, and
 * the remaining root nodes get FirstLevelStyle.
 */
using Obdenix.Designer.Scripting;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    public class LuaScriptStyleSelector : StyleSelector
    {
        public Style FirstLevelStyle { get; set; }

        public Style DefaultStyle { get; set; }
        public Style LuaFirstLevelStyle { get; set; }
        public Style BlockFirstLevelStyle { get; set; }
        public Style BlockMainGroupStyle { get; set; }
        public Style BlockSubGroupStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // When a specific style is not set, the item falls through to the later checks instead
            // of getting null.
            if (LuaFirstLevelStyle != null && item is LuaFirstLevelSnippetNodeItem)
            {
                return LuaFirstLevelStyle;
            }

            if (BlockFirstLevelStyle != null && item is BlockFirstLevelSnippetNodeItem)
            {
                return BlockFirstLevelStyle;
            }

            if (BlockMainGroupStyle != null && item is BlockMainGroupSnippetNodeItem)
            {
                return BlockMainGroupStyle;
            }

            if (BlockSubGroupStyle != null && item is BlockSubGroupSnippetNodeItem)
            {
                return BlockSubGroupStyle;
            }

            if (item is LuaGroupSnippetNodeItem)
            {
                return DefaultStyle;
            }

            // Every item that reaches this point must be a SnippetNodeItem, because the result of
            // the cast is dereferenced next.
            var luaSnippetNodeItem = item as SnippetNodeItem;

            if (luaSnippetNodeItem.ParentNode != null)
            {
                return DefaultStyle;
            }

            return FirstLevelStyle;
        }
    }
}
