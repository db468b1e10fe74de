using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Linq;
using System.Windows;

namespace Obdenix.Designer
{
    /// <summary>
    /// Records moving one control between two positions and looks the control up again by model ID
    /// on undo and redo.
    /// </summary>
    internal class MovedControlAction : UndoAction
    {
        //### public properties - start ###
        /// <summary>
        /// Gets the index of the screen where the control was moved.
        /// </summary>
        public int ScreenIndex { get; protected set; }

        public ControlInfo Model { get; protected set; }

        /// <summary>
        /// Gets the old position of the control.
        /// </summary>
        public Point OldPosition { get; protected set; }

        /// <summary>
        /// Gets the new position of the control.
        /// </summary>
        public Point NewPosition { get; protected set; }
        //### public properties - stop ###

        //## constructors - start ###
        /// <summary>
        /// Initializes a new instance of the <see cref="MovedControlAction"/> class.
        /// </summary>
        /// <param name="screenIndex"></param>
        /// <param name="control"></param>
        /// <param name="oldPosition"></param>
        /// <param name="newPosition"></param>
        public MovedControlAction(int screenIndex, DesignerControl control, Point oldPosition, Point newPosition)
            : this(screenIndex, oldPosition, newPosition)
        {
            // Null if the control's model is not a ControlInfo; undo, redo and the title would
            // then fail on Model.ID.
            this.Model = control.Model as ControlInfo;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MovedControlAction"/> class.
        /// </summary>
        /// <param name="screenIndex"></param>
        /// <param name="model"></param>
        /// <param name="oldPosition"></param>
        /// <param name="newPosition"></param>
        public MovedControlAction(int screenIndex, ControlInfo model, Point oldPosition, Point newPosition)
            : this(screenIndex, oldPosition, newPosition)
        {
            this.Model = model;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MovedControlAction"/> class.
        /// </summary>
        /// <param name="screenIndex"></param>
        /// <param name="oldPosition"></param>
        /// <param name="newPosition"></param>
        protected MovedControlAction(int screenIndex, Point oldPosition, Point newPosition)
        {
            // Holds the shared fields; the public constructors set Model afterwards.
            this.ScreenIndex = screenIndex;
            this.OldPosition = oldPosition;
            this.NewPosition = newPosition;
        }
        //### constructors - stop ###

        //### protected methods - start ###
        /// <summary>
        /// Gets the title of this undo action.
        /// </summary>
        /// <returns>The title.</returns>
        protected override string GetTitle()
        {
            // The screen number is shown only when the main window owns the undo stack.
            if (App.UndoManager.Window == MainWindow.Current)
            {
                return $"Moved {this.Model.GetDisplayName(true, false, true)} control from ({this.OldPosition}) to ({this.NewPosition}) on screen {this.ScreenIndex + 1}";
            }
            else
            {
                return $"Moved {this.Model.GetDisplayName(true, false, true)} control from ({this.OldPosition}) to ({this.NewPosition})";
            }
        }
        //### protected methods - stop ###

        //### public methods - start ###
        /// <summary>
        /// Undoes this undo action.
        /// </summary>
        public override void Undo()
        {
            // Stays null if no known window owns the undo manager, which leads to the exception
            // below.
            DesignerControl designerControl = null;

            if (App.UndoManager.Window == MainWindow.Current)
            {
                if (this.ScreenIndex != MainWindow.Current.ViewModel.CurrentScreenIndex)
                {
                    MainWindow.Current.SetDesignerScreenWithSelectionInPackageExplorer(this.ScreenIndex);
                }

                // The lookup has to come after the screen switch, because the control exists only
                // on the designer of its own screen.
                designerControl = MainWindow.Current.Designer.GetControlByID(this.Model.ID);
            }
            else if (App.UndoManager.Window == EditLiveTileDialog.Current)
            {
                designerControl = EditLiveTileDialog.Current.Designer.GetControlByID(this.Model.ID);
            }
            else if (App.UndoManager.Window == EditTemplateDialog.Current)
            {
                designerControl = EditTemplateDialog.Current.Designer.GetControlByID(this.Model.ID);
            }

            // A missing control throws instead of silently leaving the undo stack out of step with
            // the layout.
            if (designerControl == null)
            {
                throw new InvalidOperationException("Designer control for undoing actions cannot be found.");
            }

            // Uses a size left in the context by an earlier resize undo in the same scope, if
            // there is one, so a move undone after a resize keeps the restored size rather than
            // the current one.
            var actualSize = ObjectContext.Get<Size>("Size", new Size(designerControl.ActualWidth, designerControl.ActualHeight));
            designerControl.UpdateBounds(this.OldPosition, actualSize);
            // Leaves the restored position in the scope for later actions.
            ObjectContext.Set("Position", this.OldPosition);

            // Update relative positions of slave instances when this control is master (only if there's no parent trace available).
            if (App.UndoManager.Window == MainWindow.Current && ObjectContext.Get<CompositeUndoAction>("Parent", null) == null)
            {
                // Standalone moves sync linked copies here; inside a composite, "Parent" is set
                // and the composite syncs them all at once.
                ComponentHelper.SyncRelativePositionsAfterMove(new[] { this.Model });
            }
        }

        /// <summary>
        /// Redoes this undo action.
        /// </summary>
        public override void Redo()
        {
            DesignerControl designerControl = null;

            if (App.UndoManager.Window == MainWindow.Current)
            {
                if (this.ScreenIndex != MainWindow.Current.ViewModel.CurrentScreenIndex)
                {
                    MainWindow.Current.SetDesignerScreenWithSelectionInPackageExplorer(this.ScreenIndex);
                }

                designerControl = MainWindow.Current.Designer.GetControlByID(this.Model.ID);
            }
            else if (App.UndoManager.Window == EditLiveTileDialog.Current)
            {
                designerControl = EditLiveTileDialog.Current.Designer.GetControlByID(this.Model.ID);
            }
            else if (App.UndoManager.Window == EditTemplateDialog.Current)
            {
                designerControl = EditTemplateDialog.Current.Designer.GetControlByID(this.Model.ID);
            }

            if (designerControl == null)
            {
                throw new InvalidOperationException("Designer control for redoing actions cannot be found.");
            }

            // Redo always uses the current actual size and does not read the context size.
            designerControl.UpdateBounds(this.NewPosition, new Size(designerControl.ActualWidth, designerControl.ActualHeight));

            // Update relative positions of slave instances when this control is master (only if there's no parent trace available).
            if (App.UndoManager.Window == MainWindow.Current && ObjectContext.Get<CompositeUndoAction>("Parent", null) == null)
            {
                ComponentHelper.SyncRelativePositionsAfterMove(new[] { this.Model });
            }
        }
        //### public methods - stop ###
    }
}
