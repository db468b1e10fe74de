/*
 * Property editor for a colour collection string. It opens ColorCollectionDialog with the current
 * value, owned by the main window, and writes the dialog's Colors back to Value when the user
 * confirms.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Views.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for ColorCollectionEditor.xaml
    /// </summary>
    public partial class ColorCollectionEditor : StringPropertyEditor
    {
        public ColorCollectionEditor()
        {
            InitializeComponent();
        }

        private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() =>
            {
                // The dialog is modal, so the handler waits here until it closes.
                var selectPropertyDialog = new ColorCollectionDialog(Value)
                {
                    Owner = MainWindow.Current
                };

                // A false or null result from ShowDialog leaves Value unchanged.
                if (selectPropertyDialog.ShowDialog() == true)
                {
                    Value = selectPropertyDialog.Colors;
                }
            });
        }
    }
}
