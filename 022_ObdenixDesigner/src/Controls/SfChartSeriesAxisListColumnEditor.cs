/*
 * Supplies a combo box of list column names for a chart axis property, whether the edited object
 * is a chart or a single series. Items come from CreateItemsSource, which hands off to the
 * abstract per-axis overloads. Those overloads call the shared helper, which resolves the series
 * Source to a list element and lets a subclass pick columns by axis kind. ResolveEditor records
 * the chart and series. The editor's Loaded and Unloaded events then attach and detach a handler
 * that rebuilds the list whenever that series changes its Source.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obdenix.Designer.DataModels;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Obdenix.Designer.Controls;

internal abstract class SfChartSeriesAxisListColumnEditor : ComboBoxEditor
{
    /// <summary>
    /// Series whose Source changes are watched. ResolveEditor sets it, and the Loaded and Unloaded
    /// handlers read it, so the handler detached is the one that was attached.
    /// </summary>
    private SfChartSeriesInfo _chartSeries;
    /// <summary>
    /// Set only when the edited instance is a chart. When it is set, a Source change rebuilds the
    /// list from the chart instead of from the sending series.
    /// </summary>
    private SfChartInfo _chart;

    protected abstract IList<string> GetColumnNamesForAxisType(SfChartSeriesInfo chartSeries);
    protected abstract IList<string> GetColumnNamesForAxisType(SfChartInfo chart);

    protected abstract void AddColumnNamesForCategoryAxisType(ListElementInfo listElement, IList<string> columnNames);

    protected abstract void AddColumnNamesForNumericalAxisType(ListElementInfo listElement, IList<string> columnNames);

    public override System.Windows.FrameworkElement ResolveEditor(PropertyItem propertyItem)
    {
        var chart = propertyItem.Instance as SfChartInfo;
        if (chart != null)
        {
            _chart = chart;
            // When the edited instance is a chart, its first series drives the column list; a
            // chart with no series has none.
            _chartSeries = chart.Series.FirstOrDefault();
        }
        else
        {
            var chartSeries = propertyItem.Instance as SfChartSeriesInfo;
            if (chartSeries != null)
            {
                _chartSeries = chartSeries;
            }
        }

        var element = base.ResolveEditor(propertyItem);
        // Subscribing on Loaded and unsubscribing on Unloaded ties the series handler to the
        // editor's time in the visual tree. Once the editor is removed, the series no longer calls
        // into it.
        element.Loaded += OnEditorLoaded;
        element.Unloaded += OnEditorUnloaded;

        return element;
    }

    protected override IEnumerable CreateItemsSource(PropertyItem propertyItem)
    {
        // A chart is tested before a series, and any other instance gets a null item source.
        var chart = propertyItem.Instance as SfChartInfo;
        if (chart != null)
        {
            return GetColumnNamesForAxisType(chart);
        }

        var chartSeries = propertyItem.Instance as SfChartSeriesInfo;
        if (chartSeries != null)
        {
            return GetColumnNamesForAxisType(chartSeries);
        }

        return null;
    }

    private void OnEditorLoaded(object sender, System.Windows.RoutedEventArgs e)
    {
        if (_chartSeries != null)
        {
            _chartSeries.PropertyChanged += OnChartSeriesPropertyChanged;
        }
    }

    private void OnEditorUnloaded(object sender, System.Windows.RoutedEventArgs e)
    {
        if (_chartSeries != null)
        {
            _chartSeries.PropertyChanged -= OnChartSeriesPropertyChanged;
        }
    }

    private void OnChartSeriesPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only a change of Source alters which list element supplies the columns, so other
        // property changes leave the items alone.
        if (e.PropertyName == nameof(SfChartSeriesInfo.Source))
        {
            IList<string> columnNames = null;
            if (_chart != null)
            {
                columnNames = GetColumnNamesForAxisType(_chart);
            }
            else
            {
                var chartSeries = sender as SfChartSeriesInfo;
                if (chartSeries != null)
                {
                    columnNames = GetColumnNamesForAxisType(chartSeries);
                }
            }

            var comboBox = Editor;
            if (comboBox != null)
            {
                // The selection is read before ItemsSource is replaced so it can be restored
                // afterwards. For example, with 'Sales' selected and new columns Region and Sales,
                // 'Sales' stays selected. With new columns Region and Qty, the first item, Region,
                // is selected.
                var selectedValue = comboBox.SelectedValue as string;
                comboBox.ItemsSource = columnNames;

                if (selectedValue.IsNotNullOrEmpty() && columnNames != null && columnNames.Contains(selectedValue))
                {
                    comboBox.SelectedValue = selectedValue;
                }
                else
                {
                    comboBox.SelectedIndex = 0;
                }
            }
        }
    }

    protected IList<string> GetColumnNamesForAxisType(SfChartSeriesInfo chartSeries, SfChartAxisInfo chartAxis)
    {
        // Each failed lookup below leaves this list empty, never null: no series, an empty Source,
        // no package, an unparsable binding, an element that is not a list or has no columns, or
        // an axis that is neither category nor numerical.
        var columnNames = new List<string>();

        if (chartSeries != null && !chartSeries.Source.IsNullOrEmpty())
        {
            var package = MainWindow.Current.ViewModel.Package;
            if (package != null)
            {
                var bindingInfo = DesignerBinding.Parse(chartSeries.Source);
                if (bindingInfo != null)
                {
                    var listElementInfo = package.Data.Elements[bindingInfo.ElementName] as ListElementInfo;
                    if (listElementInfo != null && listElementInfo.Columns != null && listElementInfo.Columns.Count > 0)
                    {
                        if (chartAxis is SfChartCategoryAxisInfo)
                        {
                            AddColumnNamesForCategoryAxisType(listElementInfo, columnNames);
                        }
                        else if (chartAxis is SfChartNumericalAxisInfo)
                        {
                            AddColumnNamesForNumericalAxisType(listElementInfo, columnNames);
                        }
                    }
                }
            }
        }

        return columnNames;
    }
}
