using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Designer
{
    /// <summary>
    /// Represents a composite undo action.
    /// </summary>
    internal class GeneralCompositeAction : CompositeUndoAction
    {
        //### protected properties - start ###
        /// <summary>
        /// Gets the title not as the auto-generated one.
        /// </summary>
        protected string Title { get; set; }

        /// <summary>
        /// Gets whether the undo and redo operations of the atomic undo actions ought to be reversed.
        /// </summary>
        protected bool Reverse { get; set; }
        //### protected properties - stop ###

        //### constructors - start ###
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralCompositeAction"/> class.
        /// </summary>
        /// <param name="screenIndex"></param>
        public GeneralCompositeAction(int screenIndex)
            : base(screenIndex)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralCompositeAction"/> class.
        /// </summary>
        /// <param name="screenIndex"></param>
        /// <param name="titlePrefix"></param>
        public GeneralCompositeAction(int screenIndex, string titlePrefix)
            : base(screenIndex, titlePrefix)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralCompositeAction"/> class.
        /// </summary>
        /// <param name="screenIndex"></param>
        /// <param name="title"></param>
        /// <param name="reverse"></param>
        public GeneralCompositeAction(int screenIndex, string title, bool reverse)
            : base (screenIndex)
        {
            // A null title falls back to a fixed text, so GetTitle uses the base title only when
            // Title was never set through this constructor.
            this.Title = title ?? "Composite action";
            this.Reverse = reverse;
        }
        //### constructors - end ###

        //### protected methods - start ###
        /// <summary>
        /// Gets the title of this undo action.
        /// </summary>
        /// <returns>The title.</returns>
        protected override string GetTitle()
        {
            // Replaces the "#[ONSCREEN]#" placeholder in a custom title with localized screen text
            // built from the one-based screen number.
            return this.Title?.Replace("#[ONSCREEN]#", ResourcesHelper.GetValue("UndoManager_OnScreen_0", this.ScreenIndex + 1)) ?? base.GetTitle();
        }
        //### protected methods - stop ###

        //### public methods - start ###
        /// <summary>
        /// Undoes this undo action.
        /// </summary>
        public override void Undo()
        {
            // When Reverse is set, undo runs the child actions in their recorded order instead of
            // being handled by the base class.
            if (this.Reverse)
            {
                // The scope carries "Parent" to the child actions, so single move and resize
                // actions skip their own slave sync and leave it to FinalizeUndo or FinalizeRedo.
                using (ObjectContext.BeginScope(true))
                {
                    ObjectContext.Set("Parent", this);

                    // Works on a copy, so reversing it never changes the order stored in Actions.
                    List<UndoAction> actionsInReverseOrder = new List<UndoAction>(this.Actions);
                    actionsInReverseOrder.Reverse();

                    // PrepareUndo runs before any child and FinalizeUndo after all of them, so
                    // subclasses can set up shared context first and act on what was gathered at
                    // the end.
                    this.PrepareUndo();
                    actionsInReverseOrder.ForEach(action => action.Undo());
                    this.FinalizeUndo();
                }
            }
            else
            {
                base.Undo();
            }
        }

        /// <summary>
        /// Redoes this undo action.
        /// </summary>
        public override void Redo()
        {
            // Without Reverse, redo replays children in recorded order inside the same "Parent"
            // scope; with Reverse the base class handles it.
            if (!this.Reverse)
            {
                using (ObjectContext.BeginScope(true))
                {
                    ObjectContext.Set("Parent", this);

                    List<UndoAction> actions = new List<UndoAction>(this.Actions);

                    this.PrepareRedo();
                    actions.ForEach(action => action.Redo());
                    this.FinalizeRedo();
                }
            }
            else
            {
                base.Redo();
            }
        }
        //### public methods - stop ###
    }
}
