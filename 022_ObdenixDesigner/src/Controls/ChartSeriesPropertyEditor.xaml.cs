/*
 * Property editor for a chart series binding string. One button writes the current value back to
 * Value, and the other opens a series selection dialog and stores the binding string chosen there.
 * Both handlers pass their work to TryRunWithDispatcher on the owning window.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Controls
{
    public partial class ChartSeriesPropertyEditor : StringPropertyEditor
    {
        public ChartSeriesPropertyEditor()
        {
            InitializeComponent();
        }

        private void OnUpdateValueButtonClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() =>
            {
                var value = Value;
                // Value is cleared first so that writing the saved value back is a real change,
                // not a same-value assignment.
                Value = string.Empty;
                Value = value;
            });
        }

        private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() =>
            {
                var selectPropertyDialog = new SelectChartSeriesDialog(Value)
                {
                    Owner = MainWindow.Current
                };

                // Value changes only when ShowDialog returns true. A false or null result leaves
                // it as it was.
                if (selectPropertyDialog.ShowDialog() == true)
                {
                    Value = selectPropertyDialog.ViewModel.BindingString;
                }
            });
        }
    }
}
