using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System.Linq;

namespace Obdenix.Designer
{
    /// <summary>
    /// Composite of resizes, and possibly moves, that pushes a group resize to component copies
    /// once after all children have run.
    /// </summary>
    internal class ResizedMultipleControlsAction : GeneralCompositeAction
    {
        //### constructors - start ###
        /// <summary>
        /// Initializes a new instance of the <see cref="ResizedMultipleControlsAction"/> class.
        /// </summary>
        /// <param name="screenIndex"></param>
        public ResizedMultipleControlsAction(int screenIndex)
            : base(screenIndex, "Resized")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResizedMultipleControlsAction"/> class.
        /// </summary>
        /// <param name="screenIndex"></param>
        /// <param name="titlePrefix"></param>
        public ResizedMultipleControlsAction(int screenIndex, string titlePrefix)
            : base(screenIndex, titlePrefix)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResizedMultipleControlsAction"/> class.
        /// </summary>
        /// <param name="screenIndex"></param>
        /// <param name="title"></param>
        /// <param name="reverse"></param>
        public ResizedMultipleControlsAction(int screenIndex, string title, bool reverse)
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
            // Component propagation is done only in the main window.
            if (App.UndoManager.Window != MainWindow.Current)
            {
                return;
            }

            // Only the first model found, taking moves before resizes, decides which component is
            // propagated; the remaining controls are assumed to belong to the same instance.
            ControlInfo model = this.Actions.OfType<MovedControlAction>().Select(a => a.Model)
                .Concat(this.Actions.OfType<ResizedControlAction>().Select(a => a.Model)).Where(m => m != null).FirstOrDefault();

            if (model == null)
            {
                return;
            }

            ComponentInstanceInfo instance = ComponentHelper.GetInstanceForControl(model);
            // Propagation starts only from a master instance; a slave or a control with no
            // component is skipped.
            if (instance != null && ComponentHelper.IsMasterInstance(instance))
            {
                ComponentDefinitionInfo definition = ComponentHelper.GetDefinition(instance);
                // No definition means there is nothing to propagate.
                if (definition != null)
                {
                    ComponentHelper.PropagateGroupResize(definition);
                }
            }
        }
        //### private methods - stop ###
    }
}
