/*
 * Edits a then-block value that refers to a package resource: stored IDs are resolved to
 * ResourceInfo objects for the control, and converted back to the ID text afterwards.
 */
using System.Linq;
using Obdenix.Designer.ViewModels;

namespace Obdenix.Designer.Controls;

internal class ConditionResourcePropertyEditor : ConditionEditor<ResourcePropertyEditor>
{
    protected override void SetValueDependencyProperty()
    {
        ValueProperty = PropertyEditor<DataModels.ResourceInfo>.ValueProperty;
    }

    protected override object GetEditorControlValue(ThenBlockItem thenBlockItem)
    {
        if (thenBlockItem?.Value is string valueString)
        {
            // An ID with no matching resource yields null.
            return MainWindow.Current.ViewModel.Package.Resources.FirstOrDefault(a => a.ID == valueString);
        }
        return thenBlockItem?.Value;
    }

    public override string GetStringValueFromEditorValue(ThenBlockItem thenBlockItem)
    {
        return thenBlockItem?.Value is DataModels.ResourceInfo info ? info.ID : thenBlockItem?.Value?.ToString();
    }
}
