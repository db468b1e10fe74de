/*
 * Bundles several undo actions into one entry that is undone or redone as a unit. Children are
 * kept in the order they were added, and Add skips any action the list already contains. Undo and
 * Redo each open an ObjectContext scope and store this composite under "Parent". They then call
 * their Prepare hook, every child in list order, and their Finalize hook. Subclasses customise the
 * title and those hooks.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Obdenix.Designer.Core;

namespace Obdenix.Designer
{
	[DebuggerDisplay("Actions = {Actions.Count}")]
	internal class CompositeUndoAction : UndoAction, IEnumerable<UndoAction>
	{
		#region Public

		public int ActionCount => Actions?.Count ?? 0;
		public int ScreenIndex { get; protected set; }
		protected string TitlePrefix { get; set; }
		protected List<UndoAction> Actions { get; set; }

		#endregion

		#region CTor

		public CompositeUndoAction()
		{
			Actions = new List<UndoAction>();
		}

		public CompositeUndoAction(int screenIndex) : this()
		{
			ScreenIndex = screenIndex;
		}

		public CompositeUndoAction(int screenIndex, string titlePrefix) : this()
		{
			ScreenIndex = screenIndex;
			TitlePrefix = titlePrefix;
		}

		#endregion

		#region Methods

		protected override string GetTitle()
		{
			int actionsCount = Actions.Count;
			// Only a count above one gives the plural, so 0 or 1 actions both read "control".
			string itemText = "control" + (actionsCount > 1 ? "s" : string.Empty);

			if (StringExtensions.IsNullOrEmpty(TitlePrefix))
			{
				// ScreenIndex is zero-based, so 3 actions at index 0 give "Updated 3 controls on
				// screen 1".
				return $"Updated {actionsCount} {itemText} on screen {ScreenIndex + 1}";
			}
			else
			{
				// With a prefix the count is left out: prefix "Moved" with 2 actions at index 1
				// gives "Moved controls on screen 2".
				return $"{TitlePrefix} {itemText} on screen {ScreenIndex + 1}";
			}
		}

		/// <summary>
		/// The child actions in the order they were added; lets a composite be built with a
		/// collection initializer.
		/// </summary>
		public IEnumerator<UndoAction> GetEnumerator() => Actions.GetEnumerator();

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

		public virtual void Add(UndoAction action)
		{
			// Uses List.Contains, so adding an action that is already present leaves the list
			// unchanged.
			if (!this.Actions.Contains(action))
			{
				this.Actions.Add(action);
			}
		}

		public override void Undo()
		{
			using (ObjectContext.BeginScope())
			{
				// The parent is stored before any child runs, inside the scope opened above.
				ObjectContext.Set("Parent", this);

				PrepareUndo();

				this.Actions.ForEach(action => action.Undo());

				FinalizeUndo();
			}
		}

		protected virtual void PrepareUndo()
		{
		}

		protected virtual void FinalizeUndo()
		{
		}

		public override void Redo()
		{
			using (ObjectContext.BeginScope())
			{
				ObjectContext.Set("Parent", this);

				PrepareRedo();

				//Redo all actions in given order
				this.Actions.ForEach(action => action.Redo());

				FinalizeRedo();
			}
		}

		protected virtual void PrepareRedo()
		{
		}

		protected virtual void FinalizeRedo()
		{
		}

		#endregion
	}
}
