/*
 * Describes a branch of the designer tree: a TreeViewBaseItem with a node type, a tooltip and an
 * observable list of children. When no IconSource is set, the icon is IconName if it is not blank;
 * otherwise it is a resource key chosen by node type, with the folder icon for all remaining
 * types.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace Obdenix.Designer.Core
{
    [DebuggerDisplay("{Name}")]
    public class TreeViewNodeItem : TreeViewBaseItem
    {
        /// <summary>
        /// Typed as object, so nodes and leaves can share one list; because it is observable,
        /// additions and removals reach bound views.
        /// </summary>
        public ObservableCollection<object> Children { get; } = new ObservableCollection<object>();

        public TreeViewNodeItemTypes Type { get; set; }

        public string ToolTip { get; set; }

        public TreeViewNodeItem(string name, TreeViewNodeItemTypes type)
            : this(name, type, null)
        { }

        public TreeViewNodeItem(string name, TreeViewNodeItemTypes type, string data)
            : base(name, data)
        {
            Type = type;
        }

        protected override object GetIconSourceUri()
        {
            // Unlike on leaves, a node's IconName is returned as it is, without the component path
            // prefix.
            if (IconName.IsNotNullOrWhiteSpace())
            {
                return IconName;
            }
            
            if(Type == TreeViewNodeItemTypes.QueryNode)
            {
                return "pb_icon_dataflow";
            }
            if(Type == TreeViewNodeItemTypes.ComponentRoot)
            {
                return "pb_icon_component";
            }
            if (Type == TreeViewNodeItemTypes.ComponentMaster)
            {
                return "pb_icon_component_master";
            }
            if (Type == TreeViewNodeItemTypes.ComponentInstance)
            {
                return "pb_icon_component_instance";
            }
            if (Type == TreeViewNodeItemTypes.Screen)
            {
                return "pb_icon_screen";
            }
            return "pb_icon_folder";
        }
    }
}
