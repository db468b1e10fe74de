using Obdenix.Designer.DataModels;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Property editor for the drawing area control (multiselect-aware).
/// </summary>
public partial class DrawingAreaInfoEditor : ControlEditorBase
{
    /// <summary>
    /// Constructs the single-selection drawing area editor.
    /// </summary>
    public DrawingAreaInfoEditor()
    {
        InitializeComponent();
    }
}
