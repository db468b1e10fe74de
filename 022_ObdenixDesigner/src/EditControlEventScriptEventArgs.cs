using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Carries the event script of a control that a control's context menu asks to edit, with the
    /// control it belongs to.
    /// </summary>
    public class EditControlEventScriptEventArgs : TreeViewItemEventArgs
    {
        public EditControlEventScriptEventArgs(ControlEventScriptInfo eventScript, ControlInfo control)
            : base(null)
        {
            EventScript = eventScript;
            Item = control;
        }

        /// <summary>
        /// The event script to edit.
        /// </summary>
        public ControlEventScriptInfo EventScript { get; }

        /// <summary>
        /// The control the event script belongs to.
        /// </summary>
        public new ControlInfo Item { get; }
    }
}
