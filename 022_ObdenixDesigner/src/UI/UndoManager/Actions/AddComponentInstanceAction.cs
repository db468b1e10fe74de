/*
 * Undo entry for placing a component instance on a screen; it keeps the screen index, the
 * instance, its root group and the controls it expanded into. Undo looks those items up by id in
 * the current package and removes them, and Redo adds the stored objects back. Both return without
 * doing anything when the undo manager belongs to another window, no package is loaded or the
 * screen index is out of range. Otherwise they rebuild the package explorer and reload the
 * designer if it shows the affected screen.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Designer.UI.UndoManager.Actions;

internal class AddComponentInstanceAction : UndoAction
{
    /// <summary>
    /// The screen is found again by position, so if screens are reordered this index points at a
    /// different screen.
    /// </summary>
    private readonly int _screenIndex;
    private readonly string _componentName;
    private readonly ComponentInstanceInfo _instance;
    private readonly ControlGroupInfo _rootGroup;
    private readonly List<ControlInfo> _controls;

    public AddComponentInstanceAction(int screenIndex, string componentName,
        ComponentInstanceInfo instance, ControlGroupInfo rootGroup,
        List<ControlInfo> controls)
    {
        _screenIndex = screenIndex;
        _componentName = componentName;
        _instance = instance;
        _rootGroup = rootGroup;
        _controls = controls;
    }

    protected override string GetTitle()
    {
        // The index is shown 1-based, so index 0 reads as "screen 1".
        return $"Added instance of component '{_componentName}' on screen {_screenIndex + 1}";
    }

    public override void Undo()
    {
        // The action does nothing when the undo manager is bound to a window other than the
        // current main window.
        if (!ReferenceEquals(App.UndoManager.Window, MainWindow.Current)) return;

        var pkg = ObdenixProject.Package;
        if (pkg == null) return;

        var screen = pkg.Screens.TryGetOrDefault(_screenIndex);
        if (screen == null) return;

        // Remove expanded controls.
        foreach (var ci in _controls)
        {
            // Whatever control currently has the recorded ID is removed, even if it is a different
            // object from the stored one.
            var live = screen.Controls.GetByID(ci.ID);
            if (live != null) screen.Controls.Remove(live);
        }

        var rootGroup = screen.Groups.GetAll().FirstOrDefault(g => g.ID == _rootGroup.ID);
        if (rootGroup != null) screen.Groups.Remove(rootGroup);

        var compInst = pkg.ComponentInstances.GetByInstanceId(_instance.InstanceId);

        if (compInst != null) pkg.ComponentInstances.Remove(compInst);

        // Refresh the entire package explorer tree so that controls, the group, and the
        // instance node all disappear in one consistent pass.
        MainWindow.Current.ViewModel.CreatePackageExplorerItems(pkg);

        // Reload the designer if the current screen is the one we modified.
        if (MainWindow.Current.Designer.Model is ScreenInfo current &&
            pkg.Screens.IndexOf(current) == _screenIndex)
        {
            // Reloading makes the designer surface match the model after the removal.
            MainWindow.Current.Designer.LoadFromModel(current);
        }
    }

    public override void Redo()
    {
        if (!ReferenceEquals(App.UndoManager.Window, MainWindow.Current)) return;

        var pkg = ObdenixProject.Package;
        if (pkg == null) return;

        var screen = pkg.Screens.TryGetOrDefault(_screenIndex);
        if (screen == null) return;

        // The objects recorded at construction are re-added as they are, so a later Undo finds
        // them again by their ids.
        screen.Groups.Add(_rootGroup);
        foreach (var ci in _controls) screen.Controls.Add(ci);
        pkg.ComponentInstances.Add(_instance);

        // Refresh the entire package explorer tree so that controls, the group, and the
        // instance node all appear in one consistent pass.
        MainWindow.Current.ViewModel.CreatePackageExplorerItems(pkg);

        if (MainWindow.Current.Designer.Model is ScreenInfo current &&
            pkg.Screens.IndexOf(current) == _screenIndex)
        {
            MainWindow.Current.Designer.LoadFromModel(current);
        }
    }
}
