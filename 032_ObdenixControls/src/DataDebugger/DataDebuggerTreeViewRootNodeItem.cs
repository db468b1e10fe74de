using System.Diagnostics;

namespace Obdenix.Controls.DataDebugger
{
    /// <summary>
    /// Top-level node of the data debugger tree (data, variables, scripts). IsFirstItem lets the
    /// view style the first root differently; its container ignores the IsSelected flag.
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class DataDebuggerTreeViewRootNodeItem : DataDebuggerTreeViewNodeItem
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

        public DataDebuggerTreeViewRootNodeItem(string name, DataDebuggerTreeViewNodeItemTypes type)
            : base(name, type)
        {
        }
    }
}
