/*
 * Supplies the column names that a chart's X axis can use from a list element. Both lookup
 * overloads pair a series with the chart's primary axis and hand them to the base class's
 * two-argument overload. AddColumnNamesForAxisType decides which columns fit each axis type.
 */
using System.Collections.Generic;
using System.Linq;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    class ChartsXAxisListSourceEditor : ChartsAxisListSourceEditor
    {
        protected override IList<string> GetColumnNamesForAxisType(SfChartInfo chart)
        {
            return GetColumnNamesForAxisType(chart.Series.First(), chart?.PrimaryAxis);
        }

        protected override IList<string> GetColumnNamesForAxisType(SfChartSeriesInfo chartSeries)
        {
            // The chart comes from the shared object context under the chart-model key. If no
            // chart is registered there, the axis passed on is null.
            var chart = ObjectContext.Get<SfChartInfo>(ObjectContextID.ChartModel);
            return GetColumnNamesForAxisType(chartSeries, chart?.PrimaryAxis);
        }

        protected override void AddColumnNamesForAxisType(ListElementInfo listElement, IList<string> columnNames,
            SfChartAxisInfoTypes? axisType)
        {
            // A null axis type skips the switch and falls through to the default list below.
            if (axisType != null)
            {
                switch (axisType.Value)
                {
                    // Category axes take text and numeric columns in column order. For example,
                    // Name (String), Sales (Number) and a column of any other type give Name,
                    // Sales.
                    case SfChartAxisInfoTypes.Category:
                        listElement.Columns.Where(c =>
                                c.DataType == DataElementInfoTypes.String || c.DataType == DataElementInfoTypes.Number)
                            .ForEach(c => columnNames.Add(c.Name));
                        return;

                    // Numerical axes take numeric columns only.
                    case SfChartAxisInfoTypes.Numerical:
                        listElement.Columns.Where(c => c.DataType == DataElementInfoTypes.Number)
                            .ForEach(c => columnNames.Add(c.Name));
                        return;
                }
            }

            // With no axis type, or an unhandled one, all String columns come first and all Number
            // columns follow, so text columns lead the list whatever their position in the
            // element.
            listElement.Columns.Where(c => c.DataType == DataElementInfoTypes.String)
                .ForEach(c => columnNames.Add(c.Name));
            listElement.Columns.Where(c => c.DataType == DataElementInfoTypes.Number)
                .ForEach(c => columnNames.Add(c.Name));
        }
    }
}
