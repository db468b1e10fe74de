/*
 * A data element editor that passes the String info type to its base constructor.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

internal class OnlyStringVariablePropertyEditor : DataElementPropertyEditor
{
    public OnlyStringVariablePropertyEditor()
        : base(DataElementInfoTypes.String)
    {
    }
}
