using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows;
using Obdenix.Common;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers;

/// <summary>
/// Central helper class for all component-related operations including
/// instantiation, propagation, registration and deletion.
/// </summary>
internal static class ComponentHelper
{
    /*=============================================================
    * Component Creation
    *============================================================*/

    /// <summary>
    /// Creates a new component definition from an existing group in the designer.
    /// The group becomes the master, and a component instance is registered for it.
    /// </summary>
    public static ComponentDefinitionInfo? CreateComponentFromGroup(
        ScreenInfo screen,
        ControlGroupInfo group,
        IEnumerable<ControlInfo> controls,
        string? name = null)
    {
        var package = ObdenixProject.Package;
        if (package == null || screen == null || group == null) return null;

        var componentName = name ?? group.Name;

        var definition = new ComponentDefinitionInfo
        {
            Name = componentName
        };

        // Collect all group IDs in this component (root + all descendants)
        var allGroupIds = new HashSet<int> { group.ID };
        foreach (var descendant in group.GetDescendantGroups())
            allGroupIds.Add(descendant.ID);

        // Add to definitions
        package.ComponentDefinitions.Add(definition);

        // Create master instance
        var masterInstance = new ComponentInstanceInfo
        {
            ComponentId = definition.ComponentId,
            ScreenGroupId = group.ID,
            ScreenIndex = package.Screens.IndexOf(screen)
        };

        // Register all controls in the master instance
        foreach (var control in controls)
        {
            // Only controls inside the group or its descendants join the master. Other controls in
            // the sequence are ignored.
            if (!allGroupIds.Contains(control.GroupNumber)) continue;
            var referenceId = Guid.NewGuid().ToString("N");
            masterInstance.ControlIdMap[referenceId] = control.ID;
            control.SourceControlId = referenceId;
        }

        // Link the group to the component instance
        group.ComponentInstanceId = masterInstance.InstanceId;

        // Set the definition's MasterInstanceId
        definition.MasterInstanceId = masterInstance.InstanceId;

        package.ComponentInstances.Add(masterInstance);

        return definition;
    }

    /*=============================================================
    * Instance Creation (Clone from Definition)
    *============================================================*/

    /// <summary>
    /// Creates a new instance of a component on a screen. Clones the controls
    /// and group hierarchy from the master definition with new IDs but preserved references.
    /// Returns created group, controls, and the component instance descriptor.
    /// </summary>
    public static (ControlGroupInfo? group, List<ControlInfo> controls, ComponentInstanceInfo? instance) InstantiateComponent(
        ComponentDefinitionInfo definition,
        ScreenInfo screen,
        Point position)
    {
        var package = ObdenixProject.Package;
        if (package == null || definition == null || screen == null)
            return (null, null, null);

        var groupIdMap = new Dictionary<int, int>();
        var controlIdMap = new Dictionary<string, string>(); // masterRefId -> newControlId

        // Find the master group from master instance
        var masterGroup = GetMasterGroup(definition);
        if (masterGroup == null)
            return (null, null, null);

        // Clone the group hierarchy for the new instance
        var instanceGroup = CloneGroupHierarchy(masterGroup, screen.Groups, 0, groupIdMap, definition.Name);

        // Create the new component instance
        var newInstance = new ComponentInstanceInfo
        {
            ComponentId = definition.ComponentId,
            ScreenGroupId = instanceGroup.ID,
            ScreenIndex = package.Screens.IndexOf(screen),
            GroupIdMap = groupIdMap
        };

        // Link the group to the instance
        instanceGroup.ComponentInstanceId = newInstance.InstanceId;

        // Clone controls from master instance
        var masterInstance = GetMasterInstance(definition);
        var masterControls = GetMasterControls(definition);
        var createdControls = new List<ControlInfo>();

        var offsetX = position.X;
        var offsetY = position.Y;

        // Get used names in this screen for uniqueness
        var usedNames = GetUsedControlNames(screen);

        // Calculate bounding box of master controls to ensure they fit on screen
        var minX = double.MaxValue;
        var minY = double.MaxValue;
        var maxX = 0.0;
        var maxY = 0.0;

        foreach (var masterControl in masterControls)
        {
            var left = masterControl.Margin?.Left ?? 0;
            var top = masterControl.Margin?.Top ?? 0;
            minX = Math.Min(minX, left);
            minY = Math.Min(minY, top);
            maxX = Math.Max(maxX, left + masterControl.Width);
            maxY = Math.Max(maxY, top + masterControl.Height);
        }

        // With no master controls, the minimums stay at MaxValue and are reset to 0, so the
        // bounding box is 0 by 0.
        if (minX == double.MaxValue) minX = 0;
        if (minY == double.MaxValue) minY = 0;

        var bboxWidth = maxX - minX;
        var bboxHeight = maxY - minY;

        // Clamp offset so the entire bounding box stays within screen bounds
        var screenW = package.ScreenSize?.Width ?? double.MaxValue;
        var screenH = package.ScreenSize?.Height ?? double.MaxValue;
        // The whole bounding box is kept on screen by shifting the offset. Example: screen 800
        // wide, bounding box 300 wide, requested X 650 gives offsetX = 500.
        offsetX = Math.Max(0, Math.Min(offsetX, screenW - bboxWidth));
        offsetY = Math.Max(0, Math.Min(offsetY, screenH - bboxHeight));

        // Build reverse map: masterControlId -> masterRefId
        var controlIdToRefMap = new Dictionary<string, string>();
        if (masterInstance != null)
        {
            foreach (var kvp in masterInstance.ControlIdMap)
            {
                controlIdToRefMap[kvp.Value] = kvp.Key;
            }
        }

        foreach (var masterControl in masterControls)
        {
            // The clone keeps the master's GroupNumber until it is remapped through groupIdMap
            // below. A control in an unmapped group keeps the master's group number.
            var clone = masterControl.Clone() as ControlInfo;
            var newId = Guid.NewGuid().ToString("N");

            // Track mapping
            if (controlIdToRefMap.TryGetValue(masterControl.ID, out var masterRefId))
            {
                controlIdMap[masterRefId] = newId;
                clone.SourceControlId = masterRefId;
            }

            clone.ID = newId;

            // Reset name to avoid duplicates
            MakeControlNamesUnique(clone, usedNames);

            // Update group number
            if (groupIdMap.TryGetValue(clone.GroupNumber, out var newGroupId))
            {
                clone.GroupNumber = newGroupId;
            }

            // Apply position offset (clamped to screen bounds)
            if (clone.Margin != null)
            {
                // Each control keeps its position relative to the box's top-left corner. The right
                // and bottom margins are set to 0.
                var newLeft = clone.Margin.Left - minX + offsetX;
                var newTop = clone.Margin.Top - minY + offsetY;

                // Clamp individual control to screen bounds
                if (newLeft + clone.Width > screenW)
                    newLeft = Math.Max(0, screenW - clone.Width);
                if (newTop + clone.Height > screenH)
                    newTop = Math.Max(0, screenH - clone.Height);

                clone.Margin = new ThicknessInfo(
                    newLeft,
                    newTop,
                    0, 0
                );
            }

            createdControls.Add(clone);
        }

        newInstance.ControlIdMap = controlIdMap;

        // Ensure unique names
        EnsureUniqueControlNames(createdControls, screen);

        // Add to screen
        screen.Groups.Add(instanceGroup);
        foreach (var control in createdControls)
        {
            screen.Controls.Add(control);
        }

        // Register the instance
        package.ComponentInstances.Add(newInstance);

        return (instanceGroup, createdControls, newInstance);
    }

    /// <summary>
    /// Registers an existing group + controls as a component instance.
    /// The controls map by index to the master instance's controls based on master ID position.
    /// </summary>
    public static ComponentInstanceInfo? RegisterAsComponentInstance(
        ComponentDefinitionInfo definition,
        ScreenInfo screen,
        ControlGroupInfo rootGroup,
        IEnumerable<ControlInfo> controls)
    {
        var package = ObdenixProject.Package;
        if (package == null || definition == null || screen == null || rootGroup == null)
            return null;

        var instance = new ComponentInstanceInfo
        {
            ComponentId = definition.ComponentId,
            ScreenGroupId = rootGroup.ID,
            ScreenIndex = package.Screens.IndexOf(screen)
        };

        // Build control ID map: masterRefId -> thisControlId
        // The controls keep their SourceControlId from creation/duplication
        foreach (var control in controls)
        {
            // Only controls that carry a SourceControlId join the map. If two controls share a
            // reference ID, the last one wins.
            if (control.SourceControlId != null)
            {
                instance.ControlIdMap[control.SourceControlId] = control.ID;
            }
        }

        // Build group ID map by matching group order
        var masterGroup = GetMasterGroup(definition);
        if (masterGroup != null)
        {
            instance.GroupIdMap[masterGroup.ID] = rootGroup.ID;
            var masterDescendants = masterGroup.GetDescendantGroups().ToList();
            var instanceDescendants = rootGroup.GetDescendantGroups().ToList();
            // Groups are paired by position in GetDescendantGroups order. This assumes the
            // instance tree has the same shape and order as the master tree. Extra groups on
            // either side stay unmapped.
            for (int i = 0; i < masterDescendants.Count && i < instanceDescendants.Count; i++)
            {
                instance.GroupIdMap[masterDescendants[i].ID] = instanceDescendants[i].ID;
            }
        }

        rootGroup.ComponentInstanceId = instance.InstanceId;
        package.ComponentInstances.Add(instance);

        return instance;
    }

    /// <summary>
    /// After a screen has been duplicated, gives every component group on the new screen
    /// its own instance, copying the mappings and overrides of the instance it was copied from.
    /// Groups whose component no longer exists lose their component link.
    /// </summary>
    public static void ReassignSlaveInstancesForDuplicatedScreen(ScreenInfo duplicatedScreen)
    {
        var package = ObdenixProject.Package;
        if (package == null || duplicatedScreen == null) return;

        var screenIndex = package.Screens.IndexOf(duplicatedScreen);
        if (screenIndex < 0) return;

        var componentGroups = duplicatedScreen.Groups.GetAll()
            .Where(g => g.ComponentInstanceId != null)
            .ToList();

        foreach (var group in componentGroups)
        {
            var sourceInstance = package.ComponentInstances.GetByInstanceId(group.ComponentInstanceId);
            var definition = sourceInstance != null
                ? package.ComponentDefinitions.GetByComponentId(sourceInstance.ComponentId)
                : null;

            // A group pointing at a missing instance or definition is unlinked, so no dangling
            // ComponentInstanceId remains on the copy.
            if (definition == null)
            {
                group.ComponentInstanceId = null;
                continue;
            }

            var newInstance = new ComponentInstanceInfo
            {
                ComponentId = definition.ComponentId,
                ScreenGroupId = group.ID,
                ScreenIndex = screenIndex,
                HasZOrderOverride = sourceInstance.HasZOrderOverride
            };

            // Collect all group IDs of this instance (root + all descendants)
            var allGroupIds = new HashSet<int> { group.ID };
            foreach (var descendant in group.GetDescendantGroups())
            {
                allGroupIds.Add(descendant.ID);
            }

            // Map the source instance's control IDs to the duplicated control IDs
            var duplicatedControlIds = new Dictionary<string, string>();
            foreach (var control in duplicatedScreen.Controls.Where(c => allGroupIds.Contains(c.GroupNumber)))
            {
                // Controls without a reference ID are not part of the component and are skipped.
                if (!control.SourceControlId.IsNotNullOrEmpty()) continue;

                newInstance.ControlIdMap[control.SourceControlId] = control.ID;
                // duplicatedControlIds translates the source instance's control IDs to the
                // duplicated IDs. Override keys are "controlId.property", so they must be
                // rewritten to the new IDs.
                if (sourceInstance.ControlIdMap.TryGetValue(control.SourceControlId, out var sourceControlId))
                {
                    duplicatedControlIds[sourceControlId] = control.ID;
                }
            }

            // Build group ID map by matching group order
            var masterGroup = GetMasterGroup(definition);
            if (masterGroup != null)
            {
                newInstance.GroupIdMap[masterGroup.ID] = group.ID;
                var masterDescendants = masterGroup.GetDescendantGroups().ToList();
                var instanceDescendants = group.GetDescendantGroups().ToList();
                for (int i = 0; i < masterDescendants.Count && i < instanceDescendants.Count; i++)
                {
                    newInstance.GroupIdMap[masterDescendants[i].ID] = instanceDescendants[i].ID;
                }
            }

            // Carry over overridden properties to the duplicated controls
            foreach (var propKey in sourceInstance.OverriddenProperties)
            {
                var dotIndex = propKey.IndexOf('.');
                // A key with no dot, or one that starts with a dot, has no control part and is
                // dropped.
                if (dotIndex <= 0) continue;

                var oldControlId = propKey.Substring(0, dotIndex);
                // Only the first dot separates the control from the property. "Margin.Relative"
                // keeps its inner dot.
                var propName = propKey.Substring(dotIndex + 1);
                if (duplicatedControlIds.TryGetValue(oldControlId, out var newControlId))
                {
                    newInstance.OverriddenProperties.Add(newControlId + "." + propName);
                }
            }

            // A new list is created so the two instances do not share one RemovedMasterControlIds
            // collection.
            newInstance.RemovedMasterControlIds = new List<string>(sourceInstance.RemovedMasterControlIds);

            group.ComponentInstanceId = newInstance.InstanceId;
            package.ComponentInstances.Add(newInstance);
        }
    }

    /*=============================================================
    * Propagation
    *============================================================*/

    /// <summary>
    /// Propagates a single property change from the master to all instances that haven't overridden it.
    /// Previously overridden properties are left untouched.
    /// Returns a dictionary keyed by instance ID, containing the old value of the property for each instance that was changed.
    /// </summary>
    public static Dictionary<string, (string ControlId, object? OldValue)>? PropagatePropertyChange(
        ComponentDefinitionInfo definition,
        string masterControlId,
        string propertyName,
        object? newValue)
    {
        var package = ObdenixProject.Package;
        if (package == null || definition == null)
            return null;

        // Don't propagate Name changes
        if (propertyName == "Name") return null;

        var oldValues = new Dictionary<string, (string ControlId, object? OldValue)>();
        var allInstances = package.ComponentInstances.GetByComponentId(definition.ComponentId);

        // Reflection writes below run inside this scope with UndoPropertySpecials set. The scope
        // ends when the method returns.
        using var scope = ObjectContext.BeginScope(true);
        ObjectContext.Set(ObjectContextID.UndoPropertySpecials, true);

        foreach (var instance in allInstances)
        {
            if (instance.InstanceId == definition.MasterInstanceId) continue;

            // Find the corresponding control in this instance
            if (!instance.ControlIdMap.TryGetValue(masterControlId, out var instanceControlId)) continue;

            var propKey = $"{instanceControlId}.{propertyName}";

            // Skip if this property has been overridden
            if (instance.OverriddenProperties.Contains(propKey)) continue;

            var screen = package.Screens.TryGetOrDefault(instance.ScreenIndex);
            if (screen == null) continue;

            var control = screen.Controls.GetByID(instanceControlId);
            if (control == null) continue;

            // Set the property via reflection
            var prop = control.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
            // A property missing on this control type is skipped silently, with no entry in the
            // result.
            if (prop == null) continue;

            // Capture the old value before overwriting
            var oldValue = prop.GetValue(control);
            // The result is keyed by instance ID, one entry per instance, because each instance
            // maps the reference ID to at most one control.
            oldValues[instance.InstanceId] = (instanceControlId, oldValue);

            // Each slave gets its own clone of an ICloneable value, so later edits of one control
            // do not alter another through a shared object.
            var cloneableValue = newValue is ICloneable cloneable ? cloneable.Clone() : newValue;
            prop.SetValue(control, cloneableValue);
        }

        return oldValues;
    }

    /// <summary>
    /// Syncs structural changes (added/removed controls) from the master instance to all slave instances.
    /// </summary>
    public static List<(string InstanceId, int ScreenIndex, ControlInfo Clone, string MasterControlId, bool IsAdded)> PropagateStructuralChange(
        ComponentDefinitionInfo definition)
    {
        var result = new List<(string InstanceId, int ScreenIndex, ControlInfo Clone, string MasterControlId, bool IsAdded)>();
        var package = ObdenixProject.Package;
        if (package == null || definition == null) return result;

        var allInstances = package.ComponentInstances.GetByComponentId(definition.ComponentId).ToList();
        var masterInstance = GetMasterInstance(definition);
        if (masterInstance == null) return result;

        var masterScreen = package.Screens.TryGetOrDefault(masterInstance.ScreenIndex);
        var masterRefIds = new HashSet<string>(masterInstance.ControlIdMap.Keys);

        foreach (var instance in allInstances)
        {
            if (instance.InstanceId == definition.MasterInstanceId) continue;

            var screen = package.Screens.TryGetOrDefault(instance.ScreenIndex);
            if (screen == null) continue;

            // Phase 1: Sync added controls
            var usedNames = GetUsedControlNames(screen);

            // Find added controls (refIds that exist in master but not in slave and were not removed from the slave)
            foreach (var refId in masterRefIds)
            {
                // A reference ID the user deleted from this slave stays deleted. Otherwise every
                // structural sync would bring back controls removed from the instance.
                if (instance.RemovedMasterControlIds.Contains(refId)) continue;
                if (instance.ControlIdMap.ContainsKey(refId)) continue;
                if (!masterInstance.ControlIdMap.TryGetValue(refId, out var masterControlId)) continue;
                
                var masterControl = masterScreen?.Controls.GetByID(masterControlId);
                if (masterControl == null) continue;

                // Clone the master control
                var clone = masterControl.Clone() as ControlInfo;
                var newId = Guid.NewGuid().ToString("N");
                clone.ID = newId;
                clone.SourceControlId = refId;

                // Make name unique
                MakeControlNamesUnique(clone, usedNames);

                // Update group number
                if (instance.GroupIdMap.TryGetValue(clone.GroupNumber, out var slaveGroupId))
                {
                    clone.GroupNumber = slaveGroupId;
                }

                // Adjust position so recreated control aligns with master's relative layout
                if (clone.Margin != null && instance.ControlIdMap.Count > 0)
                {
                    foreach (var kvp in instance.ControlIdMap)
                    {
                        var masterRef = GetMasterControl(definition, kvp.Key);
                        var slaveRef = screen.Controls.GetByID(kvp.Value);
                        // Only the first mapped pair with margins on both sides gives the offset
                        // between slave and master. This assumes the slave was laid out as one
                        // rigid translation of the master.
                        if (masterRef?.Margin != null && slaveRef?.Margin != null)
                        {
                            var offsetX = slaveRef.Margin.Left - masterRef.Margin.Left;
                            var offsetY = slaveRef.Margin.Top - masterRef.Margin.Top;
                            clone.Margin = new ThicknessInfo(
                                Math.Max(0, clone.Margin.Left + offsetX),
                                Math.Max(0, clone.Margin.Top + offsetY),
                                0, 0);
                            break;
                        }
                    }
                }

                // Determine insertion position: before the slave counterpart of the next mapped master control,
                // otherwise after the slave counterpart of the previous one
                int insertIndex = -1;
                if (masterScreen != null)
                {
                    int masterIdx = -1;
                    for (int i = 0; i < masterScreen.Controls.Count; i++)
                    {
                        if (masterScreen.Controls[i].ID == masterControlId) { masterIdx = i; break; }
                    }

                    if (masterIdx >= 0)
                    {
                        for (int mi = masterIdx + 1; mi < masterScreen.Controls.Count; mi++)
                        {
                            var afterMasterId = masterScreen.Controls[mi].ID;
                            string afterRefId = null;
                            foreach (var kvp in masterInstance.ControlIdMap)
                            {
                                if (kvp.Value == afterMasterId && afterMasterId != masterControlId)
                                {
                                    afterRefId = kvp.Key;
                                    break;
                                }
                            }

                            if (afterRefId != null && instance.ControlIdMap.TryGetValue(afterRefId, out var afterSlaveId))
                            {
                                for (int si = 0; si < screen.Controls.Count; si++)
                                {
                                    if (screen.Controls[si].ID == afterSlaveId)
                                    {
                                        insertIndex = si;
                                        break;
                                    }
                                }
                                // The loop stops at the first neighbour whose reference ID is
                                // mapped in this slave, even when its control is missing from the
                                // screen. In that case insertIndex stays -1 and the fallback
                                // search runs.
                                break;
                            }
                        }

                        if (insertIndex < 0)
                        {
                            for (int mi = masterIdx - 1; mi >= 0; mi--)
                            {
                                var beforeMasterId = masterScreen.Controls[mi].ID;
                                string beforeRefId = null;
                                foreach (var kvp in masterInstance.ControlIdMap)
                                {
                                    if (kvp.Value == beforeMasterId && beforeMasterId != masterControlId)
                                    {
                                        beforeRefId = kvp.Key;
                                        break;
                                    }
                                }

                                if (beforeRefId != null && instance.ControlIdMap.TryGetValue(beforeRefId, out var beforeSlaveId))
                                {
                                    for (int si = 0; si < screen.Controls.Count; si++)
                                    {
                                        if (screen.Controls[si].ID == beforeSlaveId)
                                        {
                                            insertIndex = si + 1;
                                            break;
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }

                EnsureUniqueControlNames(new[] { clone }, screen);

                if (insertIndex >= 0)
                {
                    screen.Controls.AddAtIndex(clone, insertIndex);
                }
                else
                {
                    screen.Controls.AddAtTop(clone);
                }

                instance.ControlIdMap[refId] = newId;
                result.Add((instance.InstanceId, instance.ScreenIndex, clone, refId, true));
            }

            // Phase 2: Sync removed controls
            var toRemove = new List<(string RefId, ControlInfo Control)>();
            foreach (var kvp in instance.ControlIdMap)
            {
                if (!masterRefIds.Contains(kvp.Key))
                {
                    var slaveControl = screen.Controls.GetByID(kvp.Value);
                    if (slaveControl != null)
                    {
                        screen.Controls.Remove(slaveControl);
                        result.Add((instance.InstanceId, instance.ScreenIndex, slaveControl, kvp.Key, false));
                    }
                    toRemove.Add((kvp.Key, slaveControl));
                }
            }

            foreach (var (refId, _) in toRemove)
            {
                instance.ControlIdMap.Remove(refId);
            }
        }

        return result;
    }

    /// <summary>
    /// Syncs z-order from the master instance to all slave instances that have no z-order override.
    /// </summary>
    public static List<(string InstanceId, int ScreenIndex, List<(string MasterCtrlId, int Index)> Orders)> PropagateZOrderChange(
        ComponentDefinitionInfo definition)
    {
        var savedOrders = new List<(string, int, List<(string MasterCtrlId, int Index)>)>();
        var package = ObdenixProject.Package;
        if (package == null || definition == null) return savedOrders;

        var masterInstance = GetMasterInstance(definition);
        if (masterInstance == null) return savedOrders;

        var masterScreen = package.Screens.TryGetOrDefault(masterInstance.ScreenIndex);
        if (masterScreen == null) return savedOrders;

        // Build master order as list of master control IDs
        var masterOrder = new List<string>();
        foreach (var control in masterScreen.Controls)
        {
            foreach (var kvp in masterInstance.ControlIdMap)
            {
                if (kvp.Value == control.ID)
                {
                    masterOrder.Add(kvp.Key);
                    break;
                }
            }
        }

        if (masterOrder.Count == 0) return savedOrders;

        var allInstances = package.ComponentInstances.GetByComponentId(definition.ComponentId).ToList();

        foreach (var instance in allInstances)
        {
            if (instance.InstanceId == definition.MasterInstanceId) continue;
            if (instance.HasZOrderOverride) continue;

            var screen = package.Screens.TryGetOrDefault(instance.ScreenIndex);
            if (screen == null) continue;

            // Build current slave order for the controls belonging to this instance
            var slaveControlsWithRef = new List<(string RefId, ControlInfo Control, int CurrentIndex)>();
            for (int i = 0; i < screen.Controls.Count; i++)
            {
                foreach (var kvp in instance.ControlIdMap)
                {
                    if (kvp.Value == screen.Controls[i].ID)
                    {
                        slaveControlsWithRef.Add((kvp.Key, screen.Controls[i], i));
                        break;
                    }
                }
            }

            // Need at least 2 controls to reorder
            if (slaveControlsWithRef.Count < 2) continue;

            // Build target order: for shared refIds, use master's order
            var currentRefOrder = slaveControlsWithRef.Select(sc => sc.RefId).ToList();
            // This keeps the master's order restricted to the reference IDs present in this slave.
            // A slave that already matches it is left untouched, and nothing is added to the undo
            // list.
            var masterRefInSlave = masterOrder.Where(r => currentRefOrder.Contains(r)).ToList();

            if (!currentRefOrder.SequenceEqual(masterRefInSlave))
            {
                // Record original order for undo
                var origOrder = slaveControlsWithRef.Select(sc => (sc.Control.ID, sc.CurrentIndex)).ToList();
                savedOrders.Add((instance.InstanceId, instance.ScreenIndex, origOrder));

                // Get controls sorted by master order
                var reorderedControls = slaveControlsWithRef
                    .OrderBy(sc => masterOrder.IndexOf(sc.RefId))
                    .Select(sc => sc.Control)
                    .ToList();

                // The slave's controls keep the set of screen slots they already occupy and only
                // swap among them. Controls that do not belong to the instance keep their
                // positions. Example: slots 2,5,7 with order C,A,B become A,B,C at 2,5,7.
                var originalIndicesSorted = slaveControlsWithRef
                    .Select(sc => sc.CurrentIndex)
                    .OrderBy(i => i)
                    .ToList();

                // Remove only the relevant controls in reverse order
                foreach (var sc in slaveControlsWithRef.OrderByDescending(sc => sc.CurrentIndex))
                {
                    screen.Controls.Remove(sc.Control);
                }

                // Re-insert in new order at the same relative positions
                for (int i = 0; i < reorderedControls.Count; i++)
                {
                    screen.Controls.AddAtIndex(reorderedControls[i], originalIndicesSorted[i]);
                }
            }
        }

        return savedOrders;
    }

    /// <summary>
    /// Restores z-order from saved undo data. Each entry contains the screen index and
    /// a list of control IDs with their saved indices.
    /// </summary>
    public static void RestoreZOrder(List<(string, int, List<(string MasterCtrlId, int Index)>)> savedOrders)
    {
        var package = ObdenixProject.Package;
        if (package == null || savedOrders == null) return;

        foreach (var (_, screenIndex, masterControlIdAndIndices) in savedOrders)
        {
            var screen = package.Screens.TryGetOrDefault(screenIndex);
            if (screen == null) continue;

            // Resolve control IDs to current control objects in this screen
            var controls = new List<(ControlInfo Control, int Index)>();
            foreach (var pair in masterControlIdAndIndices)
            {
                var controlId = pair.Item1;
                var index = pair.Item2;
                var control = screen.Controls.GetByID(controlId);
                if (control != null)
                {
                    controls.Add((control, index));
                }
            }

            // With fewer than two controls still present, there is no order to restore.
            if (controls.Count < 2) continue;

            // Remove in reverse index order to preserve position
            foreach (var c in controls.OrderByDescending(c => screen.Controls.IndexOf(c.Control)))
            {
                var control = c.Control;
                screen.Controls.Remove(control);
            }

            // Re-add in ascending index order
            foreach (var c in controls.OrderBy(c => c.Index))
            {
                var control = c.Control;
                var index = c.Index;
                screen.Controls.AddAtIndex(control, index);
            }
        }
    }

    /*=============================================================
    * Reset / Detach
    *============================================================*/

    /// <summary>
    /// Resets an instance back to master values and removes all overrides.
    /// Returns a dictionary mapping "controlId.propertyName" to the old value for undo.
    /// </summary>
    public static Dictionary<string, object?> ResetToMaster(ComponentInstanceInfo instance)
    {
        var package = ObdenixProject.Package;
        if (package == null || instance == null) return null;

        var definition = package.ComponentDefinitions.GetByComponentId(instance.ComponentId);
        if (definition == null) return null;

        var screen = package.Screens.TryGetOrDefault(instance.ScreenIndex);
        if (screen == null) return null;

        var oldValues = new Dictionary<string, object?>();

        // Restore all overridden properties from master (excluding Name)
        foreach (var propKey in instance.OverriddenProperties.ToList())
        {
            // The key is split on every dot and the property part is rejoined, so
            // "id.Margin.Relative" becomes "Margin.Relative".
            var parts = propKey.Split('.');
            if (parts.Length < 2) continue;

            var instanceControlId = parts[0];
            var propName = string.Join(".", parts.Skip(1));

            // Never reset Name
            if (propName == "Name") continue;

            var control = screen.Controls.GetByID(instanceControlId);
            if (control == null) continue;

            // Find the master control via reference ID
            var referenceId = instance.ControlIdMap.FirstOrDefault(kvp => kvp.Value == instanceControlId).Key;
            if (referenceId == null) continue;

            var masterControl = GetMasterControl(definition, referenceId);
            if (masterControl == null) continue;

            // Handle Relative positioning as a separate concept:
            // It's a relative margin offset, not a standard property
            if (propName == "Margin.Relative")
            {
                if (control.Margin != null && masterControl.Margin != null)
                {
                    // Save old margin for undo
                    oldValues[propKey] = control.Margin.Clone();

                    // Calculate the offset between this instance and the master
                    // using the first other control of the instance
                    double? relOffsetX = null;
                    double? relOffsetY = null;
                    foreach (var kvp in instance.ControlIdMap)
                    {
                        if (kvp.Value == instanceControlId) continue;
                        var otherInstance = screen.Controls.GetByID(kvp.Value);
                        var otherMaster = GetMasterControl(definition, kvp.Key);
                        if (otherInstance?.Margin != null && otherMaster?.Margin != null)
                        {
                            relOffsetX = otherInstance.Margin.Left - otherMaster.Margin.Left;
                            relOffsetY = otherInstance.Margin.Top - otherMaster.Margin.Top;
                            break;
                        }
                    }

                    // If no other control gives an offset, the Margin.Relative override is still
                    // cleared below, but the margin stays as it is. Its old value is still
                    // recorded.
                    if (relOffsetX != null && relOffsetY != null)
                    {
                        // Apply: absolute = master + relOffset
                        var newLeft = Math.Max(0, relOffsetX.Value + masterControl.Margin.Left);
                        var newTop = Math.Max(0, relOffsetY.Value + masterControl.Margin.Top);
                        
                        // Clamp to screen bounds
                        var screenW = package.ScreenSize?.Width ?? double.MaxValue;
                        var screenH = package.ScreenSize?.Height ?? double.MaxValue;
                        // Here there is no zero floor after the upper clamp, unlike in
                        // SyncRelativePositionForControl, so a control wider than the screen can
                        // get a negative left margin.
                        newLeft = Math.Min(newLeft, screenW - control.Width);
                        newTop = Math.Min(newTop, screenH - control.Height);
                        
                        control.Margin = new ThicknessInfo(newLeft, newTop, 0, 0);
                    }
                }
            }
            else
            {
                // Normal property: save old value, set to master
                var prop = control.GetType().GetProperty(propName, BindingFlags.Public | BindingFlags.Instance);
                if (prop == null) continue;

                oldValues[propKey] = prop.GetValue(control);
                var masterValue = prop.GetValue(masterControl);
                prop.SetValue(control, masterValue);
            }
        }

        // Overrides are cleared even for keys that were skipped above, such as Name keys or keys
        // for missing controls.
        instance.OverriddenProperties.Clear();

        // Restore removed controls
        if (instance.RemovedMasterControlIds.Count > 0)
        {
            var masterInstance = GetMasterInstance(definition);
            var masterScreen = package.Screens.TryGetOrDefault(masterInstance?.ScreenIndex ?? -1);
            if (masterInstance != null && masterScreen != null)
            {
                var usedNames = GetUsedControlNames(screen);
                foreach (var refId in instance.RemovedMasterControlIds.ToList())
                {
                    if (!masterInstance.ControlIdMap.TryGetValue(refId, out var masterControlId)) continue;
                    var masterControl = masterScreen.Controls.GetByID(masterControlId);
                    if (masterControl == null) continue;

                    // Clone from master
                    var clone = masterControl.Clone() as ControlInfo;
                    var newId = Guid.NewGuid().ToString("N");
                    clone.ID = newId;
                    clone.SourceControlId = refId;
                    MakeControlNamesUnique(clone, usedNames);

                    // Update group number
                    if (instance.GroupIdMap.TryGetValue(clone.GroupNumber, out var slaveGroupId))
                    {
                        clone.GroupNumber = slaveGroupId;
                    }

                    // Adjust position relative to existing controls
                    if (clone.Margin != null && instance.ControlIdMap.Count > 0)
                    {
                        foreach (var kvp in instance.ControlIdMap)
                        {
                            var masterRef = GetMasterControl(definition, kvp.Key);
                            var slaveRef = screen.Controls.GetByID(kvp.Value);
                            if (masterRef?.Margin != null && slaveRef?.Margin != null)
                            {
                                var offsetX = slaveRef.Margin.Left - masterRef.Margin.Left;
                                var offsetY = slaveRef.Margin.Top - masterRef.Margin.Top;
                                clone.Margin = new ThicknessInfo(
                                    Math.Max(0, clone.Margin.Left + offsetX),
                                    Math.Max(0, clone.Margin.Top + offsetY),
                                    0, 0);
                                break;
                            }
                        }
                    }

                    // Insert at correct position
                    int insertIndex = -1;
                    {
                        int masterIdx = -1;
                        for (int i = 0; i < masterScreen.Controls.Count; i++)
                        {
                            if (masterScreen.Controls[i].ID == masterControlId) { masterIdx = i; break; }
                        }

                        if (masterIdx >= 0)
                        {
                            for (int mi = masterIdx + 1; mi < masterScreen.Controls.Count; mi++)
                            {
                                var afterMasterId = masterScreen.Controls[mi].ID;
                                string afterRefId = null;
                                foreach (var kvp in masterInstance.ControlIdMap)
                                {
                                    if (kvp.Value == afterMasterId && afterMasterId != masterControlId)
                                    {
                                        afterRefId = kvp.Key;
                                        break;
                                    }
                                }

                                if (afterRefId != null && instance.ControlIdMap.TryGetValue(afterRefId, out var afterSlaveId))
                                {
                                    for (int si = 0; si < screen.Controls.Count; si++)
                                    {
                                        if (screen.Controls[si].ID == afterSlaveId)
                                        {
                                            insertIndex = si;
                                            break;
                                        }
                                    }
                                    break;
                                }
                            }

                            if (insertIndex < 0)
                            {
                                for (int mi = masterIdx - 1; mi >= 0; mi--)
                                {
                                    var beforeMasterId = masterScreen.Controls[mi].ID;
                                    string beforeRefId = null;
                                    foreach (var kvp in masterInstance.ControlIdMap)
                                    {
                                        if (kvp.Value == beforeMasterId && beforeMasterId != masterControlId)
                                        {
                                            beforeRefId = kvp.Key;
                                            break;
                                        }
                                    }

                                    if (beforeRefId != null && instance.ControlIdMap.TryGetValue(beforeRefId, out var beforeSlaveId))
                                    {
                                        for (int si = 0; si < screen.Controls.Count; si++)
                                        {
                                            if (screen.Controls[si].ID == beforeSlaveId)
                                            {
                                                insertIndex = si + 1;
                                                break;
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    EnsureUniqueControlNames(new[] { clone }, screen);
                    if (insertIndex >= 0)
                    {
                        screen.Controls.AddAtIndex(clone, insertIndex);
                    }
                    else
                    {
                        screen.Controls.AddAtTop(clone);
                    }
                    instance.ControlIdMap[refId] = newId;
                }
            }
            instance.RemovedMasterControlIds.Clear();
        }

        // Remove added controls (controls in the instance's groups that are not mapped to the master)
        var group = ControlGroupInfoCollectionExtensions.Get(screen.Groups, instance.ScreenGroupId);
        if (group != null)
        {
            var allSlaveGroupIds = new HashSet<int> { group.ID };
            foreach (var descendant in group.GetDescendantGroups())
            {
                allSlaveGroupIds.Add(descendant.ID);
            }

            // Any control inside the instance's groups that is not in ControlIdMap counts as added
            // locally and is removed. Controls restored just above are already mapped, so they
            // stay.
            var registeredControlIds = new HashSet<string>(instance.ControlIdMap.Values);

            var addedControls = screen.Controls
                .Where(c => allSlaveGroupIds.Contains(c.GroupNumber) && !registeredControlIds.Contains(c.ID))
                .ToList();

            foreach (var control in addedControls)
            {
                screen.Controls.Remove(control);
                // Removed added controls are stored under "__removed__" plus the control ID. The
                // z-order snapshot is stored under "__zorder__". These keys share the dictionary
                // with "controlId.property" keys, so the undo side must tell them apart.
                oldValues[$"__removed__{control.ID}"] = control.Clone();
            }
        }

        // Restore z-order from master
        if (instance.HasZOrderOverride)
        {
            var masterInstance = GetMasterInstance(definition);
            var masterScreen = package.Screens.TryGetOrDefault(masterInstance?.ScreenIndex ?? -1);
            if (masterInstance != null && masterScreen != null)
            {
                var masterOrder = new List<string>();
                foreach (var control in masterScreen.Controls)
                {
                    foreach (var kvp in masterInstance.ControlIdMap)
                    {
                        if (kvp.Value == control.ID)
                        {
                            masterOrder.Add(kvp.Key);
                            break;
                        }
                    }
                }

                var slaveControlsWithRef = new List<(string RefId, ControlInfo Control, int CurrentIndex)>();
                for (int i = 0; i < screen.Controls.Count; i++)
                {
                    foreach (var kvp in instance.ControlIdMap)
                    {
                        if (kvp.Value == screen.Controls[i].ID)
                        {
                            slaveControlsWithRef.Add((kvp.Key, screen.Controls[i], i));
                            break;
                        }
                    }
                }

                if (slaveControlsWithRef.Count >= 2)
                {
                    var currentRefOrder = slaveControlsWithRef.Select(sc => sc.RefId).ToList();
                    var masterRefInSlave = masterOrder.Where(r => currentRefOrder.Contains(r)).ToList();

                    if (!currentRefOrder.SequenceEqual(masterRefInSlave))
                    {
                        // Save current order for undo
                        var savedOrder = slaveControlsWithRef.Select(sc => (sc.Control.ID, sc.CurrentIndex)).ToList();
                        oldValues["__zorder__"] = savedOrder;

                        var reorderedControls = slaveControlsWithRef
                            .OrderBy(sc => masterOrder.IndexOf(sc.RefId))
                            .Select(sc => sc.Control)
                            .ToList();

                        var originalIndicesSorted = slaveControlsWithRef
                            .Select(sc => sc.CurrentIndex)
                            .OrderBy(i => i)
                            .ToList();

                        foreach (var sc in slaveControlsWithRef.OrderByDescending(sc => sc.CurrentIndex))
                        {
                            screen.Controls.Remove(sc.Control);
                        }

                        for (int i = 0; i < reorderedControls.Count; i++)
                        {
                            screen.Controls.AddAtIndex(reorderedControls[i], originalIndicesSorted[i]);
                        }
                    }
                }
            }
            // The flag is cleared even when the master or its screen cannot be found and the order
            // is left unchanged.
            instance.HasZOrderOverride = false;
        }

        return oldValues;
    }

    /// <summary>
    /// Resets a single property of an instance back to the master value and removes the override.
    /// Returns the old value for undo, or null if not applicable.
    /// </summary>
    public static object? ResetPropertyToMaster(ComponentInstanceInfo instance, string instanceControlId, string propertyName)
    {
        var package = ObdenixProject.Package;
        if (package == null || instance == null) return null;

        // Never reset Name property
        if (propertyName == "Name") return null;

        var definition = package.ComponentDefinitions.GetByComponentId(instance.ComponentId);
        if (definition == null) return null;

        var screen = package.Screens.TryGetOrDefault(instance.ScreenIndex);
        if (screen == null) return null;

        var propKey = $"{instanceControlId}.{propertyName}";
        // Only a property that is marked as overridden can be reset. Otherwise the result is null,
        // the same as every failure path.
        if (!instance.OverriddenProperties.Contains(propKey)) return null;

        var control = screen.Controls.GetByID(instanceControlId);
        if (control == null) return null;

        // Find the master control via reference ID
        var referenceId = instance.ControlIdMap.FirstOrDefault(kvp => kvp.Value == instanceControlId).Key;
        if (referenceId == null) return null;

        var masterControl = GetMasterControl(definition, referenceId);
        if (masterControl == null) return null;

        var prop = control.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
        if (prop == null) return null;

        // Save old value and set to master
        var oldValue = prop.GetValue(control);
        var masterValue = prop.GetValue(masterControl);
        prop.SetValue(control, masterValue);

        instance.OverriddenProperties.Remove(propKey);
        return oldValue;
    }

    /// <summary>
    /// Detaches a specific instance (removes from component tracking).
    /// The group itself remains but loses its ComponentInstanceId link.
    /// </summary>
    public static void DetachInstance(ComponentInstanceInfo instance)
    {
        var package = ObdenixProject.Package;
        if (package == null || instance == null) return;

        var screen = package.Screens.TryGetOrDefault(instance.ScreenIndex);
        if (screen == null) return;

        // Remove the component instance link from the group
        var group = screen.Groups.GetAll().FirstOrDefault(g => g.ComponentInstanceId == instance.InstanceId);
        if (group != null)
        {
            group.ComponentInstanceId = null;
        }

        // Remove source control IDs from controls
        foreach (var kvp in instance.ControlIdMap)
        {
            var control = screen.Controls.GetByID(kvp.Value);
            if (control != null)
            {
                control.SourceControlId = null;
            }
        }

        package.ComponentInstances.Remove(instance);
    }

    /// <summary>
    /// Deletes a component definition and all its instances.
    /// If promoteInstance is specified and belongs to the component, it is handed to PromoteInstanceToMaster instead.
    /// </summary>
    public static void DeleteComponent(ComponentDefinitionInfo definition, ComponentInstanceInfo? promoteInstance = null)
    {
        var package = ObdenixProject.Package;
        if (package == null || definition == null) return;

        var instances = package.ComponentInstances.GetByComponentId(definition.ComponentId).ToList();

        // If promoting a slave instance, make it the new master
        if (promoteInstance != null && instances.Contains(promoteInstance))
        {
            PromoteInstanceToMaster(definition, promoteInstance);
            return;
        }

        // Remove all instances (detach from screen)
        foreach (var instance in instances)
        {
            DetachInstance(instance);
        }

        // Remove the definition
        package.ComponentDefinitions.Remove(definition);
    }

    /*=============================================================
    * Query / Lookup
    *============================================================*/

    /// <summary>
    /// Checks if a group is part of a component instance.
    /// </summary>
    public static bool IsComponentInstance(ControlGroupInfo? group)
    {
        return group?.ComponentInstanceId != null;
    }

    /// <summary>
    /// Checks if a component instance is the master instance.
    /// </summary>
    public static bool IsMasterInstance(ComponentInstanceInfo? instance)
    {
        if (instance == null) return false;
        var definition = GetDefinition(instance);
        return definition?.MasterInstanceId == instance.InstanceId;
    }

    /// <summary>
    /// Sets the master instance for a component definition.
    /// </summary>
    public static void SetMasterInstance(string componentId, string instanceId)
    {
        var package = ObdenixProject.Package;
        var definition = package?.ComponentDefinitions.GetByComponentId(componentId);
        if (definition != null)
        {
            definition.MasterInstanceId = instanceId;
        }
    }

    /// <summary>
    /// Gets the component definition for an instance.
    /// </summary>
    public static ComponentDefinitionInfo? GetDefinition(ComponentInstanceInfo instance)
    {
        var package = ObdenixProject.Package;
        if (package == null || instance == null) return null;
        return package.ComponentDefinitions.GetByComponentId(instance.ComponentId);
    }

    /// <summary>
    /// Gets the master instance for a definition.
    /// </summary>
    /// <summary>
    /// After a rename, the master group carries the component's name again (a component takes its
    /// master group's name when it is created); made unique among the screen's other groups.
    /// </summary>
    public static void SyncMasterRenameIfMaster(ComponentDefinitionInfo definition)
    {
        var masterInstance = GetMasterInstance(definition);
        if (masterInstance == null) return;

        RenameInstanceGroup(masterInstance, definition.Name);
    }

    /// <summary>
    /// After a rename, every other instance's group is named after the component as a new
    /// instance is ("Name_1", made unique among the screen's other groups).
    /// </summary>
    public static void SyncAllInstances(IEnumerable<ComponentInstanceInfo> instances)
    {
        foreach (var instance in instances.ToList())
        {
            var definition = GetDefinition(instance);
            if (definition == null || IsMasterInstance(instance)) continue;

            RenameInstanceGroup(instance, definition.Name + "_1");
        }
    }

    private static void RenameInstanceGroup(ComponentInstanceInfo instance, string name)
    {
        var screen = ObdenixProject.Package?.Screens.TryGetOrDefault(instance.ScreenIndex);
        var group = screen == null ? null : ControlGroupInfoCollectionExtensions.Get(screen.Groups, instance.ScreenGroupId);
        if (group == null || string.IsNullOrWhiteSpace(name)) return;

        var otherNames = screen.Groups.GetAll().Where(g => g != group).Select(g => g.Name).ToArray();
        group.Name = NameHelper.CreateUniqueName(name, otherNames, 0);
    }

    public static ComponentInstanceInfo? GetMasterInstance(ComponentDefinitionInfo? definition)
    {
        var package = ObdenixProject.Package;
        if (package == null || definition?.MasterInstanceId == null) return null;
        return package.ComponentInstances.GetByInstanceId(definition.MasterInstanceId);
    }

    /// <summary>
    /// Gets the master group (root group of master instance) for a definition.
    /// </summary>
    public static ControlGroupInfo? GetMasterGroup(ComponentDefinitionInfo? definition)
    {
        var package = ObdenixProject.Package;
        if (package == null || definition == null) return null;

        var masterInstance = GetMasterInstance(definition);
        if (masterInstance == null) return null;

        var screen = package.Screens.TryGetOrDefault(masterInstance.ScreenIndex);
        if (screen == null) return null;

            return ControlGroupInfoCollectionExtensions.Get(screen.Groups, masterInstance.ScreenGroupId);
    }

    /// <summary>
    /// Gets all masters controls for a definition.
    /// </summary>
    public static List<ControlInfo> GetMasterControls(ComponentDefinitionInfo definition)
    {
        var package = ObdenixProject.Package;
        if (package == null || definition == null) return new List<ControlInfo>();

        var masterInstance = GetMasterInstance(definition);
        if (masterInstance == null) return new List<ControlInfo>();

        var screen = package.Screens.TryGetOrDefault(masterInstance.ScreenIndex);
        if (screen == null) return new List<ControlInfo>();

        var group = ControlGroupInfoCollectionExtensions.Get(screen.Groups, masterInstance.ScreenGroupId);
        if (group == null) return new List<ControlInfo>();

        // Collect all group IDs in the master component
        var allGroupIds = new HashSet<int> { group.ID };
        foreach (var descendant in group.GetDescendantGroups())
        {
            allGroupIds.Add(descendant.ID);
        }

        return screen.Controls
            .Where(c => allGroupIds.Contains(c.GroupNumber))
            .ToList();
    }

    /// <summary>
    /// Gets a master control by its reference ID.
    /// </summary>
    public static ControlInfo? GetMasterControl(ComponentDefinitionInfo definition, string referenceId)
    {
        var package = ObdenixProject.Package;
        if (package == null || definition == null || referenceId == null) return null;

        var masterInstance = GetMasterInstance(definition);
        if (masterInstance == null) return null;

        if (!masterInstance.ControlIdMap.TryGetValue(referenceId, out var controlId))
            return null;

        var screen = package.Screens.TryGetOrDefault(masterInstance.ScreenIndex);
        return screen?.Controls.GetByID(controlId);
    }

    /// <summary>
    /// Gets all instances for a component definition.
    /// </summary>
    public static IEnumerable<ComponentInstanceInfo> GetInstances(string componentId)
    {
        var package = ObdenixProject.Package;
        if (package == null) return Enumerable.Empty<ComponentInstanceInfo>();
        return package.ComponentInstances.GetByComponentId(componentId);
    }

    /// <summary>
    /// Gets the instance that a control belongs to, or null if not part of any component.
    /// </summary>
    public static ComponentInstanceInfo? GetInstanceForControl(ControlInfo control)
    {
        var package = ObdenixProject.Package;
        if (package == null || control == null) return null;

        // This is a linear scan over every instance in the package, and the first instance whose
        // map contains the control ID wins.
        foreach (var instance in package.ComponentInstances)
        {
            if (instance.ControlIdMap.Values.Contains(control.ID))
                return instance;
        }
        return null;
    }

    /// <summary>
    /// Gets the instance that a group belongs to directly, or null if not a component group.
    /// </summary>
    public static ComponentInstanceInfo? GetInstanceForGroup(ControlGroupInfo group)
    {
        var package = ObdenixProject.Package;
        if (package == null || group == null) return null;

        if (group.ComponentInstanceId == null) return null;
        return package.ComponentInstances.GetByInstanceId(group.ComponentInstanceId);
    }

    /// <summary>
    /// Gets the component instance for a screen group, walking up the parent chain.
    /// Returns null if the group is not part of any component instance.
    /// </summary>
    public static ComponentInstanceInfo? GetComponentInstanceForGroup(ScreenInfo screen, int groupId)
    {
        if (screen == null || groupId <= 0) return null;
        var currentGroupId = groupId;

        // Group IDs of 0 or less end the walk. They serve as the top-level parent, as
        // CloneGroupHierarchy's root parentId of 0 shows.
        while (currentGroupId > 0)
        {
            var group = ControlGroupInfoCollectionExtensions.Get(screen.Groups, currentGroupId);
            if (group == null) break;

            if (group.ComponentInstanceId != null)
                return ObdenixProject.Package?.ComponentInstances?.GetByInstanceId(group.ComponentInstanceId);

            currentGroupId = group.ParentID;
        }

        return null;
    }

    /*=============================================================
    * Control Registration
    *============================================================*/

    /// <summary>
    /// Registers a new control as part of the master instance.
    /// Called when an identical control is created in one instance and we need to map it.
    /// </summary>
    public static string? RegisterControlInComponent(
        ComponentDefinitionInfo definition,
        ComponentInstanceInfo masterInstance,
        ControlInfo screenControl)
    {
        if (definition == null || masterInstance == null || screenControl == null) return null;

        // Check if already registered
        if (masterInstance.ControlIdMap.ContainsValue(screenControl.ID))
            return null;

        // A new reference ID is created only for controls not yet in the master map. The same ID
        // is stored on the control, so later copies can be matched to it.
        var referenceId = Guid.NewGuid().ToString("N");
        masterInstance.ControlIdMap[referenceId] = screenControl.ID;
        screenControl.SourceControlId = referenceId;

        return referenceId;
    }

    /// <summary>
    /// Unregisters a control from the component (e.g., when it's deleted or moved to a non-component group).
    /// </summary>
    public static string? UnregisterControlFromComponent(
        ComponentDefinitionInfo definition,
        ComponentInstanceInfo masterInstance,
        ControlInfo screenControl)
    {
        if (definition == null || masterInstance == null || screenControl == null) return null;

        // Find the reference ID
        string? referenceId = null;
        foreach (var kvp in masterInstance.ControlIdMap)
        {
            if (kvp.Value == screenControl.ID)
            {
                referenceId = kvp.Key;
                break;
            }
        }

        if (referenceId == null) return null;

        // Only the master map entry is removed here. Slaves keep the reference ID until
        // PropagateStructuralChange deletes their counterparts.
        masterInstance.ControlIdMap.Remove(referenceId);
        screenControl.SourceControlId = null;

        return referenceId;
    }

    /// <summary>
    /// Marks a property as overridden for an instance.
    /// </summary>
    public static void MarkPropertyAsOverridden(ComponentInstanceInfo instance, string instanceControlId, string propertyName)
    {
        if (instance == null) return;
        // Name is never marked, matching propagation and reset, which never touch Name.
        if (propertyName == "Name") return;

        var propKey = $"{instanceControlId}.{propertyName}";
        instance.OverriddenProperties.Add(propKey);
    }

    /// <summary>
    /// Checks if a property has been overridden for an instance.
    /// </summary>
    public static bool IsPropertyOverridden(ComponentInstanceInfo instance, string instanceControlId, string propertyName)
    {
        if (instance == null) return false;
        var propKey = $"{instanceControlId}.{propertyName}";
        return instance.OverriddenProperties.Contains(propKey);
    }

    /// <summary>
    /// Applies a property change to all instances of the component except the master,
    /// skipping overridden properties.
    /// Returns the old values from propagation, or null if not applicable.
    /// </summary>
    public static Dictionary<string, (string ControlId, object? OldValue)>? ApplyPropertyToMaster(
        ComponentInstanceInfo sourceInstance, string instanceControlId,
        string propertyName, object? oldValue, object? newValue)
    {
        var package = ObdenixProject.Package;
        if (package == null || sourceInstance == null) return null;

        var definition = GetDefinition(sourceInstance);
        if (definition == null) return null;

        // Find master reference ID
        var referenceId = sourceInstance.ControlIdMap.FirstOrDefault(kvp => kvp.Value == instanceControlId).Key;
        if (referenceId == null) return null;

        // Special handling for Margin property: sync relative positioning to other instances
        if (propertyName == "Margin")
        {
            SyncRelativePositionForControl(sourceInstance, instanceControlId, definition, referenceId);
            return null; // Margin sync is handled separately, no PropagatePropertyChange needed
        }

        // Propagate to all other instances
        return PropagatePropertyChange(definition, referenceId, propertyName, newValue);
    }

    /// <summary>
    /// Syncs relative positioning after controls have been moved.
    /// For movements on the master: updates all instances' relative offsets.
    /// For movements on slaves: marks as overridden if offset differs from shared offset.
    /// </summary>
    public static void SyncRelativePositionsAfterMove(IEnumerable<ControlInfo> movedControls)
    {
        var package = ObdenixProject.Package;
        if (package == null) return;

        var controlsList = movedControls.ToList();

        // Track which controls in each master instance were moved
        var masterMovedIds = new Dictionary<string, HashSet<string>>();
        // The first pass gathers all master controls moved in this batch, so the second pass can
        // choose a reference control that did not move with them.
        foreach (var control in controlsList)
        {
            var inst = GetInstanceForControl(control);
            if (inst != null && IsMasterInstance(inst))
            {
                if (!masterMovedIds.TryGetValue(inst.InstanceId, out var set))
                {
                    set = new HashSet<string>();
                    masterMovedIds[inst.InstanceId] = set;
                }
                set.Add(control.ID);
            }
        }

        foreach (var control in controlsList)
        {
            var instance = GetInstanceForControl(control);
            if (instance == null) continue;

            if (IsMasterInstance(instance))
            {
                // Master was moved: sync offset for pairs involving this control,
                // but skip pairs where both controls were moved (pairwise offset unchanged)
                var definition = GetDefinition(instance);
                if (definition == null) continue;

                var refId = instance.ControlIdMap.FirstOrDefault(kvp => kvp.Value == control.ID).Key;
                if (refId != null)
                {
                    masterMovedIds.TryGetValue(instance.InstanceId, out var masterMoved);
                    SyncRelativePositionForControl(instance, control.ID, definition, refId, masterMoved);
                }
            }
            else
            {
                // Slave was moved: check if offset matches other instances
                CheckAndMarkRelativePositionOverride(instance, control.ID);
            }
        }
    }

    /// <summary>
    /// After a group resize/drag which moves all its controls, sync child control
    /// positions across all component instances so their relative offsets to
    /// non-group controls remain consistent with master.
    /// </summary>
    public static void PropagateGroupResize(ComponentDefinitionInfo definition)
    {
        var package = ObdenixProject.Package;
        if (package == null || definition == null) return;

        var masterInstance = GetMasterInstance(definition);
        if (masterInstance == null) return;

        var masterScreen = package.Screens.TryGetOrDefault(masterInstance.ScreenIndex);
        if (masterScreen == null) return;

        var allInstances = package.ComponentInstances.GetByComponentId(definition.ComponentId).ToList();

        using var scope = ObjectContext.BeginScope(true);
        ObjectContext.Set(ObjectContextID.UndoPropertySpecials, true);

        foreach (var instance in allInstances)
        {
            if (instance.InstanceId == definition.MasterInstanceId) continue;
            var screen = package.Screens.TryGetOrDefault(instance.ScreenIndex);
            if (screen == null) continue;

            // Calculate current offset between master's group and this instance's group
            double? groupOffsetX = null, groupOffsetY = null;
            foreach (var kvp in instance.ControlIdMap)
            {
                if (!masterInstance.ControlIdMap.TryGetValue(kvp.Key, out var masterControlId)) continue;
                var masterControl = masterScreen.Controls.GetByID(masterControlId);
                var instControl = screen.Controls.GetByID(kvp.Value);
                if (masterControl?.Margin != null && instControl?.Margin != null)
                {
                    groupOffsetX = instControl.Margin.Left - masterControl.Margin.Left;
                    groupOffsetY = instControl.Margin.Top - masterControl.Margin.Top;
                    break;
                }
            }
            // An instance with no mapped control pair present on both screens cannot be given an
            // offset and is skipped.
            if (!groupOffsetX.HasValue) continue;

            // Sync resize: set each child control's Width/Height from master
            foreach (var kvp in instance.ControlIdMap)
            {
                if (!masterInstance.ControlIdMap.TryGetValue(kvp.Key, out var masterControlId)) continue;
                var masterControl = masterScreen.Controls.GetByID(masterControlId);
                var instControl = screen.Controls.GetByID(kvp.Value);
                if (masterControl == null || instControl == null) continue;

                var relKey = kvp.Value + ".Margin.Relative";
                // Width, Height and position are all skipped for a control whose relative position
                // is overridden.
                if (instance.OverriddenProperties.Contains(relKey)) continue;

                instControl.Width = masterControl.Width;
                instControl.Height = masterControl.Height;
                if (masterControl.Margin != null)
                {
                    var newLeft = masterControl.Margin.Left + groupOffsetX.Value;
                    var newTop = masterControl.Margin.Top + groupOffsetY.Value;
                    // Here the zero floor is applied but there is no clamp to the screen size,
                    // unlike the other placement paths.
                    instControl.Margin = new ThicknessInfo(Math.Max(0, newLeft), Math.Max(0, newTop), 0, 0);
                }
            }
        }

    }

    /// <summary>
    /// Checks if a slave instance's control has moved relative to other controls.
    /// If the offset differs from the expected shared offset, marks the specific overridden relative position.
    /// </summary>
    public static void CheckAndMarkRelativePositionOverride(ComponentInstanceInfo instance, string instanceControlId)
    {
        if (instance == null) return;

        var definition = GetDefinition(instance);
        if (definition == null) return;

        var refId = instance.ControlIdMap.FirstOrDefault(kvp => kvp.Value == instanceControlId).Key;
        if (refId == null) return;

        var package = ObdenixProject.Package;
        if (package == null) return;

        var screen = package.Screens.TryGetOrDefault(instance.ScreenIndex);
        if (screen == null) return;

        var instanceControl = screen.Controls.GetByID(instanceControlId);
        if (instanceControl?.Margin == null) return;

        var masterControl = GetMasterControl(definition, refId);
        if (masterControl?.Margin == null) return;

        // Find another control (different from the one being moved) to compute the relative offset
        foreach (var kvp in instance.ControlIdMap)
        {
            if (kvp.Value == instanceControlId) continue;

            var otherSlaveControl = screen.Controls.GetByID(kvp.Value);
            var otherMasterControl = GetMasterControl(definition, kvp.Key);
            if (otherSlaveControl?.Margin == null || otherMasterControl?.Margin == null) continue;

            var masterOffsetX = masterControl.Margin.Left - otherMasterControl.Margin.Left;
            var masterOffsetY = masterControl.Margin.Top - otherMasterControl.Margin.Top;
            var instanceOffsetX = instanceControl.Margin.Left - otherSlaveControl.Margin.Left;
            var instanceOffsetY = instanceControl.Margin.Top - otherSlaveControl.Margin.Top;

            const double tolerance = 0.5;
            if (Math.Abs(instanceOffsetX - masterOffsetX) <= tolerance &&
                Math.Abs(instanceOffsetY - masterOffsetY) <= tolerance)
            {
                break;
            }

            // The override key is "controlId.Margin.Relative". Sync and reset check this key to
            // leave the control's placement alone.
            MarkPropertyAsOverridden(instance, instanceControlId, "Margin.Relative");
            break;
        }
    }

    /// <summary>
    /// Handles component cleanup when an instance is deleted.
    /// If it's the master, prompts user and deletes all instances + definition.
    /// If it's a slave, just detaches it.
    /// Returns true if the delete should proceed, false to cancel.
    /// </summary>
    public static bool HandleInstanceDeletion(ComponentInstanceInfo instance)
    {
        var package = ObdenixProject.Package;
        if (package == null || instance == null) return true;

        var definition = GetDefinition(instance);
        if (definition == null)
        {
            // No definition, just detach
            DetachInstance(instance);
            return true;
        }

        if (IsMasterInstance(instance))
        {
            // Ask user if they want to delete all instances
            var confirmed = MessageBoxHelper.Confirm(
                MainWindow.Current,
                ResourcesHelper.GetValue("DeleteMasterComponentInstance_Message_0_", definition.Name));

            // Cancelling returns false, so the caller must not delete. Every other path returns
            // true.
            if (!confirmed) return false;

            // Delete all instances
            var instances = package.ComponentInstances.GetByComponentId(definition.ComponentId).ToList();
            foreach (var inst in instances)
            {
                DetachInstance(inst);
            }

            package.ComponentDefinitions.Remove(definition);
            MainWindow.Current?.ViewModel?.CreatePackageExplorerItems(package);
            MainWindow.Current?.DesignerControlContainer?.RefreshComponentsToolbar();
        }
        else
        {
            // Just detach this slave
            DetachInstance(instance);
        }

        return true;
    }

    /*=============================================================
    * Private Helpers
    *============================================================*/

    /// <summary>
    /// Syncs the relative position of a control to all other instances.
    /// Calculates the offset between the source control and a reference control,
    /// then applies that offset to all other instances (unless overridden).
    /// </summary>
    private static void SyncRelativePositionForControl(
        ComponentInstanceInfo masterInstance, string instanceControlId,
        ComponentDefinitionInfo definition, string masterControlId,
        HashSet<string>? movedInstanceControlIds = null)
    {
        var package = ObdenixProject.Package;
        if (package == null) return;

        var masterScreen = package.Screens.TryGetOrDefault(masterInstance.ScreenIndex);
        if (masterScreen == null) return;

        var sourceControl = masterScreen.Controls.GetByID(instanceControlId);
        if (sourceControl?.Margin == null) return;

        // Find a reference control (one that was NOT moved, if any were moved)
        ControlInfo? referenceControl = null;
        string? referenceMasterControlId = null;
        ControlInfo? fallbackControl = null;
        string? fallbackMasterControlId = null;

        foreach (var kvp in masterInstance.ControlIdMap)
        {
            if (kvp.Value == instanceControlId) continue;

            var otherControl = masterScreen.Controls.GetByID(kvp.Value);
            if (otherControl?.Margin == null) continue;

            var isMoved = movedInstanceControlIds != null && movedInstanceControlIds.Contains(kvp.Value);

            if (!isMoved)
            {
                referenceControl = otherControl;
                referenceMasterControlId = kvp.Key;
                break;
            }

            if (fallbackControl == null)
            {
                fallbackControl = otherControl;
                fallbackMasterControlId = kvp.Key;
            }
        }

        // If all other controls were also moved, only use fallback if no movedIds filter was specified
        // Otherwise, skip sync - the pairwise offset between these controls is unchanged
        if (referenceControl == null)
        {
            // When every other mapped control moved together, their pairwise offsets are
            // unchanged, so nothing is synced. The fallback reference is used only when no moved
            // set was given or the set is empty.
            if (movedInstanceControlIds != null && movedInstanceControlIds.Count > 0) return;
            referenceControl = fallbackControl;
            referenceMasterControlId = fallbackMasterControlId;
        }

        if (referenceControl == null) return;

        // The offset is relative to the reference control, not absolute. Example: the source is at
        // 120,40 and the reference at 100,40, so the offset is 20,0; a slave whose reference sits
        // at 500,300 receives its control at 520,300.
        var offsetX = sourceControl.Margin.Left - referenceControl.Margin.Left;
        var offsetY = sourceControl.Margin.Top - referenceControl.Margin.Top;

        var allInstances = package.ComponentInstances.GetByComponentId(definition.ComponentId);

        // The scope flag is set before any Margin writes, so the writes below run with
        // UndoPropertySpecials on.
        using var scope = ObjectContext.BeginScope(true);
        ObjectContext.Set(ObjectContextID.UndoPropertySpecials, true);

        foreach (var instance in allInstances)
        {
            if (instance.InstanceId == definition.MasterInstanceId) continue;

            if (!instance.ControlIdMap.TryGetValue(masterControlId, out var targetInstanceControlId)) continue;
            if (!instance.ControlIdMap.TryGetValue(referenceMasterControlId, out var referenceInstanceControlId)) continue;

            // Skip if the relative position of this control has been overridden
            var relKey = $"{targetInstanceControlId}.Margin.Relative";
            if (instance.OverriddenProperties.Contains(relKey)) continue;

            var screen = package.Screens.TryGetOrDefault(instance.ScreenIndex);
            if (screen == null) continue;

            var instanceControl = screen.Controls.GetByID(targetInstanceControlId);
            if (instanceControl?.Margin == null) continue;

            // Check if the offset already matches
            var refInstanceControl = screen.Controls.GetByID(referenceInstanceControlId);
            if (refInstanceControl?.Margin == null) continue;

            var existingOffsetX = instanceControl.Margin.Left - refInstanceControl.Margin.Left;
            var existingOffsetY = instanceControl.Margin.Top - refInstanceControl.Margin.Top;

            // Offsets that already agree within half a unit on both axes are left alone, so
            // repeated syncs do not churn margins. CheckAndMarkRelativePositionOverride uses the
            // same 0.5 tolerance with <= instead of <.
            if (Math.Abs(existingOffsetX - offsetX) < 0.5 && Math.Abs(existingOffsetY - offsetY) < 0.5) continue;

            var newLeft = refInstanceControl.Margin.Left + offsetX;
            var newTop = refInstanceControl.Margin.Top + offsetY;

            var screenW = package.ScreenSize?.Width ?? double.MaxValue;
            var screenH = package.ScreenSize?.Height ?? double.MaxValue;
            // The upper bound is applied before the zero floor, so a control wider than the screen
            // ends at 0. Example: screen width 800, control width 900, newLeft = max(0, min(x,
            // -100)) = 0.
            newLeft = Math.Max(0, Math.Min(newLeft, screenW - instanceControl.Width));
            newTop = Math.Max(0, Math.Min(newTop, screenH - instanceControl.Height));

            instanceControl.Margin = new ThicknessInfo(newLeft, newTop, 0, 0);
        }
    }

    /// <summary>
    /// Gets all group IDs belonging to a component instance (root + all descendants).
    /// </summary>
    private static HashSet<int> GetAllGroupIds(int rootGroupId, ControlGroupInfoCollection groups)
    {
        var ids = new HashSet<int> { rootGroupId };
        if (groups == null) return ids;

        var group = ControlGroupInfoCollectionExtensions.Get(groups, rootGroupId);
        if (group != null)
        {
            foreach (var descendant in group.GetDescendantGroups())
            {
                ids.Add(descendant.ID);
            }
        }

        return ids;
    }

    /// <summary>
    /// Ensures cloned control names don't clash with existing controls in the screen.
    /// </summary>
    private static void EnsureUniqueControlNames(IEnumerable<ControlInfo> clones, ScreenInfo screen)
    {
        if (clones == null || screen == null) return;

        var existingNames = screen.Controls
            .Where(c => !string.IsNullOrWhiteSpace(c.Name))
            .Select(c => c.Name)
            .ToList();

        // Sub controls also count
        foreach (var control in screen.Controls)
        {
            // TileInfo's sub-controls are not counted as names.
            if (control.HasSubControls() && control is not TileInfo)
            {
                foreach (var sub in control.GetSubControls())
                {
                    existingNames.AddOrIgnore(sub.Name);
                }
            }
        }

        foreach (var clone in clones)
        {
            if (string.IsNullOrWhiteSpace(clone.Name)) continue;

            // Each name that is made unique is added to the list at once, so two clones in one
            // batch cannot both get the same name.
            clone.Name = NameHelper.CreateUniqueName(clone.Name, existingNames.ToArray(), 0);
            existingNames.Add(clone.Name);
        }
    }

    /// <summary>
    /// Clones a group hierarchy recursively for a new component instance.
    /// Creates new group IDs and maps old -> new group IDs.
    /// </summary>
    private static ControlGroupInfo CloneGroupHierarchy(
        ControlGroupInfo masterGroup,
        ControlGroupInfoCollection targetGroups,
        int parentId,
        Dictionary<int, int> groupIdMap,
        string? displayNameBase = null)
    {
        // Find a new ID that doesn't conflict
        var newId = ControlGroupInfoCollectionExtensions.CreateNewID(targetGroups);

        // Ensure uniqueness of newId against already assigned ids in the map
        foreach (var existingNewId in groupIdMap.Values)
        {
            // The recursive clones have not been added to targetGroups yet, so CreateNewID alone
            // would hand the same ID to every level. Raising past every ID already in the map
            // keeps them distinct.
            newId = Math.Max(newId, existingNewId + 1);
        }

        // Use a meaningful display name based on the component definition name
        // that doesn't clash with existing group names
        var existingGroupNames = ControlGroupInfoCollectionExtensions.GetAllGroupNames(targetGroups);
        // Only the root gets the definition name plus "_1", made unique. The recursive calls pass
        // no base, so descendants reuse their master group names, made unique.
        var displayName = displayNameBase != null
            ? NameHelper.CreateUniqueName(displayNameBase + "_1", existingGroupNames, 0)
            : ControlGroupInfoCollectionExtensions.CreateUniqueName(targetGroups, masterGroup.Name);

        var clonedGroup = new ControlGroupInfo
        {
            ID = newId,
            ParentID = parentId,
            Name = displayName,
            Fixed = masterGroup.Fixed,
            Visibility = masterGroup.Visibility,
            ConditionalFormatting = masterGroup.ConditionalFormatting,
            PackageExplorerItemInfo = masterGroup.PackageExplorerItemInfo?.Clone() as PackageExplorerItemInfo
        };

        // The map is filled in preorder, root first. InstantiateComponent's control remapping
        // relies on every master group ID appearing here.
        groupIdMap[masterGroup.ID] = newId;

        // Clone descendant groups recursively
        foreach (var descendant in masterGroup.Groups)
        {
            var clonedDescendant = CloneGroupHierarchy(descendant, targetGroups, newId, groupIdMap);
            clonedGroup.Groups.Add(clonedDescendant);
        }

        return clonedGroup;
    }

    /// <summary>
    /// Gets all used control names in a screen for uniqueness checks.
    /// </summary>
    private static List<string> GetUsedControlNames(ScreenInfo screen)
    {
        var names = new List<string>();
        if (screen == null) return names;

        foreach (var control in screen.Controls)
        {
            names.AddOrIgnore(control.Name);
            if (control.HasSubControls() && control is not TileInfo)
            {
                foreach (var sub in control.GetSubControls())
                {
                    names.AddOrIgnore(sub.Name);
                }
            }
        }

        return names;
    }

    /// <summary>
    /// Makes all names in a cloned control and its sub-controls unique.
    /// </summary>
    private static void MakeControlNamesUnique(ControlInfo control, List<string> usedNames)
    {
        if (control == null || usedNames == null) return;

        if (control.Name.IsNotNullOrWhiteSpace())
        {
            control.Name = NameHelper.CreateUniqueName(control.Name, usedNames.ToArray(), 0);
            usedNames.AddOrIgnore(control.Name);
        }

        if (control.HasSubControls() && control is not TileInfo)
        {
            foreach (var sub in control.GetSubControls())
            {
                // Sub-control names are passed on as they are, even when blank, unlike the
                // top-level name, which is skipped when blank.
                sub.Name = NameHelper.CreateUniqueName(sub.Name, usedNames.ToArray(), 0);
                usedNames.AddOrIgnore(sub.Name);
            }
        }
    }

    /// <summary>
    /// Points the definition's master to the given instance and detaches the previous master instance.
    /// </summary>
    private static void PromoteInstanceToMaster(ComponentDefinitionInfo definition, ComponentInstanceInfo promoteInstance)
    {
        var previousMaster = GetMasterInstance(definition);

        // Update the definition's master instance ID
        definition.MasterInstanceId = promoteInstance.InstanceId;

        if (previousMaster != null && previousMaster != promoteInstance)
            DetachInstance(previousMaster);
    }
}
