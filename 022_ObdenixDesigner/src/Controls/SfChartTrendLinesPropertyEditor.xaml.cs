/*
 * Property editor for a series' trend line collection. It shows a count, clears to an empty
 * collection, or edits through a dialog that reads the series and package from ObjectContext
 * within a scope.
 */
using System.Windows;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for SfChartTrendLinesPropertyEditor.xaml
/// </summary>
public partial class SfChartTrendLinesPropertyEditor : ObjectPropertyEditor, IPropertyEditorValueTextReplacement
{
    public string ValueText
    {
        get
        {
            string value = "n/a";

            try
            {
                var trendLines = Value as SfChartTrendLineInfoCollection;
                // Null and empty both show the prompt text. Otherwise, two items show '2
                // trendline(s) defined'.
                if (trendLines == null || trendLines.Count == 0)
                {
                    value = "Define trendlines...";
                }
                else
                {
                    value = $"{trendLines.Count} trendline(s) defined";
                }
            }
            catch
            {
                // ignore
            }

            return value;
        }
    }

    public SfChartSeriesInfo ChartSeries { get; set; }

    public SfChartTrendLinesPropertyEditor()
    {
        InitializeComponent();
    }

    private void OnClearValueButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this).TryRunWithDispatcher(() =>
        {
            var trendLines = Value as SfChartTrendLineInfoCollection;
            // Clearing an already empty collection assigns nothing, while a null value becomes a
            // new empty collection.
            if (trendLines == null || trendLines.Count > 0)
            {
                Value = new SfChartTrendLineInfoCollection();
            }
        });
    }

    private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this).TryRunWithDispatcher(() =>
        {
            using (ObjectContext.BeginScope(false))
            {
                var chartSeries = BoundedObject as SfChartCartesianSeriesInfo;
                // Only a cartesian series is placed in ObjectContext. For any other bound object,
                // the series is left unset.
                if (chartSeries != null)
                {
                    ObjectContext.Set(chartSeries);
                }
                ObjectContext.Set(ObdenixProject.Package);
                // The dialog gets the current collection, which is null if Value holds another
                // type. Its result is stored only when the dialog closes with OK.
                var dialog = new EditSfChartTrendLinesDialog(Value as SfChartTrendLineInfoCollection) { Owner = MainWindow.Current };
                if (dialog.ShowDialog() == true)
                {
                    Value = dialog.TrendLines;
                }
            }
        });
    }
}
