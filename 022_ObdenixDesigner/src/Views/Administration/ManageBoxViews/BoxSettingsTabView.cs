/*
 * Base for the box management dialog's settings tabs: the defaults report no changes, no saving,
 * no loading and no reaction to activation or device state, so each tab overrides only what it
 * uses.
 */
using System.Threading.Tasks;
using System.Windows.Controls;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Views.Administration.ManageBoxViews;

public abstract class BoxSettingsTabView : UserControl
{
    protected ObdenixBoxManageDialog ParentWindow => ObdenixBoxManageDialog.Current;
        
    /// <summary>
    /// Re-read from the dialog's current selection on every access.
    /// </summary>
    internal ObdenixDevice Device => ObdenixBoxManageDialog.Current.ViewModel.SelectedDevice; 
        
    public virtual bool HasChanges() => false;

    public virtual bool IsSavableTab => false;
        
    public virtual Task LoadDataAsync() => Task.CompletedTask;
        
    /// <summary>
    /// Returns true by default, so a tab without saving reports success.
    /// </summary>
    public virtual Task<bool> SaveDataAsync() => Task.FromResult(true);
        
    public virtual void OnTabActivated() { }
        
    public virtual void OnDeviceStateChanged(bool isRunning) { }
}
