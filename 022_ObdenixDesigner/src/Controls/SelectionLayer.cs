/*
 * Tracks which control groups the designer has opened as selection layers, plus a set of single
 * selectable controls. The layers are a list of group IDs that starts from the root ID 0. Adding a
 * group also adds the parent IDs the model's group collection returns for it, and removing by one
 * ID removes that group's descendant IDs. GetClosestParentGroup and GetTopGroup walk a group's
 * parent chain upward to the nearest group whose ID is in the list.
 */
using System;
using Obdenix.Designer.DataModels;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// The debugger shows the layer IDs joined by commas.
    /// </summary>
    [DebuggerDisplay("{FormattedString,nq}")]
    internal class SelectionLayer
    {
        protected Designer Designer { get; }
        protected ControlGroupInfoCollection Groups => Designer.Model.Groups;
        /// <summary>
        /// Group IDs; ID 0 is the root and is put back by Reset.
        /// </summary>
        protected List<int> Layers { get; }
        protected List<ISelectable> Singles { get; }

        public int SinglesCount => Singles.Count;
        public string FormattedString => string.Join(",", Layers);
        public string FormattedSingles => string.Join(",", Singles.Cast<DesignerControl>().Select(c => c.Model as ControlInfo).Select(m => m.GetDisplayName(true, true, true)));

        public SelectionLayer(Designer designer)
        {
            Designer = designer.GetOrThrowIfNull(nameof(designer));

            // always add the root group (MainGroup or MasterGroup + ScreenSlot) to the parents
            Layers = new List<int>() { 0 };

            Singles = new List<ISelectable>();
        }

        public bool IsEmpty()
        {
            // Empty means only the root ID is left; a list with no entries at all does not count
            // as empty.
            return Layers.Count == 1 && Layers[0] == 0;
        }

        public bool Contains(int layer)
        {
            return Layers.Contains(layer);
        }

        public void Reset()
        {
            // When Layers has no entries, for example after Remove(0), Reset leaves both lists as
            // they are, Singles included.
            if (Layers.Count > 0)
            {
                Layers.Clear();
                // always add the root group (MainGroup or MasterGroup + ScreenSlot) to the parents
                Layers.Add(0);
                Singles.Clear();
            }
        }

        public void Set(int layer)
        {
            // Reset also clears Singles, so Set drops single controls too.
            Reset();
            Add(layer);
        }

        public void Add(int layer)
        {
            // If GetParentIDs returns null, the layer itself is not added either.
            var pIDs = Groups.GetParentIDs(layer);
            if (pIDs != null)
            {
                pIDs.Add(layer);
                foreach (var pID in pIDs)
                {
                    if (!Layers.Contains(pID))
                    {
                        Layers.Add(pID);
                    }
                }
            }
        }

        public void Remove(int layer)
        {
            // A call with one argument, such as Remove(5), binds to this overload rather than the
            // params one, so it removes descendant IDs.
            var dIDs = Groups.Get(layer).GetDescendantGroupIDs(true);
            if (dIDs != null)
            {
                foreach (var id in dIDs)
                {
                    if (Layers.Contains(id))
                    {
                        Layers.Remove(id);
                    }
                }
            }
        }

        /// <summary>
        /// Removes exactly the given IDs and no descendants; reached with two or more arguments or
        /// an explicit array.
        /// </summary>
        public void Remove(params int[] layers)
        {
            foreach (var layer in layers)
            {
                if (Layers.Contains(layer))
                {
                    Layers.Remove(layer);
                }
            }
        }

        public void AddSingle(ISelectable control)
        {
            if (control != null && !Singles.Contains(control))
            {
                Singles.Add(control);
            }
        }

        public void RemoveSingle(ISelectable control)
        {
            if (control != null && Singles.Contains(control))
            {
                Singles.Remove(control);
            }
        }

        public bool TryRemoveSingle(ISelectable control)
        {
            if (ContainsSingle(control))
            {
                RemoveSingle(control);
                return true;
            }
            return false;
        }

        public bool ContainsSingle(ISelectable control)
        {
            return control != null && Singles.Contains(control);
        }

        /// <summary>
        /// Returns the group itself when its ID is in the list, otherwise the first parent found in
        /// the list. The walk stops at a group whose ParentID is 0 or less, so the root is never
        /// reached through it. E.g. chain 7→4→0 with layers {0,4} returns group 4; with layers {0}
        /// it returns null.
        /// </summary>
        public ControlGroupInfo GetClosestParentGroup(int id)
        {
            var current = Groups.Get(id);
            if (current == null) return null;
            if (this.Contains(current.ID))
            {
                return current;
            }
            while (current.ParentID > 0)
            {
                var parent = Groups.Get(current.ParentID);
                if (parent == null) return null;

                if (this.Contains(current.ParentID))
                {
                    return parent;
                }
                current = parent;
            }
            return null;
        }

        /// <summary>
        /// Same upward walk; nextGroup is the group one step below the result, the child to descend
        /// into. E.g. chain 9→7→4→0 with layers {0,4} returns 4 with nextGroup 7. If id itself
        /// matches, nextGroup is null. If nothing matches, the result is null and nextGroup is the
        /// highest group reached or the one whose parent was not found.
        /// </summary>
        public ControlGroupInfo GetTopGroup(int id, out ControlGroupInfo nextGroup)
        {
            var current = Groups.Get(id);
            if (current == null)
            {
                nextGroup = null;
                return null;
            }
            if (this.Contains(current.ID))
            {
                nextGroup = null;
                return current;
            }
            while (current.ParentID > 0)
            {
                var parent = Groups.Get(current.ParentID);
                if (parent == null)
                {
                    nextGroup = current;
                    return null;
                }

                if (this.Contains(current.ParentID))
                {
                    nextGroup = current;
                    return parent;
                }
                current = parent;
            }
            nextGroup = current;
            return null;
        }
    }
}
