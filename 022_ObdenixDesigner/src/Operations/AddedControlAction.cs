/*
 * An undo record for adding a control. It stores the screen, insert index, group and position from
 * when it was created. Undo and Redo act on whichever designer belongs to the window held by
 * App.UndoManager: the main window, the live-tile editor or the template editor. In the main
 * window both first switch to the recorded screen. Redo then reinserts the control at its recorded
 * index and group, while the two editors only call AddControl.
 */
using System.Windows;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Operations
{
	internal class AddedControlAction : UndoAction
	{
		public int ScreenIndex { get; protected set; }

		public int Index { get; protected set; }

		public int GroupID { get; }

		public int GroupIndex { get; }

		public ControlInfo Model { get; protected set; }

		public System.Windows.Point Position { get; protected set; }

		public AddedControlAction(int screenIndex, ControlInfo model, int index, int groupID, int groupIndex)
		{
			this.ScreenIndex = screenIndex;
			this.Index = index;
			this.GroupID = groupID;
			this.GroupIndex = groupIndex;
			this.Model = model;

			// Taken from the margin when the action is created, so later moves do not change the
			// title.
			this.Position = new System.Windows.Point(Model.Margin.Left, Model.Margin.Top);
		}

		protected override string GetTitle()
		{
			if (App.UndoManager.Window == MainWindow.Current)
			{
				// The screen number is shown counting from one: ScreenIndex 0 reads as "screen 1".
				return $"Added {Model.GetDisplayName(true, false, true)} control at position ({Position}) on screen {ScreenIndex + 1}";
			}

			return $"Added {Model.GetDisplayName(true, false, true)} control at position ({Position})";
		}

		public override void Undo()
		{
			if (App.UndoManager.Window == MainWindow.Current)
			{
				if (ScreenIndex != MainWindow.Current.ViewModel.CurrentScreenIndex)
				{
					MainWindow.Current.SetDesignerScreenWithSelectionInPackageExplorer(ScreenIndex);
				}

				// Puts the recorded group number back before the control is removed.
				if (Model.GroupNumber != GroupID)
				{
					Model.GroupNumber = GroupID;
				}

				MainWindow.Current.Designer.RemoveControl(Model);
			}
			else if (App.UndoManager.Window == EditLiveTileDialog.Current)
			{
				EditLiveTileDialog.Current.Designer.RemoveControl(Model);
			}
			else if (App.UndoManager.Window == EditTemplateDialog.Current)
			{
				EditTemplateDialog.Current.Designer.RemoveControl(Model);
			}
		}


		public override void Redo()
		{
			if (App.UndoManager.Window == MainWindow.Current)
			{
				if (ScreenIndex != MainWindow.Current.ViewModel.CurrentScreenIndex)
				{
					MainWindow.Current.SetDesignerScreenWithSelectionInPackageExplorer(ScreenIndex);
				}
				
				// Reinserts the control at its recorded index and group position.
				MainWindow.Current.Designer.AddControlAtIndex(Model, Index, GroupID, GroupIndex, false);
			}
			else if (App.UndoManager.Window == EditLiveTileDialog.Current)
			{
				EditLiveTileDialog.Current.Designer.AddControl(Model);
			}
			else if (App.UndoManager.Window == EditTemplateDialog.Current)
			{
				EditTemplateDialog.Current.Designer.AddControl(Model);
			}
		}
	}
}
