/*
 * A data element editor that passes the Number info type to its base constructor.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

internal class NumberOrStringPropertyEditor : DataElementPropertyEditor
{
    public NumberOrStringPropertyEditor()
        : base(DataElementInfoTypes.Number)
    {
    }
}
