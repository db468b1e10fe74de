/*
 * Column source for the secondary axis. Only number columns are offered, and only when the chart's
 * secondary axis is numerical; a category secondary axis yields an empty list. The axis comes from
 * the edited chart or, for a series, from the chart in ObjectContext.
 */
using System.Collections.Generic;
using System.Linq;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Controls;

internal class SfChartSeriesSecondaryAxisListColumnEditor : SfChartSeriesAxisListColumnEditor
{
    protected override IList<string> GetColumnNamesForAxisType(SfChartSeriesInfo chartSeries)
    {
        var chart = ObjectContext.Get<SfChartInfo>();
        return GetColumnNamesForAxisType(chartSeries, chart?.SecondaryAxis);
    }

    protected override void AddColumnNamesForCategoryAxisType(ListElementInfo listElement, IList<string> columnNames)
    {
        // do not add any column names
    }

    protected override void AddColumnNamesForNumericalAxisType(ListElementInfo listElement, IList<string> columnNames)
    {
        listElement.Columns.Where(c => c.DataType == DataElementInfoTypes.Number).ForEach(c => columnNames.Add(c.Name));
    }

    protected override IList<string> GetColumnNamesForAxisType(SfChartInfo chart)
    {
        return GetColumnNamesForAxisType(chart.Series.FirstOrDefault(), chart?.SecondaryAxis);
    }
}
