/*
 * Records a change to a control group's Fixed flag. Redo sets the flag to IsFixed and Undo sets it
 * to the inverse, so the flag is assumed to have been !IsFixed before the change. Both act only
 * when the undo manager's window is the main window. They switch the designer to the recorded
 * screen if another one is shown, look the group up by ID, and do nothing if it no longer exists.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
	internal class SetGroupFixedAction : UndoAction
	{
		#region Public

		public int ScreenIndex { get; protected set; }
		public int GroupID { get; }
		public string GroupName { get; }
		public bool IsFixed { get; }

		#endregion

		#region CTor

		public SetGroupFixedAction(int screenIndex, int groupID, string groupName, bool isFixed)
		{
			ScreenIndex = screenIndex;
			GroupID = groupID;
			GroupName = groupName;
			IsFixed = isFixed;
		}

		#endregion

		#region Methods

		protected override string GetTitle()
		{
			// The screen number is only meaningful in the main window, so other windows get the
			// shorter title.
			if (ReferenceEquals(App.UndoManager.Window, MainWindow.Current))
			{
				return $"Changed locking status for control group '{GroupName}' ({GroupID}) on screen {ScreenIndex + 1}";
			}
			else
			{
				return $"Changed locking status for control group '{GroupName}' ({GroupID})";
			}
		}

		public override void Undo()
		{
			if (ReferenceEquals(App.UndoManager.Window, MainWindow.Current))
			{
				// Switching first makes the lookup below read the recorded screen's Designer.Model
				// rather than whichever screen is showing.
				if (ScreenIndex != MainWindow.Current.ViewModel.CurrentScreenIndex)
				{
					MainWindow.Current.SetDesignerScreenWithSelectionInPackageExplorer(ScreenIndex);
				}

				ControlGroupInfo group = MainWindow.Current.Designer.Model.Groups.Get(GroupID);
				// A group deleted since the change is skipped quietly.
				if (group != null)
				{
					group.Fixed = !IsFixed;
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

				ControlGroupInfo group = MainWindow.Current.Designer.Model.Groups.Get(GroupID);
				if (group != null)
				{
					group.Fixed = IsFixed;
				}
			}
		}

		#endregion
	}
}
