/*
 * Restricts the data element editor to tabular elements. The parameterless constructor disallows
 * query list parameters; the other constructor lets the caller choose.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

internal class ItemsSourcePropertyEditor : DataElementPropertyEditor
{
    public ItemsSourcePropertyEditor() : this(false)
    {
    }

    public ItemsSourcePropertyEditor(bool allowQueryListParameters)
        : base(DataElementInfoCategories.Tabular, allowQueryListParameters)
    {
    }
}
