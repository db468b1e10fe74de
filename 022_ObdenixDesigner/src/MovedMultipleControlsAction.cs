using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Designer
{
    /// <summary>
    /// Composite of move actions whose linked component copies are synced once, after all children
    /// have run.
    /// </summary>
    internal class MovedMultipleControlsAction : GeneralCompositeAction
    {
        //### constructors - start ###
        /// <summary>
        /// Initializes a new instance of the <see cref="MovedMultipleControlsAction"/> class.
        /// </summary>
        /// <param name="screenIndex"></param>
        public MovedMultipleControlsAction(int screenIndex)
            : base(screenIndex, "Moved")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MovedMultipleControlsAction"/> class.
        /// </summary>
        /// <param name="screenIndex"></param>
        /// <param name="titlePrefix"></param>
        public MovedMultipleControlsAction(int screenIndex, string titlePrefix)
            : base(screenIndex, titlePrefix)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MovedMultipleControlsAction"/> class.
        /// </summary>
        /// <param name="screenIndex"></param>
        /// <param name="title"></param>
        /// <param name="reverse"></param>
        public MovedMultipleControlsAction(int screenIndex, string title, bool reverse)
            : base(screenIndex, title, reverse)
        {
        }
        //### constructors - end ###

        //### protected methods - start ###
        protected override void FinalizeUndo()
        {
            this.SyncComponentSlaves();
        }

        protected override void FinalizeRedo()
        {
            this.SyncComponentSlaves();
        }
        //### protected methods - stop ###

        //### private methods - start ###
        private void SyncComponentSlaves()
        {
            // Linked copies are kept in sync only in the main window.
            if (App.UndoManager.Window != MainWindow.Current)
            {
                return;
            }

            // Only MovedControlAction children with a model are synced; any other children are
            // ignored.
            List<ControlInfo> models = this.Actions.OfType<MovedControlAction>().Select(a => a.Model).Where(m => m != null).ToList();
            // Nothing to sync when there are no move children, so the helper is never called with
            // an empty list.
            if (models.Count == 0)
            {
                return;
            }

            ComponentHelper.SyncRelativePositionsAfterMove(models);
        }
        //### private methods - stop ###
    }
}
