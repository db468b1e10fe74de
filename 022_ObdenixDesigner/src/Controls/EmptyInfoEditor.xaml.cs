namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for EmptyInfoEditor.xaml
/// </summary>
public partial class EmptyInfoEditor : ControlEditorBase
{
    /// <summary>
    /// Only loads the XAML layout; it adds no editing logic of its own.
    /// </summary>
    public EmptyInfoEditor()
    {
        InitializeComponent();
    }
}
