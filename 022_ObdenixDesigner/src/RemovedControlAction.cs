using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Obdenix.Designer
{
    /// <summary>
    /// Records removing one control along with its position in the list and its group, so undo can
    /// put it back where it was.
    /// </summary>
    internal class RemovedControlAction : UndoAction
    {
        //### public properties - start ###
        /// <summary>
        /// Gets the index of the screen where the control was removed.
        /// </summary>
        public int ScreenIndex { get; protected set; }

        /// <summary>
        /// Gets the zero-based index of the control which has been removed.
        /// </summary>
        public int Index { get; protected set; }

        /// <summary>
        /// Gets the ID of the control group the control belonged to.
        /// </summary>
        public int GroupID { get; }

        /// <summary>
        /// Gets the zero-based index of the control group the control belonged to.
        /// </summary>
        public int GroupIndex { get; }

        public ControlInfo Model { get; protected set; }
        //### public properties - stop ###

        //### constructors - start ###
        /// <summary>
        /// Initializes a new instance of the <see cref="RemovedControlAction"/> class.
        /// </summary>
        /// <param name="screenIndex"></param>
        /// <param name="index"></param>
        /// <param name="groupID"></param>
        /// <param name="groupIndex"></param>
        /// <param name="model"></param>
        public RemovedControlAction(int screenIndex, int index, int groupID, int groupIndex, ControlInfo model)
        {
            this.ScreenIndex = screenIndex;
            this.Index = index;
            this.GroupID = groupID;
            this.GroupIndex = groupIndex;
            this.Model = model;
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
                return $"Removed {this.Model.GetDisplayName(true, true, true)} control on screen {this.ScreenIndex + 1}";
            }
            else
            {
                return "Removed " + this.Model.GetDisplayName(true, true, true) + " control";
            }
        }
        //### protected methods - stop ###

        //### public methods - start ###
        /// <summary>
        /// Undoes this undo action.
        /// </summary>
        public override void Undo()
        {
            // Null unless a composite's PrepareUndo created the list; the re-added control is then
            // collected for reselection.
            List<DesignerControl> collection = ObjectContext.Get<List<DesignerControl>>(ObjectContextID.UndoAddedControlList, null);
            DesignerControl designerControl = null;

            if (App.UndoManager.Window == MainWindow.Current)
            {
                if (this.ScreenIndex != MainWindow.Current.ViewModel.CurrentScreenIndex)
                {
                    MainWindow.Current.SetDesignerScreenWithSelectionInPackageExplorer(this.ScreenIndex);
                }

                // The main window restores the control at its original index within its group.
                designerControl = MainWindow.Current.Designer.AddControlAtIndex(this.Model, this.Index, this.GroupID, this.GroupIndex, false);
            }
            else if (App.UndoManager.Window == EditLiveTileDialog.Current)
            {
                int controlCount = EditLiveTileDialog.Current.Designer.Model.Controls.Count;
                // An index past the end appends instead. For example, with 3 controls, index 5
                // adds at position 3.
                if (this.Index > controlCount - 1)
                {
                    designerControl = EditLiveTileDialog.Current.Designer.AddControl(this.Model);
                }
                else
                {
                    // The edit dialogs have no groups, so -1 is passed for the group ID and group
                    // index.
                    designerControl = EditLiveTileDialog.Current.Designer.AddControlAtIndex(this.Model, this.Index, -1, -1, false);
                }
            }
            else if (App.UndoManager.Window == EditTemplateDialog.Current)
            {
                int controlCount = EditTemplateDialog.Current.Designer.Model.Controls.Count;
                if (this.Index > controlCount - 1)
                {
                    designerControl = EditTemplateDialog.Current.Designer.AddControl(this.Model);
                }
                else
                {
                    designerControl = EditTemplateDialog.Current.Designer.AddControlAtIndex(this.Model, this.Index, -1, -1, false);
                }
            }

            // Collect all control that has been added during an undo operation for collecting them all using the same parent object context.
            if (collection != null && designerControl != null)
            {
                collection.Add(designerControl);
            }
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

                // Sets the group back to the one recorded at removal, so RemoveControl works on
                // the right group.
                if (this.Model.GroupNumber != this.GroupID)   // This might be not the original group. It may have changed during undoing a group action.
                {
                    this.Model.GroupNumber = this.GroupID;
                }

                // The main window removes by model, but the dialogs remove by index, so there the
                // index has to still point at this control.
                MainWindow.Current.Designer.RemoveControl(Model);
            }
            else if (App.UndoManager.Window == EditLiveTileDialog.Current)
            {
                EditLiveTileDialog.Current.Designer.RemoveControl(this.Index);
            }
            else if (App.UndoManager.Window == EditTemplateDialog.Current)
            {
                EditTemplateDialog.Current.Designer.RemoveControl(this.Index);
            }
        }
        //### public methods - stop ###
    }
}
