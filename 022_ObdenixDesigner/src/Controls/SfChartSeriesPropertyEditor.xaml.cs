/*
 * Property editor for a chart's series collection that shows a count as its value text and opens a
 * dialog to edit the series together with general chart settings. The dialog can read the chart
 * and package from ObjectContext, set inside a scope that ends once the dialog closes. On OK, the
 * series, preview toggle, general settings and primary axis type are written back to the chart.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using System.Collections.ObjectModel;
using System.Windows;

namespace Obdenix.Designer.Controls
{
	/// <summary>
	/// Interaction logic for SfChartSeriesPropertyEditor.xaml
	/// </summary>
	public partial class SfChartSeriesPropertyEditor : ObjectPropertyEditor, IPropertyEditorValueTextReplacement
	{
        public string ValueText
        {
            get
            {
                // Any exception while building the text is swallowed, so the grid then shows
                // 'n/a'.
                string value = "n/a";

                try
                {
                    var seriesCollection = Value as SfChartSeriesInfoCollection;
                    if (Value != null)
                    {
                        value = $"{seriesCollection.Count} series defined";
                    }
                }
                catch
                {
                    // ignore
                }

                return value;
            }
        }

        public SfChartSeriesPropertyEditor()
		{
			InitializeComponent();
		}

        private void OnOpenDialogButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() =>
            {
                using (ObjectContext.BeginScope(false))
                {
                    var chartObject = BoundedObject as SfChartInfo;
                    // These are set before the dialog is created so the dialog and anything it
                    // builds can read them from ObjectContext.
                    ObjectContext.Set(BoundedObject as SfChartInfo);
                    ObjectContext.Set(ObdenixProject.Package);
                    ObjectContext.Set(ObjectContextID.ChartModel, chartObject);
                    var dialog = new EditSfChartSeriesDialog(chartObject) { Owner = MainWindow.Current };
                    if (dialog.ShowDialog() == true)
                    {
                        Value = dialog.ChartSeries;
                        chartObject.PreviewBackgroundToggle = dialog.ChartObject.PreviewBackgroundToggle;
                        ObservableCollection<ChartSettingItem> generalSettingsList = dialog.GeneralSettingsList;
                        if(generalSettingsList.Count > 0)
                        {
                            foreach (var settings in generalSettingsList)
                            {
                                object settingsValue = settings.ItemObject;
                                // Each setting item carries the chart property it belongs to, so
                                // its value is written to that property on the chart.
                                settings.ItemProperty.SetValue(chartObject, settingsValue);
                            }
                            // The primary axis type is copied only when there were general
                            // settings to apply.
                            chartObject.PrimaryAxisType = dialog.ChartObject.PrimaryAxisType;
                        }
                    }
                }
            });
        }
    }
}
