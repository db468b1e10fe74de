/*
 * Clears the bound string property by setting Value to null when the delete button is clicked.
 */
using System.Windows;

namespace Obdenix.Designer.Controls;

public partial class IconDeleteButtonPropertyEditor : StringPropertyEditor
{
    public IconDeleteButtonPropertyEditor()
    {
        InitializeComponent();
    }

    private void OnDeleteIconButtonClick(object sender, RoutedEventArgs e) => Value = null;
}
