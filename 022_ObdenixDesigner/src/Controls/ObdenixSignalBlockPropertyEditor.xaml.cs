/*
 * Edits a string property that holds a serialized signal collection. The grid shows a count
 * summary, and a button opens a dialog for the full list. The dialog is built from the bound
 * object rather than from Value, and only a confirmed dialog writes its Signals back into Value.
 */
using System.Windows;

namespace Obdenix.Designer.Controls;

public partial class ObdenixSignalBlockPropertyEditor : StringPropertyEditor, IPropertyEditorValueTextReplacement
{
    /// <summary>
    /// Parses Value again on every read, and falls back to "n/a" if parsing throws.
    /// </summary>
    public string ValueText
    {
        get
        {
            var valueText = "n/a";

            try
            {
                ObdenixSignalCollection signalCollection = ObdenixSignalCollection.Parse(Value);
                // A null parse result and an empty collection both produce "No signals defined".
                if ((signalCollection != null) && (signalCollection.Count > 0))
                {
                    // For example, three parsed signals give "3 signals defined", and exactly one
                    // gives the singular text.
                    valueText = (signalCollection.Count > 1) ? $"{signalCollection.Count} signals defined" : $"1 signal defined";
                }
                else
                {
                    valueText = "No signals defined";
                }
            }
            catch
            {
                // Nothing to do => n/a
            }

            return valueText;
        }
    }

    public ObdenixSignalBlockPropertyEditor()
    {
        InitializeComponent();
    }

    private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this).TryRunWithDispatcher(() =>
        {
            EditObdenixSignalsDialog editDialog = new EditObdenixSignalsDialog(BoundedObject)
            {
                Owner = MainWindow.Current
            };

            // A cancelled or closed dialog gives false here, so Value is left untouched.
            if (editDialog.ShowDialog().GetValueOrDefault())
            {
                Value = editDialog.Signals;
            }
        });
    }
}
