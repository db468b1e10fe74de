/*
 * A numeric chart axis that pads its visible range after the base computes it. For each series
 * side with outer data labels, the range grows by whole interval steps. The chart area and step
 * size are read by reflection, and the new range is written back the same way. All three property
 * lookups are done once in the static constructor. Any failure leaves the range the base computed.
 */
using System;
using System.Reflection;
using System.Windows;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer.Controls.Runtime;

public class ObdenixNumericalAxis : NumericalAxis
{
    private static PropertyInfo _piArea;
    private static PropertyInfo _piVisibleRange;
    private static PropertyInfo _piVisibleInterval;

    static ObdenixNumericalAxis()
    {
        // Area and VisibleInterval are non-public on ChartAxis, while VisibleRange is public but
        // written here through reflection.
        _piArea = typeof(ChartAxis).GetProperty("Area", BindingFlags.Instance | BindingFlags.NonPublic);
        _piVisibleRange = typeof(ChartAxis).GetProperty("VisibleRange", BindingFlags.Instance | BindingFlags.Public);
        _piVisibleInterval = typeof(ChartAxis).GetProperty("VisibleInterval", BindingFlags.Instance | BindingFlags.NonPublic);
    }

    protected override DoubleRange CalculateActualRange() => base.CalculateActualRange();

    protected override void CalculateVisibleRange(Size avalableSize)
    {
        base.CalculateVisibleRange(avalableSize);

        try
        {
            var visibleRange = this.VisibleRange;
            if (!this.VisibleRange.IsEmpty)
            {
                // add top/bottom spacing
                if (_piArea.GetValue(this) is SfChart chart)
                {
                    var hasLabelsTop = false;
                    var hasLabelsBottom = false;
                    foreach (var series in chart.Series)
                    {
                        // Only outer labels count. A Top position marks the End side for padding,
                        // and a Bottom position marks the Start side.
                        if (series is AdornmentSeries adorns && adorns.AdornmentsInfo != null && adorns.AdornmentsInfo.LabelPosition == AdornmentsLabelPosition.Outer)
                        {
                            if (adorns.AdornmentsInfo.AdornmentsPosition == AdornmentsPosition.Top)
                            {
                                hasLabelsBottom = true;
                            }
                            else if (adorns.AdornmentsInfo.AdornmentsPosition == AdornmentsPosition.Bottom)
                            {
                                hasLabelsTop = true;
                            }
                        }
                        // Once both sides are marked, no later series can change the result.
                        if (hasLabelsTop && hasLabelsBottom) break;
                    }
                    if (hasLabelsTop || hasLabelsBottom)
                    {
                        var oneStepSize = (double)_piVisibleInterval.GetValue(this);
                        // Padding is 10% of the range, rounded up to whole steps. Example: for
                        // 0–100 with a step of 20, 100*0.1/20 = 0.5 rounds up to 1, so a side
                        // moves by 20, e.g. to -20–120 when both sides are padded.
                        var plusMinusSteps = Math.Ceiling(visibleRange.Delta * 0.1 / oneStepSize);
                        var start = visibleRange.Start - (hasLabelsTop ? plusMinusSteps * oneStepSize : 0);
                        var end = visibleRange.End + (hasLabelsBottom ? plusMinusSteps * oneStepSize : 0);
                        DoubleRange res = new DoubleRange(start, end);
                        // The padded range replaces the one the base set.
                        _piVisibleRange.SetValue(this, res);
                    }
                }
            }
        }
        catch { }
    }
}
