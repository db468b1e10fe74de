/*
 * Undoes and redoes adding or removing one control in a component and spreading that change to
 * every instance. The master instance keeps the control as its own screen control, linked by
 * reference id, and each slave instance holds a control on its own screen; ControlIdMap ties the
 * reference id to each screen control id. Undoing an add and redoing a remove take the slave
 * controls off their screens and drop the reference from every map, while the other two cases put
 * them back. Both directions then reload the open designer if its screen was touched, and rebuild
 * the package explorer with the open screen still highlighted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.UI.UndoManager.Actions
{
    internal class ComponentStructuralPropagationAction : UndoAction
    {
        private readonly string _componentId;
        private readonly string _componentName;
        private readonly bool _wasAdd;                    // true = control was added, false = removed
        /// <summary>
        /// Reference id of the control inside the component, used as the key in every ControlIdMap
        /// this action touches.
        /// </summary>
        private readonly string _referenceId;
        private readonly string _masterInstanceId;
        /// <summary>
        /// Id of the master's control on its screen; the control stays on the screen either way,
        /// and only its map entry and SourceControlId change.
        /// </summary>
        private readonly string _masterScreenControlId;
        /// <summary>
        /// One entry per slave instance, holding the screen index of the change and the control
        /// object to remove or put back.
        /// </summary>
        private readonly List<(string instanceId, int screenIndex, ControlInfo control)> _slaveChanges;

        public ComponentStructuralPropagationAction(
            string componentId,
            string componentName,
            bool wasAdd,
            string referenceId,
            string masterInstanceId,
            string masterScreenControlId,
            List<(string instanceId, int screenIndex, ControlInfo control, string screenControlId, bool hasOverride)> slaveChanges)
        {
            _componentId = componentId;
            _componentName = componentName;
            _wasAdd = wasAdd;
            _referenceId = referenceId;
            _masterInstanceId = masterInstanceId;
            _masterScreenControlId = masterScreenControlId;
            // Keeps only the instance id, screen index and control; the screen control id and
            // override flag passed in are dropped, and the control's own ID is used to find it on
            // the screen.
            _slaveChanges = slaveChanges.Select(s => (s.instanceId, s.screenIndex, s.control)).ToList();
        }

        protected override string GetTitle()
        {
            var action = _wasAdd ? "added control to" : "removed control from";
            return $"Propagated {action} component '{_componentName}' instances";
        }

        public override void Undo()
        {
            if (App.UndoManager.Window != MainWindow.Current) return;

            var package = ObdenixProject.Package;
            if (package is null) return;

            var definition = package.ComponentDefinitions.GetByComponentId(_componentId);
            // The definition is only checked: without it, neither direction changes anything.
            if (definition is null) return;

            var masterInstance = package.ComponentInstances.GetByInstanceId(_masterInstanceId);

            if (_wasAdd)
            {
                foreach (var (instanceId, screenIndex, controlSnapshot) in _slaveChanges)
                {
                    var screen = package.Screens.TryGetOrDefault(screenIndex);
                    if (screen is not null)
                    {
                        // Found by the snapshot's ID, so a control already gone is skipped while
                        // its map entry is still removed.
                        var liveControl = screen.Controls.GetByID(controlSnapshot.ID);
                        if (liveControl is not null)
                            screen.Controls.Remove(liveControl);

                        var slaveInstance = package.ComponentInstances.GetByInstanceId(instanceId);
                        slaveInstance?.ControlIdMap.Remove(_referenceId);
                    }
                }

                masterInstance?.ControlIdMap.Remove(_referenceId);

                if (masterInstance is not null)
                {
                    var screen = package.Screens.TryGetOrDefault(masterInstance.ScreenIndex);
                    var masterLiveControl = screen?.Controls.GetByID(_masterScreenControlId);
                    if (masterLiveControl is not null)
                        masterLiveControl.SourceControlId = null;
                }
            }
            else
            {
                if (masterInstance is not null)
                {
                    // The indexer sets or overwrites the entry, and the master is relinked before
                    // the slave controls are put back.
                    masterInstance.ControlIdMap[_referenceId] = _masterScreenControlId;
                    var screen = package.Screens.TryGetOrDefault(masterInstance.ScreenIndex);
                    var masterLiveControl = screen?.Controls.GetByID(_masterScreenControlId);
                    if (masterLiveControl is not null)
                        masterLiveControl.SourceControlId = _referenceId;
                }

                foreach (var (instanceId, screenIndex, controlSnapshot) in _slaveChanges)
                {
                    var screen = package.Screens.TryGetOrDefault(screenIndex);
                    if (screen is not null)
                    {
                        // Added only when no control with that ID is on the screen, so running the
                        // step again adds no duplicate.
                        if (screen.Controls.GetByID(controlSnapshot.ID) is null)
                            screen.Controls.AddAtTop(controlSnapshot);

                        var slaveInstance = package.ComponentInstances.GetByInstanceId(instanceId);
                        // The map entry is written even when the control was already on the
                        // screen.
                        if (slaveInstance is not null)
                            slaveInstance.ControlIdMap[_referenceId] = controlSnapshot.ID;
                    }
                }
            }

            ReloadAffectedDesigners(package);
            RebuildPackageExplorerPreservingScreen(package);
        }

        public override void Redo()
        {
            if (App.UndoManager.Window != MainWindow.Current) return;

            var package = ObdenixProject.Package;
            if (package is null) return;

            var definition = package.ComponentDefinitions.GetByComponentId(_componentId);
            if (definition is null) return;

            var masterInstance = package.ComponentInstances.GetByInstanceId(_masterInstanceId);

            if (_wasAdd)
            {
                if (masterInstance is not null)
                {
                    // Same relinking as in the remove branch of Undo, so a redone add ends in the
                    // same state as an undone remove.
                    masterInstance.ControlIdMap[_referenceId] = _masterScreenControlId;
                    var screen = package.Screens.TryGetOrDefault(masterInstance.ScreenIndex);
                    var masterLiveControl = screen?.Controls.GetByID(_masterScreenControlId);
                    if (masterLiveControl is not null)
                        masterLiveControl.SourceControlId = _referenceId;
                }

                foreach (var (instanceId, screenIndex, controlSnapshot) in _slaveChanges)
                {
                    var screen = package.Screens.TryGetOrDefault(screenIndex);
                    if (screen is not null)
                    {
                        if (screen.Controls.GetByID(controlSnapshot.ID) is null)
                            screen.Controls.AddAtTop(controlSnapshot);

                        var slaveInstance = package.ComponentInstances.GetByInstanceId(instanceId);
                        if (slaveInstance is not null)
                            slaveInstance.ControlIdMap[_referenceId] = controlSnapshot.ID;
                    }
                }
            }
            else
            {
                foreach (var (instanceId, screenIndex, controlSnapshot) in _slaveChanges)
                {
                    var screen = package.Screens.TryGetOrDefault(screenIndex);
                    if (screen is not null)
                    {
                        // Mirrors the add branch of Undo: slave controls leave their screens
                        // first, then the master's map entry and link are cleared.
                        var control = screen.Controls.GetByID(controlSnapshot.ID);
                        if (control is not null)
                            screen.Controls.Remove(control);

                        var slaveInstance = package.ComponentInstances.GetByInstanceId(instanceId);
                        slaveInstance?.ControlIdMap.Remove(_referenceId);
                    }
                }

                masterInstance?.ControlIdMap.Remove(_referenceId);

                if (masterInstance is not null)
                {
                    var screen = package.Screens.TryGetOrDefault(masterInstance.ScreenIndex);
                    var masterLiveControl = screen?.Controls.GetByID(_masterScreenControlId);
                    if (masterLiveControl is not null)
                        masterLiveControl.SourceControlId = null;
                }
            }

            ReloadAffectedDesigners(package);
            RebuildPackageExplorerPreservingScreen(package);
        }

        /// <summary>
        /// Saves the position in package.Screens of the screen open in the designer, rebuilds the
        /// explorer tree, then highlights and expands the Screen node at the same position. This
        /// relies on the Screen nodes under the screen root being in the same order as
        /// package.Screens; if the designer shows no screen, or a screen missing from the package,
        /// the index stays -1 and nothing is highlighted.
        /// </summary>
        private static void RebuildPackageExplorerPreservingScreen(PackageInfo package)
        {
            var window = MainWindow.Current;
            if (window?.ViewModel is null) return;

            int savedScreenIndex = -1;
            if (window.Designer?.Model is ScreenInfo savedScreen)
                savedScreenIndex = package.Screens?.IndexOf(savedScreen) ?? -1;

            window.ViewModel.CreatePackageExplorerItems(package);

            if (savedScreenIndex >= 0)
            {
                var screenRoot = window.GetScreenRoot();
                if (screenRoot is not null)
                {
                    screenRoot.Unhighlight();
                    var screenItems = screenRoot.Children.OfType<TreeViewNodeItem>()
                        .Where(n => n.Type == TreeViewNodeItemTypes.Screen)
                        .ToList();
                    // Guards against the rebuilt tree having fewer Screen nodes than the saved
                    // position.
                    if (savedScreenIndex < screenItems.Count)
                    {
                        screenItems[savedScreenIndex].IsHighlighted = true;
                        screenItems[savedScreenIndex].IsExpanded = true;
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the designer only when its open screen is one of the slave screens or the
        /// master's screen; other screens are left as they are.
        /// </summary>
        private void ReloadAffectedDesigners(PackageInfo package)
        {
            var affectedScreenIndices = new HashSet<int>(_slaveChanges.Select(s => s.screenIndex));

            var masterInstance = package.ComponentInstances.GetByInstanceId(_masterInstanceId);
            if (masterInstance is not null)
                affectedScreenIndices.Add(masterInstance.ScreenIndex);

            if (MainWindow.Current?.Designer?.Model is ScreenInfo currentScreen)
            {
                // IndexOf maps the open screen back to its position, the same form as the stored
                // screen indices.
                int currentIdx = package.Screens.IndexOf(currentScreen);
                if (affectedScreenIndices.Contains(currentIdx))
                    MainWindow.Current.Designer.LoadFromModel(currentScreen);
            }
        }
    }
}
