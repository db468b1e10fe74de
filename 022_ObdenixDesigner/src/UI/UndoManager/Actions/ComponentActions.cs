/*
 * Records component edits as undo steps: creating a component, detaching an instance, renaming a
 * component, and resetting an instance to its master. Each action works on ObdenixProject.Package
 * and does nothing unless the undo manager's window is MainWindow.Current. An instance's
 * ControlIdMap maps a reference id inside the component to the id of a control on the instance's
 * screen. Actions link or unlink those controls by setting SourceControlId, and link a screen
 * group by setting its ComponentInstanceId. After changing the model they rebuild the package
 * explorer, and some also refresh the components toolbar or reload the designer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.UI.UndoManager.Actions
{
    /// <summary>
    /// Undoes and redoes creating a component. The definition and instance objects given to the
    /// constructor are the ones removed and added back, so Redo puts those same objects into the
    /// package again.
    /// </summary>
    internal class CreateComponentAction : UndoAction
    {
        /// <summary>
        /// Zero-based and used only in the title; Undo and Redo take the screen from the instance's
        /// own ScreenIndex.
        /// </summary>
        private readonly int _screenIndex;
        private readonly ComponentDefinitionInfo _definition;
        private readonly ComponentInstanceInfo _instance;
        /// <summary>
        /// ID of the screen group that Redo links back to the instance.
        /// </summary>
        private readonly int _groupId;

        public CreateComponentAction(
            int screenIndex,
            ComponentDefinitionInfo definition,
            ComponentInstanceInfo instance,
            int groupId)
        {
            _screenIndex = screenIndex;
            _definition = definition;
            _instance = instance;
            _groupId = groupId;
        }

        protected override string GetTitle()
        {
            // Shown one-based, so screen index 0 reads as "screen 1".
            return $"Created component '{_definition.Name}' on screen {_screenIndex + 1}";
        }

        public override void Undo()
        {
            // An action recorded for another window leaves the model untouched.
            if (App.UndoManager.Window != MainWindow.Current) return;

            var package = ObdenixProject.Package;
            if (package is null) return;

            // Looks the entries up by id, so a definition or instance that is already gone is
            // skipped instead of failing.
            var def = package.ComponentDefinitions.GetByComponentId(_definition.ComponentId);
            if (def is not null)
                package.ComponentDefinitions.Remove(def);

            var inst = package.ComponentInstances.GetByInstanceId(_instance.InstanceId);
            if (inst is not null)
            {
                var screen = package.Screens.TryGetOrDefault(inst.ScreenIndex);
                if (screen is not null)
                {
                    // Only the first group that points at this instance is unlinked.
                    var group = screen.Groups.GetAll().FirstOrDefault(g => g.ComponentInstanceId == inst.InstanceId);
                    if (group is not null)
                        group.ComponentInstanceId = null;

                    // Mapped controls stay on the screen; only their SourceControlId link back to
                    // the component is cleared.
                    foreach (var (refId, screenCtrlId) in inst.ControlIdMap)
                    {
                        var ctrl = screen.Controls.GetByID(screenCtrlId);
                        if (ctrl is not null)
                            ctrl.SourceControlId = null;
                    }
                }
                package.ComponentInstances.Remove(inst);
            }

            MainWindow.Current.ViewModel.CreatePackageExplorerItems(package);
            MainWindow.Current.DesignerControlContainer.RefreshComponentsToolbar();
        }

        public override void Redo()
        {
            if (App.UndoManager.Window != MainWindow.Current) return;

            var package = ObdenixProject.Package;
            if (package is null) return;

            package.ComponentDefinitions.Add(_definition);
            package.ComponentInstances.Add(_instance);

            // Relinking uses the instance's ScreenIndex; if that screen is gone, the definition
            // and instance are still added back but nothing is relinked.
            var screen = package.Screens.TryGetOrDefault(_instance.ScreenIndex);
            if (screen is not null)
            {
                // The group is found by the stored _groupId, whereas Undo finds it by the instance
                // id it points at.
                var group = screen.Groups.GetAll().FirstOrDefault(g => g.ID == _groupId);
                if (group is not null)
                    group.ComponentInstanceId = _instance.InstanceId;

                // Each control gets back the reference id that is its key in the map.
                foreach (var (refId, screenCtrlId) in _instance.ControlIdMap)
                {
                    var ctrl = screen.Controls.GetByID(screenCtrlId);
                    if (ctrl is not null)
                        ctrl.SourceControlId = refId;
                }
            }

            MainWindow.Current.ViewModel.CreatePackageExplorerItems(package);
            MainWindow.Current.DesignerControlContainer.RefreshComponentsToolbar();
        }
    }

    /// <summary>
    /// Undoes and redoes detaching an instance from its component: Undo adds the stored instance
    /// back and relinks its group and controls, and Redo looks the live instance up by id and
    /// detaches it through ComponentHelper.
    /// </summary>
    internal class DetachComponentAction : UndoAction
    {
        private readonly ComponentInstanceInfo _instance;
        private readonly int _groupId;

        public DetachComponentAction(ComponentInstanceInfo instance, int groupId)
        {
            // Stores the result of Clone rather than the instance passed in; Undo adds this stored
            // object back to the package.
            _instance = instance.Clone() as ComponentInstanceInfo;
            _groupId = groupId;
        }

        protected override string GetTitle()
        {
            return "Detached component instance";
        }

        public override void Undo()
        {
            if (App.UndoManager.Window != MainWindow.Current) return;

            var package = ObdenixProject.Package;
            if (package is null) return;

            package.ComponentInstances.Add(_instance);

            var screen = package.Screens.TryGetOrDefault(_instance.ScreenIndex);
            // Without the screen, the instance stays re-added but unlinked and the explorer is not
            // rebuilt.
            if (screen is null) return;

            var group = screen.Groups.GetAll().FirstOrDefault(g => g.ID == _groupId);
            if (group is not null)
                group.ComponentInstanceId = _instance.InstanceId;

            foreach (var (refId, screenCtrlId) in _instance.ControlIdMap)
            {
                var ctrl = screen.Controls.GetByID(screenCtrlId);
                if (ctrl is not null)
                    ctrl.SourceControlId = refId;
            }

            MainWindow.Current.ViewModel.CreatePackageExplorerItems(package);
        }

        public override void Redo()
        {
            if (App.UndoManager.Window != MainWindow.Current) return;

            var package = ObdenixProject.Package;
            if (package is null) return;

            var inst = package.ComponentInstances.GetByInstanceId(_instance.InstanceId);
            // If no instance with this id is in the package, there is nothing to detach.
            if (inst is null) return;

            ComponentHelper.DetachInstance(inst);
            MainWindow.Current.ViewModel.CreatePackageExplorerItems(package);
        }
    }

    /// <summary>
    /// Renaming a component renames its definition and the groups named after it; undo and redo
    /// set the old or new name and bring the groups along again.
    /// </summary>
    internal class RenameComponentAction : UndoAction
    {
        private readonly string _componentId;
        private readonly string _oldName;
        private readonly string _newName;

        public RenameComponentAction(string componentId, string oldName, string newName)
        {
            _componentId = componentId;
            _oldName = oldName;
            _newName = newName;
        }

        protected override string GetTitle()
        {
            return $"Renamed component '{_oldName}' to '{_newName}'";
        }

        /// <summary>
        /// Undo and Redo share one path and differ only in the name passed.
        /// </summary>
        public override void Undo() => Rename(_oldName);

        public override void Redo() => Rename(_newName);

        private void Rename(string name)
        {
            if (App.UndoManager.Window != MainWindow.Current) return;

            var package = ObdenixProject.Package;
            // A null package or an unknown component id ends the step without any change.
            var definition = package?.ComponentDefinitions.GetByComponentId(_componentId);
            if (definition is null) return;

            definition.Name = name;
            // The name is set before the sync calls, so they receive the definition as already
            // renamed.
            ComponentHelper.SyncMasterRenameIfMaster(definition);
            ComponentHelper.SyncAllInstances(ComponentHelper.GetInstances(_componentId));

            MainWindow.Current.ViewModel.CreatePackageExplorerItems(package);
            MainWindow.Current.DesignerControlContainer.RefreshComponentsToolbar();
        }
    }

    /// <summary>
    /// Undoes and redoes resetting an instance to its master. Redo runs
    /// ComponentHelper.ResetToMaster again. Undo rebuilds the instance's former state from values
    /// captured by the caller: removed master controls, removed slave controls, a saved z-order and
    /// property overrides.
    /// </summary>
    internal class ResetComponentToMasterAction : UndoAction
    {
        private readonly string _instanceId;

        // Keys are "controlId.Property", "__removed__" entries holding removed controls, or "__zorder__"
        private readonly Dictionary<string, object> _savedOverrides;

        /// <summary>
        /// Undo copies this into a new set for the instance, so the instance never holds the
        /// action's own set.
        /// </summary>
        private readonly HashSet<string> _overriddenPropertyKeys;
        /// <summary>
        /// Reference ids of master controls that the instance had removed; Undo takes them off the
        /// screen again.
        /// </summary>
        private readonly List<string> _removedMasterControlIds;
        private readonly bool _hadZOrderOverride;

        public ResetComponentToMasterAction(
            string instanceId,
            Dictionary<string, object> savedOverrides,
            HashSet<string> overriddenPropertyKeys,
            List<string> removedMasterControlIds = null,
            bool hadZOrderOverride = false)
        {
            _instanceId = instanceId;
            _savedOverrides = savedOverrides;
            _overriddenPropertyKeys = overriddenPropertyKeys;
            // Null becomes an empty list, so Undo can check Count without a null test.
            _removedMasterControlIds = removedMasterControlIds ?? new List<string>();
            _hadZOrderOverride = hadZOrderOverride;
        }

        protected override string GetTitle()
        {
            return "Reset component instance to master";
        }

        public override void Undo()
        {
            if (App.UndoManager.Window != MainWindow.Current) return;

            var package = ObdenixProject.Package;
            var instance = package?.ComponentInstances?.GetByInstanceId(_instanceId);
            if (instance is null) return;

            var screen = package.Screens.TryGetOrDefault(instance.ScreenIndex);
            if (screen is null) return;

            // Remove master controls that had been removed from this instance again
            if (_removedMasterControlIds.Count > 0)
            {
                // A reference missing from ControlIdMap is skipped; a found one loses both its
                // screen control and its map entry.
                foreach (var referenceId in _removedMasterControlIds)
                {
                    if (instance.ControlIdMap.TryGetValue(referenceId, out var screenControlId))
                    {
                        var removedControl = screen.Controls.GetByID(screenControlId);
                        if (removedControl is not null)
                            screen.Controls.Remove(removedControl);

                        instance.ControlIdMap.Remove(referenceId);
                    }
                }

                // Copied into a new list, so later edits to the instance's list leave the action's
                // list unchanged.
                instance.RemovedMasterControlIds = new List<string>(_removedMasterControlIds);
            }

            // Restore addition-removed slave controls
            foreach (var (key, value) in _savedOverrides)
            {
                // Every key starting with "__removed__" holds a removed control; a value that is
                // not a ControlInfo is ignored.
                if (key.StartsWith("__removed__"))
                {
                    if (value is ControlInfo ctrl)
                        screen.Controls.Add(ctrl);
                }
            }

            // Restore z-order override
            if (_hadZOrderOverride && _savedOverrides.TryGetValue("__zorder__", out var zOrderValue))
            {
                // The saved value must be a list of (controlId, zIndex) tuples; controls no longer
                // on the screen are dropped from it.
                if (zOrderValue is List<(string controlId, int zIndex)> zOrder)
                {
                    var ordered = new List<(ControlInfo control, int zIndex)>();
                    foreach (var (controlId, zIndex) in zOrder)
                    {
                        var control = screen.Controls.GetByID(controlId);
                        if (control is not null)
                            ordered.Add((control, zIndex));
                    }

                    // With fewer than two found controls there is nothing to reorder, but
                    // HasZOrderOverride is still set below.
                    if (ordered.Count >= 2)
                    {
                        // Removing from the highest index down keeps the lower indexes valid while
                        // the loop removes.
                        foreach (var (control, _) in ordered.OrderByDescending(c => screen.Controls.IndexOf(c.control)))
                            screen.Controls.Remove(control);

                        // Inserting by rising zIndex fills the lower slots first; for example,
                        // saved (a, 2) and (b, 0) inserts b at 0 and then a at 2.
                        foreach (var (control, zIndex) in ordered.OrderBy(c => c.zIndex))
                            screen.Controls.AddAtIndex(control, zIndex);
                    }

                    instance.HasZOrderOverride = true;
                }
            }

            // Restore control property overrides
            foreach (var (key, value) in _savedOverrides)
            {
                // Skips the entries handled above, leaving only "controlId.Property" keys.
                if (key.StartsWith("__removed__") || key == "__zorder__") continue;

                // Splits at the first dot only, so "btn1.Text" gives control "btn1" and property
                // "Text"; a key with no dot is skipped.
                var parts = key.Split('.', 2);
                if (parts.Length != 2) continue;

                var control = screen.Controls.GetByID(parts[0]);
                // Sets a public instance property by name through reflection; a missing control or
                // property is skipped by the null checks.
                control?.GetType().GetProperty(parts[1], BindingFlags.Public | BindingFlags.Instance)?.SetValue(control, value);
            }

            instance.OverriddenProperties = new HashSet<string>(_overriddenPropertyKeys);

            ReloadDesigner(instance.ScreenIndex);
        }

        public override void Redo()
        {
            if (App.UndoManager.Window != MainWindow.Current) return;

            var package = ObdenixProject.Package;
            var instance = package?.ComponentInstances?.GetByInstanceId(_instanceId);
            if (instance is null) return;

            ComponentHelper.ResetToMaster(instance);
            ReloadDesigner(instance.ScreenIndex);
        }

        /// <summary>
        /// Shows the instance's screen: switches to it when another screen is open, otherwise
        /// reloads the open designer from its model, then rebuilds the package explorer.
        /// </summary>
        private static void ReloadDesigner(int screenIndex)
        {
            var window = MainWindow.Current;
            if (window is null) return;

            if (screenIndex != window.ViewModel.CurrentScreenIndex)
            {
                window.SetDesignerScreenWithSelectionInPackageExplorer(screenIndex);
            }
            else if (window.Designer?.Model is ScreenInfo screen)
            {
                window.Designer.LoadFromModel(screen);
            }

            window.ViewModel.CreatePackageExplorerItems(ObdenixProject.Package);
        }
    }
}
