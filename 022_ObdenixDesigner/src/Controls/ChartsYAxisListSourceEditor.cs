/*
 * Y-axis counterpart of the X-axis column source. Series lookups are paired with the chart's
 * secondary axis, and only numeric columns are offered.
 */
using System.Collections.Generic;
using System.Linq;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    class ChartsYAxisListSourceEditor : ChartsAxisListSourceEditor
    {
        protected override IList<string> GetColumnNamesForAxisType(SfChartInfo chart)
        {
            return GetColumnNamesForAxisType(chart.Series.First(), chart?.SecondaryAxis);
        }

        protected override IList<string> GetColumnNamesForAxisType(SfChartSeriesInfo chartSeries)
        {
            // The chart is read from the shared object context, so the axis passed on is null when
            // no chart model is registered.
            var chart = ObjectContext.Get<SfChartInfo>(ObjectContextID.ChartModel);
            return GetColumnNamesForAxisType(chartSeries, chart?.SecondaryAxis);
        }

        protected override void AddColumnNamesForAxisType(ListElementInfo listElement, IList<string> columnNames,
            SfChartAxisInfoTypes? axisType)
        {
            // The axis type is ignored here. Number columns are listed for every axis type,
            // including null.
            listElement.Columns.Where(c => c.DataType == DataElementInfoTypes.Number)
                .ForEach(c => columnNames.Add(c.Name));
        }
    }
}
