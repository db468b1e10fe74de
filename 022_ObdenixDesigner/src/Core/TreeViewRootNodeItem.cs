/*
 * A top-level tree node that adds an IsFirstItem flag, announced on every set, for views to bind
 * to.
 */
using System.Diagnostics;

namespace Obdenix.Designer.Core
{
    [DebuggerDisplay("{Name}")]
    public class TreeViewRootNodeItem : TreeViewNodeItem
    {
        private bool _isFirstItem;
        
        public bool IsFirstItem
        {
            get => _isFirstItem;
            set
            {
                _isFirstItem = value;
                RaisePropertyChanged(nameof(IsFirstItem));
            }
        }
   

        public TreeViewRootNodeItem(string name, TreeViewNodeItemTypes type)
            : base(name, type)
        { }

    }
}
