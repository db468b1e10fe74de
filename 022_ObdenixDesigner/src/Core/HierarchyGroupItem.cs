/*
 * A group node in a tree of controls and nested groups, identified by a numeric ID. Flatten walks
 * the tree lazily and depth-first, GetGroup searches that walk for an ID, and RunOnEach visits
 * every node together with its nesting level.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Core
{
    [DebuggerDisplay("Group {" + nameof(ID) + "}, Children={Children.Count}")]
    public class HierarchyGroupItem : HierarchyItem
    {
        #region Public Properties

        public int ID { get; set; }

        public new ControlGroupInfo Object
        {
            get => base.Object as ControlGroupInfo;

            set => base.Object = value;
        }

        /// <summary>
        /// Exposes the base payload untyped, for reading or setting values that are not
        /// ControlGroupInfo.
        /// </summary>
        public object ObjectData
        {
            get => base.Object;

            set => base.Object = value;
        }

        public HierarchyItemCollection Children { get; } = new HierarchyItemCollection();

        #endregion

        #region Public Methods and Operators

        public HierarchyGroupItem GetGroup(int id)
        {
            // The walk starts with this group itself, so asking for its own ID returns this.
            return Flatten(includeControls: false).FirstOrDefault(i => i.IsGroup(out var group) && group.ID == id) as HierarchyGroupItem;
        }

        /// <summary>
        /// For a group G with children C1 and G2, where G2 holds C2, the order is G, C1, G2, C2.
        /// Asking for neither groups nor controls yields nothing. Because the iterator is lazy,
        /// changing Children while enumerating throws InvalidOperationException.
        /// </summary>
        public IEnumerable<HierarchyItem> Flatten(bool includeGroups = true, bool includeControls = true)
        {
            if (includeGroups || includeControls)
            {
                if (includeGroups)
                {
                    yield return this;
                }

                foreach (var item in this.Children)
                {
                    if (includeControls && item is HierarchyControlItem)
                    {
                        yield return item;
                    }

                    if (item.IsGroup(out var subGroup))
                    {
                        foreach (var next in subGroup.Flatten())
                        {
                            if ((includeGroups && next is HierarchyGroupItem) || (includeControls && next is HierarchyControlItem))
                            {
                                yield return next;
                            }
                        }
                    }
                }
            }
        }

        public void RunOnEach(Action<int, HierarchyItem> operation)
        {
            if (operation != null)
            {
                // The root is reported at level -1, its direct children at 0 and grandchildren at
                // 1.
                operation(-1, this);

                int level = 0;
                RunOnEach(level, operation);
            }
        }

        #endregion

        #region Methods

        private void RunOnEach(int level, Action<int, HierarchyItem> operation)
        {
            foreach (var item in this.Children)
            {
                operation(level, item);

                if (item is HierarchyGroupItem groupItem)
                {
                    // The level is raised for the nested call and restored afterwards, so siblings
                    // after a nested group keep their own level.
                    level = level + 1;
                    groupItem.RunOnEach(level, operation);
                    level = level - 1;
                }
            }
        }

        #endregion
    }
}
