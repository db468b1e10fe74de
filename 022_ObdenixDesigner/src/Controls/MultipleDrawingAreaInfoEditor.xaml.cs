namespace Obdenix.Designer.Controls;

/// <summary>
/// Property editor for the Drawing Area control in the multiselect mode.
/// </summary>
public partial class MultipleDrawingAreaInfoEditor : MultipleControlEditorBase
{
    /// <summary>
    /// Constructs the drawing area editor for multiselect mode.
    /// </summary>
    public MultipleDrawingAreaInfoEditor()
    {
        InitializeComponent();
    }
}
