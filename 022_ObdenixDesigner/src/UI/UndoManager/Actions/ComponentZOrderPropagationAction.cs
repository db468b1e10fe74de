/*
 * Undoes and redoes spreading a component's control stacking order to its instances. For each
 * instance, the constructor receives the screen index and a list of (controlId, zIndex) pairs.
 * Undo hands those lists to ComponentHelper.RestoreZOrder, while Redo looks up the component
 * definition and calls ComponentHelper.PropagateZOrderChange again. Both directions then reload
 * the designer if its screen is among the saved ones and pass the saved orders to the package
 * explorer update.
 */
using System.Collections.Generic;
using System.Linq;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.UI.UndoManager.Actions
{
    internal class ComponentZOrderPropagationAction : UndoAction
    {
        private readonly string _componentId;
        /// <summary>
        /// One entry per instance; its screen index also decides which designer screen gets
        /// reloaded.
        /// </summary>
        private readonly List<(string instanceId, int screenIndex, List<(string controlId, int zIndex)> zOrder)> _savedOrders;

        public ComponentZOrderPropagationAction(
            string componentId,
            List<(string instanceId, int screenIndex, List<(string controlId, int zIndex)> zOrder)> savedOrders)
        {
            _componentId = componentId;
            _savedOrders = savedOrders;
        }

        protected override string GetTitle()
        {
            return "Propagated z-order change to component instances";
        }

        public override void Undo()
        {
            if (App.UndoManager.Window != MainWindow.Current) return;

            ComponentHelper.RestoreZOrder(_savedOrders);
            ReloadAffectedDesigners();
            MainWindow.Current?.UpdatePackageExplorerZOrder(_savedOrders);
        }

        public override void Redo()
        {
            if (App.UndoManager.Window != MainWindow.Current) return;

            var package = ObdenixProject.Package;
            if (package is null) return;

            var masterDefinition = package.ComponentDefinitions.GetByComponentId(_componentId);
            // A component whose definition is gone makes Redo do nothing, while Undo needs only
            // the saved orders.
            if (masterDefinition is null) return;

            ComponentHelper.PropagateZOrderChange(masterDefinition);
            ReloadAffectedDesigners();
            MainWindow.Current?.UpdatePackageExplorerZOrder(_savedOrders);
        }

        private void ReloadAffectedDesigners()
        {
            var package = ObdenixProject.Package;
            if (package is null) return;

            // Duplicate screen indices collapse in the set, so a screen shared by several
            // instances is checked once.
            var affectedScreenIndices = new HashSet<int>(_savedOrders.Select(s => s.screenIndex));

            var currentScreen = MainWindow.Current?.Designer?.Model as ScreenInfo;
            if (currentScreen is not null)
            {
                int currentIdx = package.Screens.IndexOf(currentScreen);
                // Only the open designer is reloaded, and only when its screen appears in the
                // saved entries.
                if (affectedScreenIndices.Contains(currentIdx))
                    MainWindow.Current.Designer.LoadFromModel(currentScreen);
            }
        }
    }
}
