/*
 * Type tests for hierarchy items that hand back the cast item through an out parameter; on a null
 * or non-matching item they return false and set the out value to null.
 */
using Obdenix.Designer.Core;

namespace Obdenix.Designer
{
    public static class HierarchyItemExtensions
    {
        public static bool IsGroup(this HierarchyItem value, out HierarchyGroupItem groupItem)
        {
            if (value is HierarchyGroupItem group)
            {
                groupItem = group;
                return true;
            }

            groupItem = null;

            return false;
        }

        public static bool IsControl(this HierarchyItem value, out HierarchyControlItem controlItem)
        {
            if (value is HierarchyControlItem control)
            {
                controlItem = control;
                return true;
            }

            controlItem = null;

            return false;
        }
    }
}
