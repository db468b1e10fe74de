/*
 * Builds one value editor control for a ThenBlockItem and two-way binds the editor's value
 * property to the item's Value. A subclass chooses which dependency property holds the value and
 * can replace how the control is created, adjusted and converted. The order inside ResolveEditor
 * matters: ValueProperty must be assigned before the binding is made.
 */
using Obdenix.Designer.ViewModels;
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Data;

namespace Obdenix.Designer.Controls;

public abstract class ConditionEditor<T> : FrameworkElement, IConditionEditor where T : FrameworkElement, new()
{
    protected abstract void SetValueDependencyProperty();

    protected event EventHandler EditorCreated;

    protected T Editor { get; set; }

    protected DependencyProperty ValueProperty { get; set; }

    public virtual FrameworkElement ResolveEditor(ThenBlockItem thenBlockItem)
    {
        Editor = CreateEditor();
        AdjustEditor(thenBlockItem);
        SetAutomationId(thenBlockItem);
        SetValueDependencyProperty();
        // Normalizes the stored value before binding, so the editor first receives a value in the
        // form it expects, such as an enum instead of its name string.
        if (thenBlockItem != null) thenBlockItem.Value = GetEditorControlValue(thenBlockItem);
        ResolveValueBinding(thenBlockItem);
        EditorCreated?.Invoke(this, EventArgs.Empty);
        return Editor;
    }

    protected virtual T CreateEditor()
    {
        return new T();
    }

    protected virtual void AdjustEditor(ThenBlockItem thenBlockItem)
    {
    }

    private void SetAutomationId(ThenBlockItem thenBlockItem)
    {
        // An automation id that is already set is kept. Otherwise a property named "Opacity" gives
        // "CondFmtThen_ValueEditor_Opacity", and a missing property name gives
        // "CondFmtThen_ValueEditor".
        if (Editor == null || !string.IsNullOrEmpty(AutomationProperties.GetAutomationId(Editor))) return;
        var propertyName = thenBlockItem?.Property?.PropertyName;
        AutomationProperties.SetAutomationId(Editor,
            string.IsNullOrEmpty(propertyName) ? "CondFmtThen_ValueEditor" : "CondFmtThen_ValueEditor_" + propertyName);
    }

    protected virtual IValueConverter CreateValueConverter()
    {
        return null;
    }

    protected virtual void ResolveValueBinding(ThenBlockItem formatting)
    {
        // TwoWay with the PropertyChanged trigger, so each edit in the control is written back to
        // Value immediately, passing through the subclass converter when one is supplied.
        var valueBinding = new Binding(nameof(formatting.Value))
        {
            Source = formatting, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Mode = BindingMode.TwoWay,
            Converter = CreateValueConverter()
        };
        BindingOperations.SetBinding(Editor, ValueProperty, valueBinding);
    }

    protected virtual object GetEditorControlValue(ThenBlockItem thenBlockItem)
    {
        return thenBlockItem?.Value;
    }

    public virtual string GetStringValueFromEditorValue(ThenBlockItem thenBlockItem)
    {
        return thenBlockItem?.Value?.ToString();
    }
}
