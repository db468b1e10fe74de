/*
 * Property editor for an axis's strip line collection. It shows a count, clears to an empty
 * collection, or edits through a dialog that reads the axis and package from ObjectContext for the
 * length of a scope.
 */
using System.Windows;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for SfChartStripLinesPropertyEditor.xaml
/// </summary>
public partial class SfChartStripLinesPropertyEditor : ObjectPropertyEditor, IPropertyEditorValueTextReplacement
{
    public string ValueText
    {
        get
        {
            string value = "n/a";

            try
            {
                var stripLines = Value as SfChartStripLineInfoCollection;
                // A missing collection and an empty one both show the prompt text. Otherwise,
                // three items show '3 stripline(s) defined'.
                if (stripLines == null || stripLines.Count == 0)
                {
                    value = "Define striplines...";
                }
                else
                {
                    value = $"{stripLines.Count} stripline(s) defined";
                }
            }
            catch
            {
                // ignore
            }

            return value;
        }
    }

    public SfChartStripLinesPropertyEditor()
    {
        InitializeComponent();
    }

    private void OnClearValueButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this).TryRunWithDispatcher(() =>
        {
            var stripLines = Value as SfChartStripLineInfoCollection;
            // An already empty collection is left as is, so clearing it again assigns nothing. A
            // null value is replaced with an empty collection.
            if (stripLines == null || stripLines.Count > 0)
            {
                Value = new SfChartStripLineInfoCollection();
            }
        });
    }

    private void OnOpenDialogButtonClick(object sender, System.Windows.RoutedEventArgs e)
    {
        Window.GetWindow(this).TryRunWithDispatcher(() =>
        {
            using (ObjectContext.BeginScope(false))
            {
                if (BoundedObject != null)
                    ObjectContext.Set((BoundedObject as SfChartAxisInfo));
                ObjectContext.Set(ObdenixProject.Package);
                var dialog = new EditSfChartStripLinesDialog(Value as SfChartStripLineInfoCollection) { Owner = MainWindow.Current };
                if (dialog.ShowDialog() == true)
                {
                    Value = dialog.StripLines;
                }
            }
        });
    }
}
