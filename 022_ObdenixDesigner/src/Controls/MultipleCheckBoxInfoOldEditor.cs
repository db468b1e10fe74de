namespace Obdenix.Designer.Controls;

/// <summary>
/// MultipleCheckBoxInfoEditor for the old CheckBox.
/// </summary>
public partial class MultipleCheckBoxInfoOldEditor : MultipleControlEditorBase
{
    /// <summary>
    /// Constructs the old checkbox editor for multiselect mode.
    /// </summary>
    public MultipleCheckBoxInfoOldEditor()
    {
        InitializeComponent();
    }
}
