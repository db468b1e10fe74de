/*
 * Records that a selection of controls was taken out of its group. Redo sets each control model's
 * GroupNumber to 0, and Undo restores the single stored GroupNumber to all of them. Both then
 * refresh the selection adorners of every control. The screen switch happens only for the main
 * window, but the model changes run whatever window the undo manager belongs to.
 */
using System.Linq;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
	internal class UngroupedSelectionAction : UndoAction
	{
		#region Public

		public int ScreenIndex { get; protected set; }
		public int GroupNumber { get; protected set; }
		public System.Collections.Generic.IList<DesignerControl> Controls { get; protected set; }

		#endregion

		#region CTor

		public UngroupedSelectionAction(int screenIndex, System.Collections.Generic.IList<DesignerControl> controls, int groupNumber)
		{
			ScreenIndex = screenIndex;
			// A null list becomes empty, so Undo and Redo then change nothing.
			Controls = controls ?? new System.Collections.Generic.List<DesignerControl>();
			GroupNumber = groupNumber;
		}

		#endregion

		#region Methods

		protected override string GetTitle()
		{
			if (ReferenceEquals(App.UndoManager.Window, MainWindow.Current))
			{
				return $"Ungrouped control selection on screen {ScreenIndex + 1}";
			}
			else
			{
				return $"Ungrouped control selection";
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
			}

			// OfType drops models that are not ControlInfo, and ToList supplies List.ForEach.
			// Every control gets the same group number, since only one was recorded.
			Controls.Select(c => c.Model).OfType<ControlInfo>().ToList().ForEach(m => m.GroupNumber = GroupNumber);
			Controls.ForEach(c => (c as ISelectable).UpdateSelectionAdorners(true));
		}

		public override void Redo()
		{
			if (ReferenceEquals(App.UndoManager.Window, MainWindow.Current))
			{
				if (ScreenIndex != MainWindow.Current.ViewModel.CurrentScreenIndex)
				{
					MainWindow.Current.SetDesignerScreenWithSelectionInPackageExplorer(ScreenIndex);
				}
			}

			// Redo writes 0, the value this action uses for the ungrouped state.
			Controls.Select(c => c.Model).OfType<ControlInfo>().ToList().ForEach(m => m.GroupNumber = 0);
			Controls.ForEach(c => (c as ISelectable).UpdateSelectionAdorners(true));
		}

		#endregion
	}
}
