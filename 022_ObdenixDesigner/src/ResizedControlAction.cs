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
    /// Records resizing one control, keeping its current top-left position, which is taken from its
    /// Margin.
    /// </summary>
    internal class ResizedControlAction : UndoAction
    {
        //### public properties - start ###
        /// <summary>
        /// Gets the index of the screen where the control was resized.
        /// </summary>
        public int ScreenIndex { get; protected set; }

        public ControlInfo Model { get; protected set; }

        /// <summary>
        /// Gets the old size of the control.
        /// </summary>
        public Size OldSize { get; protected set; }

        /// <summary>
        /// Gets the new size of the control.
        /// </summary>
        public Size NewSize { get; protected set; }
        //### public properties - stop ###

        //## constructors - start ###
        /// <summary>
        /// Initializes a new instance of the <see cref="ResizedControlAction"/> class.
        /// </summary>
        /// <param name="screenIndex"></param>
        /// <param name="control"></param>
        /// <param name="oldSize"></param>
        /// <param name="newSize"></param>
        public ResizedControlAction(int screenIndex, DesignerControl control, Size oldSize, Size newSize)
            : this(screenIndex, oldSize, newSize)
        {
            // Null if the model is not a ControlInfo; later lookups by Model.ID would then fail.
            this.Model = control.Model as ControlInfo;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ResizedControlAction"/> class.
        /// </summary>
        /// <param name="screenIndex"></param>
        /// <param name="model"></param>
        /// <param name="oldSize"></param>
        /// <param name="newSize"></param>
        public ResizedControlAction(int screenIndex, ControlInfo model, Size oldSize, Size newSize)
            : this(screenIndex, oldSize, newSize)
        {
            this.Model = model;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ResizedControlAction"/> class.
        /// </summary>
        /// <param name="screenIndex"></param>
        /// <param name="oldSize"></param>
        /// <param name="newSize"></param>
        protected ResizedControlAction(int screenIndex, Size oldSize, Size newSize)
        {
            this.ScreenIndex = screenIndex;
            this.OldSize = oldSize;
            this.NewSize = newSize;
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
                return $"Resized {this.Model.GetDisplayName(true, false, true)} control from ({this.OldSize}) to ({this.NewSize}) on screen {this.ScreenIndex + 1}";
            }
            else
            {
                return $"Resized {this.Model.GetDisplayName(true, false, true)} control from ({this.OldSize}) to ({this.NewSize})";
            }
        }
        //### protected methods - stop ###

        //### public methods - start ###
        /// <summary>
        /// Undoes this undo action.
        /// </summary>
        public override void Undo()
        {
            DesignerControl designerControl = null;

            if (App.UndoManager.Window == MainWindow.Current)
            {
                if (this.ScreenIndex != MainWindow.Current.ViewModel.CurrentScreenIndex)
                {
                    MainWindow.Current.SetDesignerScreenWithSelectionInPackageExplorer(this.ScreenIndex);
                }

                // Looked up after the screen switch, because the control is found only on its own
                // screen's designer.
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

            // A missing control throws, so the layout and the undo stack never fall out of step
            // silently.
            if (designerControl == null)
            {
                throw new InvalidOperationException("Designer control for undoing actions cannot be found.");
            }

            // The position comes from the margin's left and top, so only the size changes.
            designerControl.UpdateBounds(new Point(designerControl.Margin.Left, designerControl.Margin.Top), this.OldSize);
            // A move undone later in the same scope reads this size, so the restored size is not
            // replaced by the current one.
            ObjectContext.Set("Size", this.OldSize);

            // Update relative positions of slave instances when this control is master (only if there's no parent trace available).
            if (App.UndoManager.Window == MainWindow.Current && ObjectContext.Get<CompositeUndoAction>("Parent", null) == null)
            {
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

            designerControl.UpdateBounds(new Point(designerControl.Margin.Left, designerControl.Margin.Top), this.NewSize);
            // As with undo, this leaves the new size for any move that follows in the scope.
            ObjectContext.Set("Size", this.NewSize);

            // Update relative positions of slave instances when this control is master (only if there's no parent trace available).
            if (App.UndoManager.Window == MainWindow.Current && ObjectContext.Get<CompositeUndoAction>("Parent", null) == null)
            {
                ComponentHelper.SyncRelativePositionsAfterMove(new[] { this.Model });
            }
        }
        //### public methods - stop ###
    }
}
