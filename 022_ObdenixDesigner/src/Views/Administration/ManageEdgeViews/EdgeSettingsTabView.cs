/*
 * Holds the base type shared by the tabs of the edge management dialog. Each tab reaches the
 * dialog and its selected device through the static ObdenixEdgeManageDialog.Current, and overrides
 * only the hooks it needs.
 */
using System.Threading.Tasks;
using System.Windows.Controls;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Views.Administration.ManageEdgeViews
{
    /// <summary>
    /// Base class of the tabs shown in the edge settings dialog.
    /// </summary>
    public abstract class EdgeSettingsTabView : UserControl
    {
        protected ObdenixEdgeManageDialog ParentWindow => ObdenixEdgeManageDialog.Current;

        /// <summary>
        /// Re-read on every access, so it always follows the device currently selected in the
        /// dialog.
        /// </summary>
        internal ObdenixEdgeDevice Device => ObdenixEdgeManageDialog.Current.ViewModel.SelectedDevice;

        public virtual bool HasChanges()
        {
            return false;
        }

        /// <summary>
        /// Tabs report false unless they override this.
        /// </summary>
        public virtual bool IsSavableTab => false;

        public virtual async Task LoadDataAsync()
        {
        }

        public virtual async Task<bool> SaveDataAsync()
        {
            return true;
        }

        public virtual void OnTabActivated()
        {
        }

        public virtual void OnDeviceStateChanged(bool isRunning)
        {
        }

        public virtual void OnDeviceConnectionTypeChanged(ObdenixDeviceConnectionTypes connectionType)
        {
        }
    }
}
