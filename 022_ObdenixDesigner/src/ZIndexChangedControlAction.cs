/*
 * Records moving a control to a new position in its designer's control list, which sets its
 * drawing order. Undo removes the entry at NewZIndex and puts Model back at OldZIndex; Redo
 * removes the one at OldZIndex and puts it at NewZIndex. The same steps run for the main window,
 * the live-tile dialog or the template dialog, whichever the undo manager's window is. Only the
 * main window switches to the recorded screen first. The entry at the removed index is assumed to
 * be Model.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
	internal class ZIndexChangedControlAction : UndoAction
	{
		#region Public

		public int ScreenIndex { get; protected set; }
		public ControlInfo Model { get; protected set; }
		public int OldZIndex { get; protected set; }
		public int NewZIndex { get; protected set; }

		#endregion

		#region CTor

		public ZIndexChangedControlAction(int screenIndex, ControlInfo model, int oldZIndex, int newZIndex)
		{
			ScreenIndex = screenIndex;
			Model = model;
			OldZIndex = oldZIndex;
			NewZIndex = newZIndex;
		}

		#endregion

		#region Methods

		protected override string GetTitle()
		{
			if (ReferenceEquals(App.UndoManager.Window, MainWindow.Current))
			{
				return $"Changed order of {Model.GetDisplayName(true, false, true)} control on screen {ScreenIndex + 1}";
			}
			else
			{
				return $"Changed order of  {Model.GetDisplayName(true, false, true)} control";
			}
		}

		public override void Undo()
		{
			if (ReferenceEquals(App.UndoManager.Window, MainWindow.Current))
			{
				if (ScreenIndex != MainWindow.Current.ViewModel.CurrentScreenIndex)
				{
					MainWindow.Current.SetDesignerScreenWithSelectionInPackageExplorer(ScreenIndex);
				}

				// The count is read before the removal, so count - 1 is the list length after it.
				int controlCount = MainWindow.Current.Designer.Model.Controls.Count;
				MainWindow.Current.Designer.RemoveControl(NewZIndex);

				// A target at or past the shortened list's end is appended instead of inserted.
				// Example: with 5 controls, NewZIndex 4 and OldZIndex 1, index 4 is removed,
				// leaving 4, and Model is inserted at 1. With OldZIndex 4, 4 >= 4, so Model is
				// appended and lands at index 4 again.
				if (OldZIndex >= controlCount - 1)
				{
					MainWindow.Current.Designer.AddControl(Model);
				}
				else
				{
					MainWindow.Current.Designer.AddControlAtIndex(Model, OldZIndex);
				}
			}
			else if (ReferenceEquals(App.UndoManager.Window, EditLiveTileDialog.Current))
			{
				int controlCount = EditLiveTileDialog.Current.Designer.Model.Controls.Count;
				EditLiveTileDialog.Current.Designer.RemoveControl(NewZIndex);

				if (OldZIndex >= controlCount - 1)
				{
					EditLiveTileDialog.Current.Designer.AddControl(Model);
				}
				else
				{
					EditLiveTileDialog.Current.Designer.AddControlAtIndex(Model, OldZIndex);
				}
			}
			else if (ReferenceEquals(App.UndoManager.Window, EditTemplateDialog.Current))
			{
				int controlCount = EditTemplateDialog.Current.Designer.Model.Controls.Count;
				EditTemplateDialog.Current.Designer.RemoveControl(NewZIndex);

				if (OldZIndex >= controlCount - 1)
				{
					EditTemplateDialog.Current.Designer.AddControl(Model);
				}
				else
				{
					EditTemplateDialog.Current.Designer.AddControlAtIndex(Model, OldZIndex);
				}
			}
		}

		public override void Redo()
		{
			if (ReferenceEquals(App.UndoManager.Window, MainWindow.Current))
			{
				if (ScreenIndex != MainWindow.Current.ViewModel.CurrentScreenIndex)
				{
					MainWindow.Current.SetDesignerScreenWithSelectionInPackageExplorer(ScreenIndex);
				}

				// Mirror of Undo: count before removal, then take the control out at its old
				// position.
				int controlCount = MainWindow.Current.Designer.Model.Controls.Count;
				MainWindow.Current.Designer.RemoveControl(OldZIndex);

				// Example: 5 controls, OldZIndex 1 and NewZIndex 4: index 1 is removed, and since
				// 4 >= 4 Model is appended at the end.
				if (NewZIndex >= controlCount - 1)
				{
					MainWindow.Current.Designer.AddControl(Model);
				}
				else
				{
					MainWindow.Current.Designer.AddControlAtIndex(Model, NewZIndex);
				}
			}
			else if (ReferenceEquals(App.UndoManager.Window, EditLiveTileDialog.Current))
			{
				int controlCount = EditLiveTileDialog.Current.Designer.Model.Controls.Count;
				EditLiveTileDialog.Current.Designer.RemoveControl(OldZIndex);

				if (NewZIndex >= controlCount - 1)
				{
					EditLiveTileDialog.Current.Designer.AddControl(Model);
				}
				else
				{
					EditLiveTileDialog.Current.Designer.AddControlAtIndex(Model, NewZIndex);
				}
			}
			else if (ReferenceEquals(App.UndoManager.Window, EditTemplateDialog.Current))
			{
				int controlCount = EditTemplateDialog.Current.Designer.Model.Controls.Count;
				EditTemplateDialog.Current.Designer.RemoveControl(OldZIndex);

				if (NewZIndex >= controlCount - 1)
				{
					EditTemplateDialog.Current.Designer.AddControl(Model);
				}
				else
				{
					EditTemplateDialog.Current.Designer.AddControlAtIndex(Model, NewZIndex);
				}
			}
		}

		#endregion
	}
}
