namespace Obdenix.Designer.Controls;

/// <summary>
/// Property editor for the DatePicker control in the multiselect mode.
/// </summary>
public partial class MultipleDatePickerInfoEditor : MultipleControlEditorBase
{
    /// <summary>
    /// Constructs the date picker editor for multiselect mode.
    /// </summary>
    public MultipleDatePickerInfoEditor()
    {
        InitializeComponent();
    }
}
