using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    /// <summary>
    /// Composite of control removals. Its undo collects the re-added controls so the edit dialogs
    /// can select them afterwards.
    /// </summary>
    internal class RemovedMultipleControlsAction : GeneralCompositeAction
    {
        //### protected properties - start ###
        /// <summary>
        /// Gets a map with removed group actions corresponding via group ID to removed group infos.
        /// </summary>
        protected Dictionary<int, RemovedGroupAction> RemovedGroupActionMap { get; set; }   // protected due to cascading.
        //### protected properties - stop ###

        //### constructors - start ###
        /// <summary>
        /// Initializes a new instance of the <see cref="RemovedMultipleControlsAction"/> class.
        /// </summary>
        /// <param name="screenIndex"></param>
        public RemovedMultipleControlsAction(int screenIndex)
            : base(screenIndex, "Removed")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RemovedMultipleControlsAction"/> class.
        /// </summary>
        /// <param name="screenIndex"></param>
        /// <param name="titlePrefix"></param>
        public RemovedMultipleControlsAction(int screenIndex, string titlePrefix)
            : base(screenIndex, titlePrefix)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RemovedMultipleControlsAction"/> class.
        /// </summary>
        /// <param name="screenIndex"></param>
        /// <param name="title"></param>
        /// <param name="reverse"></param>
        public RemovedMultipleControlsAction(int screenIndex, string title, bool reverse)
            : base(screenIndex, title, reverse)
        {
        }
        //### constructors - end ###

        //### protected methods - start ###
        protected override void PrepareUndo()
        {
            // Creates the list that each RemovedControlAction.Undo fills in this scope; it must
            // exist before any child runs.
            ObjectContext.Set<List<DesignerControl>>(ObjectContextID.UndoAddedControlList, new List<DesignerControl>());
        }

        protected override void FinalizeUndo()
        {
            // The main window keeps its own selection, and only the edit dialogs reselect the
            // restored controls.
            if (App.UndoManager.Window == MainWindow.Current)
            {
                return;
            }

            // Read inside the same scope that PrepareUndo filled.
            List<DesignerControl> designerControls = ObjectContext.Get<List<DesignerControl>>(ObjectContextID.UndoAddedControlList);
            if (App.UndoManager.Window == EditLiveTileDialog.Current)
            {
                // Clears the old selection first so that only the restored controls end up
                // selected.
                EditLiveTileDialog.Current.Designer.DeselectAll();
                foreach (DesignerControl designerControl in designerControls)
                {
                    EditLiveTileDialog.Current.Designer.Select(designerControl);
                }
            }
            else if (App.UndoManager.Window == EditTemplateDialog.Current)
            {
                EditTemplateDialog.Current.Designer.DeselectAll();
                foreach (DesignerControl designerControl in designerControls)
                {
                    EditTemplateDialog.Current.Designer.Select(designerControl);
                }
            }
        }
        //### protected methods - stop ###
    }
}
