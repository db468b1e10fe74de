/*
 * Holds the undo state of one window: observable lists of undo and redo actions, InUndo and InRedo
 * flags, and current root and control models. It also holds a map from type to the composite
 * action being built, all set by callers. A disable counter suspends the block. Each Disable or
 * BeginDisable adds one, each Enable or disposal removes one, and IsEnabled is true only at zero.
 * Nested suspensions therefore need matching releases.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using Obdenix.Common.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
	[DebuggerDisplay("UndoCount = {UndoCount}, RedoCount = {RedoCount}")]
	internal class UndoBlock
	{
		#region Private Fields

		/// <summary>
		/// Unsigned, so the guard in Enable is what keeps it from wrapping below zero.
		/// </summary>
		private uint _disableCalls = 0;

		#endregion

		#region Public

		public int UndoCount => this.UndoActions.Count;

		public int RedoCount => this.RedoActions.Count;

		public ObservableCollection<UndoAction> UndoActions { get; protected set; } = new ObservableCollection<UndoAction>();

		public ObservableCollection<UndoAction> RedoActions { get; protected set; } = new ObservableCollection<UndoAction>();

		public bool CanUndo => (this.UndoActions.Count > 0);

		public bool CanRedo => (this.RedoActions.Count > 0);

		public bool InUndo { get; set; }

		public bool InRedo { get; set; }

		public RootInfo CurrentRootModel { get; set; }

		public ControlInfo CurrentControlModel { get; set; }

		public IDictionary<System.Type, CompositeUndoAction> CurrentCompositeActionTypeMap { get; set; }

		public Window Window { get; }

		#endregion

		#region CTor

		public UndoBlock(Window window)
		{
			Window = window.GetOrThrowIfNull(nameof(window));
		}

		#endregion

		#region Methods

		public void Reset()
		{
			// Only the two lists are cleared; the disable count, flags and current models are
			// kept.
			this.UndoActions.Clear();
			this.RedoActions.Clear();
		}

		public void Disable()
		{
			_disableCalls++;
		}

		public void Enable()
		{
			// Extra Enable calls at zero are ignored rather than making the count negative.
			if (_disableCalls > 0)
			{
				_disableCalls--;
			}
		}

		public System.IDisposable BeginDisable()
		{
			this.Disable();
			// Disposing the result calls Enable. Example: two nested BeginDisable blocks raise the
			// count to 2, and it is only enabled again after both are disposed.
			return new DisposableAction(() => Enable());
		}

		public bool IsEnabled()
		{
			return _disableCalls == 0;
		}
		#endregion
	}
}
