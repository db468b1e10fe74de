/*
 * Edits a string property through a modal GoogleDocsModelDialog. The dialog works on the bound
 * object, cast to GoogleDocsInfo, and is owned by the main window. Its result is not read back
 * into Value.
 */
using System.Windows;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Views;

namespace Obdenix.Designer.Controls;

public partial class GoogleDocsFileIdPropertyEditor : StringPropertyEditor
{
    public GoogleDocsFileIdPropertyEditor()
    {
        InitializeComponent();
    }

    private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this).TryRunWithDispatcher(() =>
        {
            var dlg = new GoogleDocsModelDialog((GoogleDocsInfo)BoundedObject) { Owner = MainWindow.Current };
            dlg.ShowDialog();
        });
    }
}
