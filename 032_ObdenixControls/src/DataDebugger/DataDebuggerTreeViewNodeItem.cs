/*
 * Tree node with a type, a tooltip and an observable list of children, plus an extension that
 * inserts a child node in name order.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace Obdenix.Controls.DataDebugger
{
    [DebuggerDisplay("{Name}")]
    public class DataDebuggerTreeViewNodeItem : DataDebuggerTreeViewBaseItem
    {
        /// <summary>
        /// Typed as object, so children need not be nodes; the sorted insert only looks at node
        /// children.
        /// </summary>
        public ObservableCollection<object> Children { get; }

        public DataDebuggerTreeViewNodeItemTypes Type { get; set; }

        public string ToolTip { get; set; }

        public DataDebuggerTreeViewNodeItem(string name, DataDebuggerTreeViewNodeItemTypes type)
            : this(name, type, null)
        {

        }

        public DataDebuggerTreeViewNodeItem(string name, DataDebuggerTreeViewNodeItemTypes type, string data)
            : base(name, data)
        {
            Type = type;
            Children = new ObservableCollection<object>();
        }

        protected override object GetIconSourceUri()
        {
            if (!string.IsNullOrWhiteSpace(IconName))
            {
                return IconName;
            }

            // Used when IconName is null, empty or whitespace.
            return "pb_datasource_staticlist";
        }
    }

    public static class DataDebuggerTreeViewNodeItemExtensions
    {
        /// <summary>
        /// Assumes the node children are already in order. insertIndex counts node children until
        /// the first one whose name is greater under invariant-culture comparison, so equal names
        /// go after existing ones. Example: with children A and C, inserting B stops at C and
        /// inserts at index 1.
        /// </summary>
        public static void AddNodeSorted(this DataDebuggerTreeViewNodeItem node, DataDebuggerTreeViewNodeItem item)
        {
            var insertIndex = 0;

            foreach (var child in node.Children)
            {
                if (child is DataDebuggerTreeViewNodeItem childNode)
                {
                    if (string.Compare(childNode.Name, item.Name, StringComparison.InvariantCulture) > 0)
                    {
                        break;
                    }

                    insertIndex++;
                }
            }

            node.Children.Insert(insertIndex, item);
        }
    }
}
