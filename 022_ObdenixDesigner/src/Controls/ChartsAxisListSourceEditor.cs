using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// base class to show the columns for given source as combobox items.
    /// </summary>
    internal abstract class ChartsAxisListSourceEditor : ComboBox
    {
        /// <summary>
        /// class to provide a reference to parent object
        /// </summary>
        public Obdenix.Designer.DataModels.SfChartSeriesInfo? ChartSeries { get; set; }

        /// <summary>
        /// Returns a list of available columns names for the axis (x, y, x1, y1, ...)
        /// </summary>
        /// <param name="chartSeries"></param>
        /// <returns></returns>
        protected abstract IList<string> GetColumnNamesForAxisType(SfChartSeriesInfo chartSeries);

        /// <summary>
        /// Chart-level overload; the template code only calls the series overload.
        /// </summary>
        protected abstract IList<string> GetColumnNamesForAxisType(SfChartInfo chart);

        /// <summary>
        /// Adds the column names for the given SfChartAxisInfoTypes.
        /// </summary>
        /// <param name="listElement"></param>
        /// <param name="columnNames"></param>
        /// <param name="axisType"></param>
        protected abstract void AddColumnNamesForAxisType(ListElementInfo listElement, IList<string> columnNames, SfChartAxisInfoTypes? axisType);

        /// <summary>
        /// Applies the style and the list of available columns when the template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The style is set from resources here, so the ComboBoxPropertyGridStyle resource must
            // be reachable from this control.
            Style = (System.Windows.Style)FindResource("ComboBoxPropertyGridStyle");

            // set new list as ItemsSource
            ItemsSource = GetColumnNamesForAxisType(ChartSeries);

            // Handlers are attached each time the template is applied; applying it again would
            // attach them once more.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Enables listening for changes to the source of the used datasource
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Subscribing on load and removing on unload keeps the series from holding on to an
            // editor that has left the tree.
            if (ChartSeries != null)
            {
                ChartSeries.PropertyChanged += OnChartSeriesPropertyChanged;
            }
        }

        /// <summary>
        /// Disables listening for changes to the source of the used datasource
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (ChartSeries != null)
            {
                ChartSeries.PropertyChanged -= OnChartSeriesPropertyChanged;
            }
        }

        /// <summary>
        /// This method listens for changes to the source of the used datasource and updates the list of available columns.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnChartSeriesPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of the series source alters the available columns; other property
            // changes are ignored.
            if (e.PropertyName != nameof(SfChartSeriesInfo.Source)) return;

            var value = SelectedValue as string;

            var availableData = GetColumnNamesForAxisType(ChartSeries);
            // set new list as ItemsSource
            ItemsSource = availableData;

            // The earlier selection survives only if the new source still has that column,
            // otherwise the first column is picked, or none when the list is empty.
            if (value.IsNotNullOrEmpty() && availableData.Contains(value))
            {
                // reset value
                SelectedValue = value;
            }
            else
            {
                // reset index
                SelectedIndex = 0;
            }
        }

        /// <summary>
        /// This method returns the column names for the given SfChartAxisInfoTypes.
        /// </summary>
        /// <param name="chartSeries"></param>
        /// <param name="chartAxis"></param>
        /// <returns></returns>
        protected IList<string> GetColumnNamesForAxisType(SfChartSeriesInfo? chartSeries, SfChartAxisInfo? chartAxis)
        {
            var columnNames = new List<string>();

            // Every early exit returns an empty list, so the combo box shows no choices rather
            // than failing.
            if (chartSeries == null || chartSeries.Source.IsNullOrEmpty()) return columnNames;
            if (MainWindow.Current.ViewModel.Package is not { } package) return columnNames;

            var binding = DesignerBinding.Parse(chartSeries.Source, false);

            if (binding == null) return columnNames;
            // The element lookup uses the binding's element name, which is assumed non-null after
            // a successful parse.
            if (package.Data.Elements[binding.ElementName!] is not ListElementInfo listElement) return columnNames;
            if (listElement.Columns == null || listElement.Columns.Count <= 0) return columnNames;

            var editChartSeriesDialog = this.GetParentOfTypeOrBaseType<EditSfChartSeriesDialog>();

            // The first series in the dialog list gets columns with no axis type filter; later
            // series use the type of the last series' X column.
            if (editChartSeriesDialog != null &&
                editChartSeriesDialog.ChartSeriesListBox.SelectedIndex == 0)
            {
                AddColumnNamesForAxisType(listElement, columnNames, null);
            }
            else
            {
                if (editChartSeriesDialog?.ChartSeriesListBox.ItemsSource is not ObservableCollection<InfoObject> tempCollection) return columnNames;

                if (tempCollection.Last() is not SfChartSeriesInfo lastSfChartSeries || lastSfChartSeries.Source.IsNullOrWhiteSpace()) return columnNames;

                // Strips the first and last characters of the source, e.g. "{Sales}" gives
                // "Sales".
                var resultingElementName = lastSfChartSeries.Source[1..^1];

                var elementInfo = !string.IsNullOrEmpty(resultingElementName) ? package?.Data?.Elements[resultingElementName!] as ListElementInfo : null;
                var binding1 = !string.IsNullOrEmpty(lastSfChartSeries?.XBindingPath) ? elementInfo?.Columns[lastSfChartSeries.XBindingPath]?.DataType : null;

                // Text and number X columns both map to a category axis; any other or missing type
                // gives no filter.
                SfChartAxisInfoTypes? sfChartAxisInfoType = binding1 switch
                {
                    DataElementInfoTypes.Text => SfChartAxisInfoTypes.Category,
                    DataElementInfoTypes.Number => SfChartAxisInfoTypes.Category,
                    _ => null
                };

                AddColumnNamesForAxisType(listElement, columnNames, sfChartAxisInfoType);
            }

            return columnNames;
        }
    }
}
