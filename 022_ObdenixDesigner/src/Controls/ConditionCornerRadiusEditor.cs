/*
 * Edits CornerRadius condition values with CornerRadiusPropertyEditor and converts between the
 * stored value, which may be a string, and the control's value. Going into the editor, a string is
 * parsed into a CornerRadius. Coming out, a string passes through unchanged and a CornerRadius is
 * formatted with ToString.
 */
using System;
using System.Windows;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;


namespace Obdenix.Designer.Controls;

class ConditionCornerRadiusEditor : ConditionEditor<CornerRadiusPropertyEditor>
{
    protected override CornerRadiusPropertyEditor CreateEditor()
    {
        return base.CreateEditor();
    }

    protected override void SetValueDependencyProperty()
    {
        ValueProperty = CornerRadiusPropertyEditor.ValueProperty;
    }


    /// <summary>
    /// A string whose property is not a CornerRadius throws inside the try, is caught by the empty
    /// catch, and falls through to the raw Value. A non-string value also comes back unchanged.
    /// </summary>
    protected override object GetEditorControlValue(ThenBlockItem thenBlockItem)
    {
        var val = thenBlockItem?.Value as string;

        if (val is not null)
        {
            try
            {
                if (thenBlockItem?.Property?.PropertyType == typeof(CornerRadius))
                {
                    CornerRadiusToTextConverter.TryParseCornerRadiusString(val, out var cr);
                    return cr;
                }
                
                throw new NotSupportedException("Property type must a corner radius type. [ConditionCornerRadiusEditor]");
            }
            catch{}
        }

        return thenBlockItem is null ? null : thenBlockItem.Value;
    }

    /// <summary>
    /// Throws NotSupportedException unless the property type is CornerRadius. A failing cast inside
    /// the try is swallowed and ends in the same throw.
    /// </summary>
    public override string GetStringValueFromEditorValue(ThenBlockItem thenBlockItem)
    {
        if(thenBlockItem?.Property?.PropertyType == typeof(CornerRadius))
        {
            try
            {
                var value = thenBlockItem?.Value;
                if (value is string)
                {
                    return value.ToString();
                }

                return ((CornerRadius) (thenBlockItem?.Value)).ToString();
            }
            catch{}
        }

        throw new NotSupportedException("Property type must a corner radius type. [ConditionCornerRadiusEditor]");
    }
}
