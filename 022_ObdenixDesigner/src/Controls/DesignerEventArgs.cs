using System.Windows;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    internal delegate void ControlAddedEventHandler(object sender, ControlAddedEventArgs e);

    internal delegate void ControlRemovedEventHandler(object sender, ControlRemovedEventArgs e);

    internal delegate void ControlNameChangedEventHandler(object sender, ControlNameChangedEventArgs e);

    internal delegate void DisplayNameChangedEventHandler(object sender, DisplayNameChangedEventArgs e);

    internal delegate void ControlGroupAddedEventHandler(object sender, ControlGroupAddedEventArgs e);

    internal delegate void ControlGroupRemovedEventHandler(object sender, ControlGroupRemovedEventArgs e);

    internal delegate void ControlOrGroupSelectionChangedEventHandler(object sender, ControlOrGroupSelectionChangedEventArgs e);

    internal delegate void ControlOrGroupSelectionClearedEventHandler(object sender, ControlOrGroupSelectionClearedEventArgs e);

    /// <summary>
    /// Raised when a control is placed on the design surface, at <see cref="Index"/> and in the
    /// group <see cref="GroupID"/> (-1 for none).
    /// </summary>
    internal class ControlAddedEventArgs : RoutedEventArgs
    {
        public ControlAddedEventArgs(RoutedEvent routedEvent, object source, DesignerControl control, int index, int groupID = -1, int groupIndex = -1)
            : base(routedEvent, source)
        {
            Control = control;
            Index = index;
            GroupID = groupID;
            GroupIndex = groupIndex;
        }

        public DesignerControl Control { get; }

        public int Index { get; }

        public int GroupID { get; }

        public int GroupIndex { get; }
    }

    /// <summary>
    /// Raised when a control leaves the design surface; index and group are where it stood.
    /// </summary>
    internal class ControlRemovedEventArgs : RoutedEventArgs
    {
        public ControlRemovedEventArgs(RoutedEvent routedEvent, object source, DesignerControl control, int index, int groupID, int groupIndex)
            : base(routedEvent, source)
        {
            Control = control;
            Index = index;
            GroupID = groupID;
            GroupIndex = groupIndex;
        }

        public DesignerControl Control { get; }

        public int Index { get; }

        public int GroupID { get; }

        public int GroupIndex { get; }
    }

    /// <summary>
    /// Raised when a control on the surface is renamed; <see cref="Name"/> is its new name.
    /// </summary>
    internal class ControlNameChangedEventArgs : RoutedEventArgs
    {
        public ControlNameChangedEventArgs(RoutedEvent routedEvent, object source, DesignerControl control, int index, string name)
            : base(routedEvent, source)
        {
            Control = control;
            Index = index;
            Name = name;
        }

        public DesignerControl Control { get; }

        public int Index { get; }

        public string Name { get; }
    }

    /// <summary>
    /// Raised when the name a control is shown under changes.
    /// </summary>
    internal class DisplayNameChangedEventArgs : RoutedEventArgs
    {
        public DisplayNameChangedEventArgs(RoutedEvent routedEvent, object source, DesignerControl control)
            : base(routedEvent, source)
        {
            Control = control;
        }

        public DesignerControl Control { get; }
    }

    /// <summary>
    /// Raised when a control group is created inside the group <see cref="ParentGroupID"/>.
    /// </summary>
    internal class ControlGroupAddedEventArgs : RoutedEventArgs
    {
        public ControlGroupAddedEventArgs(RoutedEvent routedEvent, object source, int groupID, string groupName, string conditionalFormatting, int parentGroupID, int parentGroupIndex)
            : base(routedEvent, source)
        {
            GroupID = groupID;
            GroupName = groupName;
            ConditionalFormatting = conditionalFormatting;
            ParentGroupID = parentGroupID;
            ParentGroupIndex = parentGroupIndex;
        }

        public int GroupID { get; }

        public string GroupName { get; }

        public string ConditionalFormatting { get; }

        public int ParentGroupID { get; }

        public int ParentGroupIndex { get; }
    }

    /// <summary>
    /// Raised when a control group is removed from the group <see cref="ParentGroupID"/>.
    /// </summary>
    internal class ControlGroupRemovedEventArgs : RoutedEventArgs
    {
        public ControlGroupRemovedEventArgs(RoutedEvent routedEvent, object source, int groupID, int parentGroupID, int parentGroupIndex)
            : base(routedEvent, source)
        {
            GroupID = groupID;
            ParentGroupID = parentGroupID;
            ParentGroupIndex = parentGroupIndex;
        }

        public int GroupID { get; }

        public int ParentGroupID { get; }

        public int ParentGroupIndex { get; }
    }

    /// <summary>
    /// Raised when controls or groups are selected (<see cref="Select"/> true) or deselected on the
    /// surface; <see cref="GroupIDs"/> holds the groups concerned, or null.
    /// </summary>
    internal class ControlOrGroupSelectionChangedEventArgs : RoutedEventArgs
    {
        public ControlOrGroupSelectionChangedEventArgs(RoutedEvent routedEvent, object source, bool select, ISelectable item, ControlGroupInfo group, int[] groupIDs, ISelectable[] items)
            : base(routedEvent, source)
        {
            Select = select;
            Item = item;
            Group = group;
            GroupIDs = groupIDs;
            Items = items;
        }

        public bool Select { get; }

        public ISelectable Item { get; }

        /// <summary>The selected or deselected designer control; null when the item is a group.</summary>
        public DesignerControl Control => Item as DesignerControl;

        public ControlGroupInfo Group { get; }

        public int[] GroupIDs { get; }

        public ISelectable[] Items { get; }
    }

    /// <summary>
    /// Raised when the surface's whole selection is cleared.
    /// </summary>
    internal class ControlOrGroupSelectionClearedEventArgs : RoutedEventArgs
    {
        public ControlOrGroupSelectionClearedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }
}
