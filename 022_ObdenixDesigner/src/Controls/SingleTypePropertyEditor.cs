using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

/// <summary>
/// An editor for a single data source. Only a single data source of any type can be selected.
/// </summary>
internal class SingleTypePropertyEditor : DataElementPropertyEditor
{
    /// <summary>Default constructor.</summary>
    public SingleTypePropertyEditor()
    {
    }
}
