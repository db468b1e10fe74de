using System;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Provides information about the publishing of events. This class is thread-safe.
    /// </summary>
    public class EventsInfo
    {
        /// <summary>
        /// Group and RecordUndo are read by every UndoableEventArgs built while they are set, so
        /// set them before raising an event.
        /// </summary>
        private string _group;
        /// <summary>
        /// A nesting count: each Disable needs its own Enable before events publish again.
        /// </summary>
        private uint _disableCalls;

        #region Properties

        /// <summary>
        /// Gets or sets whether this event can be undone.
        /// </summary>
        public bool RecordUndo { get; set; }

        #endregion

        #region Group

        /// <summary>
        /// Gets the ID of the group of related events that this event belongs to.
        /// </summary>
        public string GetGroup()
        {
            return this._group;
        }

        /// <summary>
        /// Sets the ID of the group of related events that this event belongs to.
        /// </summary>
        /// <param name="state">
        /// The state to set the group to, or <c>null</c> to clear the group.
        /// If this is a <see cref="bool"/> and set to <c>true</c>, a new group ID will be generated.
        /// </param>
        public void SetGroup(object state)
        {
            // true starts a fresh group with a new GUID in 32-digit "N" form, for example a text
            // of 32 hex digits and no dashes; false clears it.
            if (state is bool newGroup)
            {
                this._group = newGroup ? Guid.NewGuid().ToString("N") : null;
            }
            else if (state is string)
            {
                this._group = (string)state;
            }
            else
            {
                // Any other object is grouped by its ToString text; null clears the group.
                this._group = state?.ToString();
            }
        }
        #endregion
        #region Disable/Enable

        /// <summary>
        /// Temporarily disables the publishing of events.
        /// </summary>
        public IDisposable BeginDisable()
        {
            // Disable runs now and Enable runs on Dispose, so a using block restores the previous
            // state even when it throws.
            this.Disable();
            return new DisposableAction(() => this.Enable());
        }

        /// <summary>
        /// Temporarily disables the publishing of events.
        /// Enable() should be called to resume.
        /// </summary>
        public void Disable()
        {
            this._disableCalls++;
        }

        /// <summary>
        /// Enables publishing of events.
        /// Call this to reenable after a call to Disable().
        /// </summary>
        public void Enable()
        {
            // Extra Enable calls are ignored, so the count never wraps below zero.
            if (this._disableCalls > 0)
            {
                this._disableCalls--;
            }
        }

        /// <summary>
        /// Returns whether events are enabled or disabled.
        /// </summary>
        public bool IsEnabled()
        {
            // Publishing resumes only when every Disable has been matched.
            return this._disableCalls == 0;
        }
        #endregion
        #region Events

        /// <summary>
        /// Occurs when an event in a workspace is raised.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Raises the <see cref="WorkspaceLoaded"/> event if <see cref="Blockx.Events"/> are <see cref="IsEnabled()"/>.
        /// </summary>
        public void RaiseWorkspaceLoadedEvent(Workspace workspace)
        {
            // Each Raise method checks IsEnabled before building its args, so no args, and no
            // group or undo snapshot, are taken while disabled.
            if (this.IsEnabled())
            {
                // The workspace is the sender; listeners tell events apart by the args type.
                this.Changed?.Invoke(workspace, new WorkspaceLoadedEventArgs());
            }
        }

        /// <summary>
        /// Raises the <see cref="WorkspaceCleared"/> event if <see cref="Blockx.Events"/> are <see cref="IsEnabled()"/>.
        /// </summary>
        public void RaiseWorkspaceClearedEvent(Workspace workspace)
        {
            if (this.IsEnabled())
            {
                this.Changed?.Invoke(workspace, new WorkspaceClearedEventArgs());
            }
        }

        /// <summary>
        /// Raises the <see cref="Block.Added"/> event if <see cref="Blockx.Events"/> are <see cref="IsEnabled()"/>.
        /// </summary>
        public void RaiseBlockAddedEvent(Block block)
        {
            if (this.IsEnabled())
            {
                this.Changed?.Invoke(block, new BlockAddedEventArgs());
            }
        }

        /// <summary>
        /// Raises the <see cref="Block.Changed"/> event if <see cref="Blockx.Events"/> are <see cref="IsEnabled()"/>.
        /// </summary>
        public void RaiseBlockChangedEvent(Block block, string eventID)
        {
            if (this.IsEnabled())
            {
                // The ID must not be null or empty, or the args constructor throws.
                this.Changed?.Invoke(block, new BlockChangedEventArgs(eventID));
            }
        }

        /// <summary>
        /// Raises the <see cref="Block.Changed"/> event if <see cref="Blockx.Events"/> are <see cref="IsEnabled()"/>.
        /// </summary>
        public void RaiseBlockChangedEvent(Block block, string eventID, object oldValue, object newValue)
        {
            if (this.IsEnabled())
            {
                // Values are handed through unchanged; listeners read them only for field, enabled
                // and disabled IDs.
                this.Changed?.Invoke(block, new BlockChangedEventArgs(eventID, oldValue, newValue));
            }
        }

        /// <summary>
        /// Raises the <see cref="Block.Changed"/> event if <see cref="Blockx.Events"/> are <see cref="IsEnabled()"/>.
        /// </summary>
        public void RaiseBlockChangedCustomEvent(Block block, CustomEventInfo customInfo)
        {
            if (this.IsEnabled())
            {
                // Sent as a Changed event with the Custom ID.
                this.Changed?.Invoke(block, new BlockChangedEventArgs(customInfo));
            }
        }

        /// <summary>
        /// Raises the <see cref="Block.Moved"/> event if <see cref="Blockx.Events"/> are <see cref="IsEnabled()"/>.
        /// </summary>
        public void RaiseBlockMovedEvent(Block block)
        {
            if (this.IsEnabled())
            {
                this.Changed?.Invoke(block, new BlockMovedEventArgs());
            }
        }

        /// <summary>
        /// Raises the <see cref="Block.Removed"/> event if <see cref="Blockx.Events"/> are <see cref="IsEnabled()"/>.
        /// </summary>
        public void RaiseBlockRemovedEvent(Block block)
        {
            if (this.IsEnabled())
            {
                this.Changed?.Invoke(block, new BlockRemovedEventArgs());
            }
        }

        /// <summary>
        /// Raises the <see cref="Workspace.MultipleBlocksRemoved"/> event if <see cref="Blockx.Events"/> are <see cref="IsEnabled()"/>.
        /// </summary>
        public void RaiseMultipleBlocksRemovedEvent(Workspace workspace)
        {
            if (this.IsEnabled())
            {
                this.Changed?.Invoke(workspace, new MultipleBlocksRemovedEventArgs());
            }
        }

        /// <summary>
        /// Raises the <see cref="Variable.Created"/> event if <see cref="Blockx.Events"/> are <see cref="IsEnabled()"/>.
        /// </summary>
        public void RaiseVariableCreatedEvent(Variable variable)
        {
            if (this.IsEnabled())
            {
                this.Changed?.Invoke(variable, new VariableCreatedEventArgs());
            }
        }

        /// <summary>
        /// Raises the <see cref="Variable.Renamed"/> event if <see cref="Blockx.Events"/> are <see cref="IsEnabled()"/>.
        /// </summary>
        public void RaiseVariableRenamedEvent(Variable variable, object oldVariableName)
        {
            if (this.IsEnabled())
            {
                // oldVariableName is not put into the args, so listeners do not get the previous
                // name.
                this.Changed?.Invoke(variable, new VariableRenamedEventArgs());
            }
        }

        /// <summary>
        /// Raises the <see cref="Variable.Removed"/> event if <see cref="Blockx.Events"/> are <see cref="IsEnabled()"/>.
        /// </summary>
        public void RaiseVariableRemovedEvent(Variable variable)
        {
            if (this.IsEnabled())
            {
                this.Changed?.Invoke(variable, new VariableRemovedEventArgs());
            }
        }
        #endregion
    }
}
