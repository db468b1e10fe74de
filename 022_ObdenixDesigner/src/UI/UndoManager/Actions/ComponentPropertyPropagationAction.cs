/*
 * Undoes and redoes one property change copied from a component to the controls of its instances.
 * For each instance id, the dictionary holds the id of a control on that instance's screen and the
 * value the control had before. Undo writes each control's old value back, and Redo writes the
 * single new value to every control. Values are set through reflection by property name, and an
 * instance, screen, control or property that no longer exists is skipped.
 */
using System.Collections.Generic;
using System.Reflection;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.UI.UndoManager.Actions
{
    internal class ComponentPropertyPropagationAction : UndoAction
    {
        private readonly string _componentName;
        private readonly string _propertyName;
        private readonly object _newValue;

        // instanceId -> (controlId, previous value)
        private readonly Dictionary<string, (string controlId, object oldValue)> _affectedInstances;

        public ComponentPropertyPropagationAction(
            string componentName,
            string propertyName,
            object newValue,
            Dictionary<string, (string controlId, object oldValue)> affectedInstances)
        {
            _componentName = componentName;
            _propertyName = propertyName;
            _newValue = newValue;
            _affectedInstances = affectedInstances;
        }

        protected override string GetTitle()
        {
            return $"Propagated '{_propertyName}' change across component '{_componentName}' instances";
        }

        public override void Undo()
        {
            if (App.UndoManager.Window != MainWindow.Current) return;

            var package = ObdenixProject.Package;
            if (package is null) return;

            // Each entry resolves its instance, then the screen by the instance's ScreenIndex,
            // then the control by id; a break anywhere skips only that entry.
            foreach (var kvp in _affectedInstances)
            {
                var instance = package.ComponentInstances.GetByInstanceId(kvp.Key);
                if (instance is null) continue;

                var screen = package.Screens.TryGetOrDefault(instance.ScreenIndex);
                if (screen is null) continue;

                var control = screen.Controls.GetByID(kvp.Value.controlId);
                if (control is null) continue;

                // A name matching no public instance property makes GetProperty return null, so
                // that control is left unchanged.
                control.GetType().GetProperty(_propertyName, BindingFlags.Public | BindingFlags.Instance)
                    ?.SetValue(control, kvp.Value.oldValue);
            }
        }

        public override void Redo()
        {
            if (App.UndoManager.Window != MainWindow.Current) return;

            var package = ObdenixProject.Package;
            if (package is null) return;

            foreach (var kvp in _affectedInstances)
            {
                var instance = package.ComponentInstances.GetByInstanceId(kvp.Key);
                if (instance is null) continue;

                var screen = package.Screens.TryGetOrDefault(instance.ScreenIndex);
                if (screen is null) continue;

                var control = screen.Controls.GetByID(kvp.Value.controlId);
                if (control is null) continue;

                // Every control gets the same _newValue, unlike Undo, which restores each
                // control's own old value.
                control.GetType().GetProperty(_propertyName, BindingFlags.Public | BindingFlags.Instance)
                    ?.SetValue(control, _newValue);
            }
        }
    }
}
