using System.Windows;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    public delegate void NameChangedEventHandler(object sender, NameChangedEventArgs e);

    public delegate void FlowTriggerEventHandler(object sender, FlowTriggerEventArgs e);

    public delegate void FlowStepEventHandler(object sender, FlowStepEventArgs e);

    /// <summary>
    /// Raised when a name changes, with the name before and after.
    /// </summary>
    public class NameChangedEventArgs : RoutedEventArgs
    {
        public NameChangedEventArgs(RoutedEvent routedEvent, object source, string oldName, string newName)
            : base(routedEvent, source)
        {
            OldName = oldName;
            NewName = newName;
        }

        public string OldName { get; }

        public string NewName { get; }
    }

    /// <summary>
    /// Raised when a flow trigger's list changes or goes; <see cref="OldName"/> is the list it had.
    /// </summary>
    public class FlowTriggerEventArgs : RoutedEventArgs
    {
        public FlowTriggerEventArgs(RoutedEvent routedEvent, object source, FlowInfo flow, FlowTriggerInfo trigger, string oldName = null)
            : base(routedEvent, source)
        {
            Flow = flow;
            Trigger = trigger;
            OldName = oldName;
        }

        public FlowInfo Flow { get; }

        public FlowTriggerInfo Trigger { get; }

        public string OldName { get; }
    }

    /// <summary>
    /// Raised when a flow step's list changes or goes; <see cref="OldName"/> is the list it had.
    /// </summary>
    public class FlowStepEventArgs : RoutedEventArgs
    {
        public FlowStepEventArgs(RoutedEvent routedEvent, object source, FlowInfo flow, FlowStepInfo step, string oldName = null)
            : base(routedEvent, source)
        {
            Flow = flow;
            Step = step;
            OldName = oldName;
        }

        public FlowInfo Flow { get; }

        public FlowStepInfo Step { get; }

        public string OldName { get; }
    }
}
