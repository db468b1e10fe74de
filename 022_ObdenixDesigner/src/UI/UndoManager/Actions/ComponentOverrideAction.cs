/*
 * Undo entry for switching a single property override on a control inside a component instance.
 * Overrides are kept as "controlId.propertyName" strings in the instance's OverriddenProperties.
 * _wasOverridden records the state before the change, so Undo restores that state and Redo applies
 * the opposite one.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.UI.UndoManager.Actions;

internal class ComponentOverrideAction : UndoAction
{
    private readonly string _instanceId;
    private readonly string _controlId;
    private readonly string _propertyName;
    /// <summary>
    /// True means the change removed an existing override; false means it added one.
    /// </summary>
    private readonly bool _wasOverridden;

    public ComponentOverrideAction(string instanceId, string controlId, string propertyName, bool wasOverridden)
    {
        _instanceId = instanceId;
        _controlId = controlId;
        _propertyName = propertyName;
        _wasOverridden = wasOverridden;
    }

    protected override string GetTitle()
    {
        return !_wasOverridden
            ? $"Set override '{_propertyName}' on control '{_controlId}'"
            : $"Removed override '{_propertyName}' on control '{_controlId}'";
    }

    public override void Undo()
    {
        if (!ReferenceEquals(App.UndoManager.Window, MainWindow.Current)) return;

        // This is a no-op when there is no package, no instance collection or no instance with
        // this id.
        var compInst = ObdenixProject.Package?.ComponentInstances?.GetByInstanceId(_instanceId);
        if (compInst == null) return;

        // For example, control "btn1" and property "Text" give the key "btn1.Text".
        var key = _controlId + "." + _propertyName;
        if (_wasOverridden)
            compInst.OverriddenProperties.Add(key);
        else
            compInst.OverriddenProperties.Remove(key);
    }

    public override void Redo()
    {
        if (!ReferenceEquals(App.UndoManager.Window, MainWindow.Current)) return;

        var compInst = ObdenixProject.Package?.ComponentInstances?.GetByInstanceId(_instanceId);
        if (compInst == null) return;

        var key = _controlId + "." + _propertyName;
        if (_wasOverridden)
            compInst.OverriddenProperties.Remove(key);
        else
            compInst.OverriddenProperties.Add(key);
    }
}
