namespace Obdenix.Designer.Controls;

/// <summary>
/// Property editor for the ComboBox control in the multiselect mode.
/// </summary>
public partial class MultipleComboBoxInfoEditor : MultipleControlEditorBase
{
    /// <summary>
    /// Constructs the combo box editor for multiselect mode.
    /// </summary>
    public MultipleComboBoxInfoEditor()
    {
        InitializeComponent();
    }
}
