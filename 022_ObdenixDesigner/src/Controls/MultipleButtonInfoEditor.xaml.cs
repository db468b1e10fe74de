namespace Obdenix.Designer.Controls;

/// <summary>
/// Property editor for the button control in the multiselect mode.
/// </summary>
public partial class MultipleButtonInfoEditor : MultipleControlEditorBase
{
    /// <summary>
    /// Constructs the button editor used when several controls are selected.
    /// </summary>
    public MultipleButtonInfoEditor()
    {
        InitializeComponent();
    }
}
