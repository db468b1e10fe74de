/*
 * Records showing or hiding a control group by its ID. Redo writes IsVisibility to the group and
 * Undo writes its negation, treating the earlier state as the opposite value. Nothing happens
 * unless the undo manager's window is the main window. In that case the recorded screen is brought
 * up first, because the group is fetched from the designer's current model. A missing group is
 * ignored.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
	internal class SetGroupVisibilityAction : UndoAction
	{
		#region Public

		public int ScreenIndex { get; protected set; }
		public int GroupID { get; }
		public string GroupName { get; }
		public bool IsVisibility { get; }

		#endregion

		#region CTor

		public SetGroupVisibilityAction(int screenIndex, int groupID, string groupName, bool isVisibility)
		{
			ScreenIndex = screenIndex;
			GroupID = groupID;
			GroupName = groupName;
			IsVisibility = isVisibility;
		}

		#endregion

		#region Methods

		protected override string GetTitle()
		{
			if (ReferenceEquals(App.UndoManager.Window, MainWindow.Current))
			{
				// Example: group "Header" with ID 4 at screen index 2 reads "...control group
				// 'Header' (4) on screen 3".
				return $"Changed visibility for control group '{GroupName}' ({GroupID}) on screen {ScreenIndex + 1}";
			}
			else
			{
				return $"Changed visibility for control group '{GroupName}' ({GroupID})";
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

				ControlGroupInfo group = MainWindow.Current.Designer.Model.Groups.Get(GroupID);
				// The group may have been removed since the change, so a null lookup leaves
				// everything untouched.
				if (group != null)
				{
					group.Visibility = !IsVisibility;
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
					group.Visibility = IsVisibility;
				}
			}
		}

		#endregion
	}
}
