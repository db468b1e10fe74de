/*
 * Edits an HTML string through a modal EditHTMLCodeDialog seeded with the current Value. Only a
 * confirmed dialog writes HTMLCode back; cancelling or closing leaves Value as it was.
 */
using System.Windows;

namespace Obdenix.Designer.Controls;

public partial class HTMLCodePropertyEditor : StringPropertyEditor
{
    public HTMLCodePropertyEditor()
    {
        InitializeComponent();
    }
    private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this).TryRunWithDispatcher(() =>
        {
            var htmlCodeDialog = new EditHTMLCodeDialog(Value) { Owner = MainWindow.Current };

            if (htmlCodeDialog.ShowDialog().GetValueOrDefault())
            {
                Value = htmlCodeDialog.HTMLCode;
            }
        });

    }
}
