namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// A series that draws threshold values, optionally with a line across the chart.
    /// </summary>
    public interface ISfChartSeriesThresholdValuesSupport
    {
        string ThresholdValues { get; set; }

        bool ShowThresholdLine { get; set; }

        string ThresholdLineBrush { get; set; }

        double? ThresholdLineThickness { get; set; }
    }

    /// <summary>
    /// A series whose segments may have rounded corners.
    /// </summary>
    internal interface ISfChartSeriesCornerRadiusSupport
    {
        double CornerRadius { get; set; }

        SfChartSeriesInfoRoundedCornersPositions RoundedCornersPosition { get; set; }
    }

    /// <summary>
    /// A series whose segments may be spaced apart.
    /// </summary>
    public interface ISfChartSeriesSegmentSpacingSupport
    {
        SfChartSeriesInfoSegmentSpacingUnits SegmentSpacing { get; set; }
    }

    /// <summary>
    /// A series that may be filled with a gradient.
    /// </summary>
    public interface ISfChartSeriesGradientSupport
    {
        bool IsGradient { get; set; }
    }

    /// <summary>
    /// A series that starts with its axes swapped, as bars do.
    /// </summary>
    public interface ISfChartInitialTransposedType
    {
        bool IsTransposed { get; set; }
    }

    /// <summary>
    /// Marks the bar series, which turn the chart's axes.
    /// </summary>
    public interface ISfChartBarSeriesType
    {
    }

    /// <summary>
    /// Marks the circular series (pie, doughnut).
    /// </summary>
    public interface ISfChartCircularSeriesType
    {
    }

    /// <summary>
    /// Marks the series that may be drawn on a date-time category axis.
    /// </summary>
    public interface ISfChartDateTimeCategorySupport
    {
    }

    /// <summary>
    /// A scalar data element the box keeps across restarts when <see cref="Save"/> is set.
    /// </summary>
    internal interface IPersistableElement
    {
        bool Save { get; set; }

        bool CanRead { get; set; }

        bool CanWrite { get; set; }

        bool ShareWithObdenixHubMqtt { get; set; }

        string HubMqttTopic { get; set; }

        DataElementConstraint Constraint { get; set; }
    }
}
