/*
 * A format editor that passes the Number selection type to its base constructor.
 */
namespace Obdenix.Designer.Controls;

public class NumberFormatPropertyEditor : FormatPropertyEditor
{
    public NumberFormatPropertyEditor()
        : base(FormatSelectionTypes.Number)
    {
    }
}
