using Obdenix.Designer.DataModels;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Property editor for the old version of the checkbox (not multiselect-aware).
/// </summary>
public partial class CheckBoxOldInfoEditor : ControlEditorBase
{
    /// <summary>
    /// Constructs the editor for the old checkbox, which has no multiselect awareness.
    /// </summary>
    public CheckBoxOldInfoEditor()
    {
        InitializeComponent();
    }
}
