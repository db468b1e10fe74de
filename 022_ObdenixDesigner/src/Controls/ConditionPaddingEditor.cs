/*
 * Edits a Thickness-typed then-block value with a PaddingPropertyEditor bound on
 * PropertyEditor<object>.ValueProperty. The stored value may be text, so GetEditorControlValue
 * parses it into a Thickness for the control, and GetStringValueFromEditorValue turns the edited
 * value back into text.
 */
using System;
using System.Windows;
using Obdenix.Designer.ViewModels;

namespace Obdenix.Designer.Controls;

internal class ConditionPaddingEditor : ConditionEditor<PaddingPropertyEditor>
{
    protected override PaddingPropertyEditor CreateEditor()
    {
        return base.CreateEditor();
    }

    protected override void SetValueDependencyProperty()
    {
        ValueProperty = PropertyEditor<object>.ValueProperty;
    }

    protected override object GetEditorControlValue(ThenBlockItem thenBlockItem)
    {
        if (thenBlockItem?.Value is string stringValue)
        {
            try
            {
                // Only Thickness properties are parsed; for any other type the throw below is
                // swallowed by the empty catch, so control falls through to the final return of
                // the raw string.
                if (thenBlockItem?.Property?.PropertyType == typeof(Thickness))
                {
                    ThicknessToTextConverter.TryParseThicknessString(stringValue, out var thickness);
                    return thickness;
                }
                else
                {
                    throw new NotSupportedException("Property type must a thickness type. [ConditionThicknessEditor]");
                }
            }
            catch { }
        }
        // Reached for a null item, for a non-string value such as an already parsed Thickness, and
        // for strings of non-Thickness properties, all passed to the control unchanged.
        return thenBlockItem?.Value;
    }

    public override string GetStringValueFromEditorValue(ThenBlockItem thenBlockItem)
    {
        if (thenBlockItem?.Property?.PropertyType == typeof(Thickness))
        {
            try
            {
                // A string is returned as stored; any other value is unboxed as Thickness, and a
                // value that is not one, null included, makes the cast throw, which the catch
                // swallows so the method ends in the throw below.
                return thenBlockItem?.Value is string
                    ? thenBlockItem.Value.ToString()
                    : ((Thickness)thenBlockItem?.Value).ToString();
            }
            catch (Exception) { }
        }
        // Reached for any non-Thickness property and for a value that could not be cast to
        // Thickness.
        throw new NotSupportedException("Property type must be a thickness type. [PaddingPropertyEditor]");
    }
}
