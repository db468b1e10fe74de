/*
 * Column source for the primary axis. A category axis lists string columns and a numerical axis
 * lists number columns. The axis comes from the edited chart or, when a series is edited, from the
 * chart placed in ObjectContext.
 */
using System.Collections.Generic;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Core;
using System.Linq;

namespace Obdenix.Designer.Controls;

internal class SfChartSeriesPrimaryAxisListColumnEditor : SfChartSeriesAxisListColumnEditor
{
    protected override IList<string> GetColumnNamesForAxisType(SfChartInfo chart)
    {
        return GetColumnNamesForAxisType(chart.Series.FirstOrDefault(), chart?.PrimaryAxis);
    }

    protected override IList<string> GetColumnNamesForAxisType(SfChartSeriesInfo chartSeries)
    {
        // A series does not carry its chart here, so the chart is read from ObjectContext. If none
        // is set, the axis is null and the list stays empty.
        var chart = ObjectContext.Get<SfChartInfo>();
        return GetColumnNamesForAxisType(chartSeries, chart?.PrimaryAxis);
    }

    protected override void AddColumnNamesForCategoryAxisType(ListElementInfo listElement, IList<string> columnNames)
    {
        listElement.Columns.Where(c => c.DataType == DataElementInfoTypes.String).ForEach(c => columnNames.Add(c.Name));
    }

    protected override void AddColumnNamesForNumericalAxisType(ListElementInfo listElement, IList<string> columnNames)
    {
        listElement.Columns.Where(c => c.DataType == DataElementInfoTypes.Number).ForEach(c => columnNames.Add(c.Name));
    }
}
