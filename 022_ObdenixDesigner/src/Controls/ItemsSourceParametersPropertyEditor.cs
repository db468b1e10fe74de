/*
 * Items-source editor variant that passes true to its base to allow query list parameters.
 */
namespace Obdenix.Designer.Controls;

internal class ItemsSourceParametersPropertyEditor : ItemsSourcePropertyEditor
{
    public ItemsSourceParametersPropertyEditor()
        : base(true)
    {
    }
}
