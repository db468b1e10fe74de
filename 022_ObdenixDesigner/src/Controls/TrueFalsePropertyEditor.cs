/*
 * Common base for boolean property editors, fixing the value type to bool.
 */
namespace Obdenix.Designer.Controls
{
    public abstract class TrueFalsePropertyEditor : PropertyEditor<bool>
    {
    }
}
