using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Designer
{
    /// <summary>
    /// Records grouping a selection: undo resets each control's group number to 0, redo gives it
    /// back the stored group number.
    /// </summary>
    internal class GroupedSelectionAction : UndoAction
    {
        //### public properties - start ###
        /// <summary>
        /// Gets the index of the screen where the perform of the undo action took place.
        /// </summary>
        public int ScreenIndex { get; protected set; }

        /// <summary>
        /// Gets the group number.
        /// </summary>
        public int GroupNumber { get; protected set; }

        /// <summary>
        /// Gets the controls.
        /// </summary>
        public IList<DesignerControl> Controls { get; protected set; }
        //### public properties - stop ###

        //### constructors - start ###
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupedSelectionAction"/> class.
        /// </summary>
        /// <param name="screenIndex"></param>
        /// <param name="controls"></param>
        public GroupedSelectionAction(int screenIndex, IList<DesignerControl> controls)
        {
            this.ScreenIndex = screenIndex;
            // A null list becomes an empty one, so undo and redo do nothing to any control.
            this.Controls = controls ?? new List<DesignerControl>();
            // The group number comes from the first control only; with no controls it is -1 and is
            // never applied.
            this.GroupNumber = this.Controls.Count > 0 ? (this.Controls[0].Model as ControlInfo).GroupNumber : -1;
        }
        //### constructors - end ###

        //### protected methods - start ###
        /// <summary>
        /// Gets the title of this undo action.
        /// </summary>
        /// <returns>The title.</returns>
        protected override string GetTitle()
        {
            if (App.UndoManager.Window == MainWindow.Current)
            {
                return $"Grouped control selection on screen {this.ScreenIndex + 1}";
            }
            else
            {
                return "Grouped control selection";
            }
        }
        //### protected methods - stop ###

        //### public methods - start ###
        /// <summary>
        /// Undoes this undo action.
        /// </summary>
        public override void Undo()
        {
            if (App.UndoManager.Window == MainWindow.Current)
            {
                if (this.ScreenIndex != MainWindow.Current.ViewModel.CurrentScreenIndex)
                {
                    MainWindow.Current.SetDesignerScreenWithSelectionInPackageExplorer(this.ScreenIndex);
                }
            }

            // Group number 0 is treated as ungrouped. Models that are not ControlInfo are skipped.
            this.Controls.Select(c => c.Model).OfType<ControlInfo>().ToList().ForEach(m => m.GroupNumber = 0);
            // Only the affected controls are repainted; the rest of the selection stays as it is.
            this.Controls.ForEach(c => (c as ISelectable).UpdateSelectionAdorners(true));
        }

        /// <summary>
        /// Redoes this undo action.
        /// </summary>
        public override void Redo()
        {
            if (App.UndoManager.Window == MainWindow.Current)
            {
                if (this.ScreenIndex != MainWindow.Current.ViewModel.CurrentScreenIndex)
                {
                    MainWindow.Current.SetDesignerScreenWithSelectionInPackageExplorer(this.ScreenIndex);
                }
            }

            this.Controls.Select(c => c.Model).OfType<ControlInfo>().ToList().ForEach(m => m.GroupNumber = this.GroupNumber);

            // Do not deselect other controls, just repaint the selected ones.
            this.Controls.ForEach(c => (c as ISelectable).UpdateSelectionAdorners(true));
        }
        //### public methods - stop ###
    }
}
