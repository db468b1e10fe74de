using Obdenix.Designer.DataModels;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Property editor for the checkbox control (multiselect-aware).
/// </summary>
public partial class CheckBoxInfoEditor : ControlEditorBase
{
    /// <summary>
    /// Constructs the single-selection checkbox editor.
    /// </summary>
    public CheckBoxInfoEditor()
    {
        InitializeComponent();
    }
}
