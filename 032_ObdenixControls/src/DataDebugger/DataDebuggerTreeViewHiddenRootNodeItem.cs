/*
 * Node that passes a null data string to the base node; the debugger display shows its Name.
 */
using System.Diagnostics;

namespace Obdenix.Controls.DataDebugger
{
    [DebuggerDisplay("{Name}")]
    public class DataDebuggerTreeViewHiddenRootNodeItem : DataDebuggerTreeViewNodeItem
    {
        public DataDebuggerTreeViewHiddenRootNodeItem(string name, DataDebuggerTreeViewNodeItemTypes type) : base(name, type, null)
        {
        }
    }
}
