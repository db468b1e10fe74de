/*
 * Base for property editors whose bound value is typed as plain object.
 */
namespace Obdenix.Designer.Controls;

public abstract class ObjectPropertyEditor : PropertyEditor<object>
{
    protected ObjectPropertyEditor()
    {
    }
}
