/*
 * A string property editor with a button that opens a modal Excel viewer dialog for the object it
 * is bound to, owned by the main window.
 */
using System.Windows;

namespace Obdenix.Designer.Controls
{
    public partial class ExcelViewerFileIdPropertyEditor : StringPropertyEditor
    {
        public ExcelViewerFileIdPropertyEditor()
        {
            InitializeComponent();
        }

        // Event Handler
        private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() =>
            {
                // BoundedObject is cast to ExcelViewerInfo, so this editor is usable only on
                // properties of that type.
                var window = new Views.ExcelViewerDialog((DataModels.ExcelViewerInfo)BoundedObject) { Owner = MainWindow.Current };
                window.ShowDialog();
            });
        }
    }
}
