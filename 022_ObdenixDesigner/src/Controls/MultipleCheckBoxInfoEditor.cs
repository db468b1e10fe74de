namespace Obdenix.Designer.Controls;

/// <summary>
/// Property editor for the Checkbox control in the multiselect mode.
/// </summary>
public partial class MultipleCheckBoxInfoEditor : MultipleControlEditorBase
{
    /// <summary>
    /// Constructs the checkbox editor for multiselect mode.
    /// </summary>
    public MultipleCheckBoxInfoEditor()
    {
        InitializeComponent();
    }
}
