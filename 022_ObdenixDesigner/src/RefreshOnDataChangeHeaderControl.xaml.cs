using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer
{
    internal partial class RefreshOnDataChangeHeaderControl : UserControl, IPreservableHeaderContent
    {
        /// <summary>
        /// The checkbox shows the inverse of triggerRefreshScriptOnLoad: passing true leaves it
        /// unchecked.
        /// </summary>
        public RefreshOnDataChangeHeaderControl(bool triggerRefreshScriptOnLoad)
        {
            this.InitializeComponent();
            this.RefreshOnDataChangeCheckBox.IsChecked = !triggerRefreshScriptOnLoad;
        }

        public bool? IsChecked => this.RefreshOnDataChangeCheckBox.IsChecked;

        /// <summary>
        /// Returns the current checked state so it can be preserved across header re-creation.
        /// </summary>
        public object CaptureState() => this.RefreshOnDataChangeCheckBox.IsChecked;

        /// <summary>
        /// Restores a previously captured checked state.
        /// </summary>
        public void RestoreState(object state)
        {
            if (state is bool b)
                this.RefreshOnDataChangeCheckBox.IsChecked = b;
            else if (state == null)
                this.RefreshOnDataChangeCheckBox.IsChecked = null;
        }
    }
}
