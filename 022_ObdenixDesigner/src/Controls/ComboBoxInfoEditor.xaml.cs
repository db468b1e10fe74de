/*
 * Loads the ComboBox property editor and, when a routed event wired in markup fires, tells its
 * column editor to update the display-value columns.
 */
using Obdenix.Designer.DataModels;
using Obdenix.ExtensionKit;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Property editor for the ComboBox control (multiselect-aware).
/// </summary>
public partial class ComboBoxInfoEditor : ControlEditorBase
{
    public ComboBoxInfoEditor()
    {
        InitializeComponent();
    }

    private void OnUpdateDisplayValueColumns(object sender, RoutedEventArgs e)
    {
        ColumnEditor.UpdateColumns();
    }
}
