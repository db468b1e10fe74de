using System;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Represents the base class for event data which hold information about whether or not the event can be undone. This class is thread-safe.
    /// </summary>
    public class UndoableEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        /// Gets the ID of the group of related events that this event belongs to.
        /// </summary>
        public string Group { get; }

        /// <summary>
        /// Gets whether this event can be undone.
        /// </summary>
        public bool RecordUndo { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UndoableEventArgs"/> class.
        /// </summary>
        public UndoableEventArgs()
        {
            // Group and undo flag are copied from the shared Blockx.Events when the args are
            // built, so later changes there do not affect this event.
            this.Group = Blockx.Events.GetGroup();
            this.RecordUndo = Blockx.Events.RecordUndo;
        }
        #endregion
    }
}
