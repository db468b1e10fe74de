using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Property editor for the Ellipse control (multiselect-aware).
/// </summary>
public partial class EllipseInfoEditor : ControlEditorBase
{
    /// <summary>
    /// Constructs the single-selection ellipse editor.
    /// </summary>
    public EllipseInfoEditor()
    {
        InitializeComponent();
    }
}
