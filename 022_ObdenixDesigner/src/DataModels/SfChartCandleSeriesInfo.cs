/*
 * Models a candle series in the chart designer by adding a segment spacing choice to the inherited
 * financial series settings. The constructor sets the spacing, stroke thickness and the bull and
 * bear fill colours, then calls SetUnchanged. The spacing is added after the inherited grid
 * properties, copied on clone, and written to XML only when it differs from Default.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Xml;
using Obdenix.Common;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels;

/// <summary>
/// Defines a candle chart series.
/// </summary>
[DisplayName("Candle Series")]
[AssociatedChartIcon("pb_chart_candle")]
[PbChartEditor(typeof(SfChartCandleSeriesEditor))]
internal class SfChartCandleSeriesInfo : SfChartFinancialSeriesInfo, ISfChartSeriesSegmentSpacingSupport {
    private SfChartSeriesInfoSegmentSpacingUnits _segmentSpacing;

    /// <summary>
    /// Value of <see cref="SegmentSpacing"/> Property
    /// </summary>
    [Display(Name = "_General_SegmentSpacing", GroupName = "_General_Appearance", Order = 5, ResourceType = typeof(Resources))]
    [Category("App")]
    public SfChartSeriesInfoSegmentSpacingUnits SegmentSpacing {
        get => _segmentSpacing;
        set => this.SetProperty(value, ref _segmentSpacing);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SfChartCandleSeriesInfo"/> class.
    /// </summary>
    public SfChartCandleSeriesInfo() {
        SegmentSpacing = SfChartSeriesInfoSegmentSpacingUnits.Default;
        // Stroke thickness and the two fill colours are inherited properties whose defaults are
        // replaced here for candles, before SetUnchanged runs.
        StrokeThickness = 5;
        BullFillColor = "#FF31D386";
        BearFillColor = "#FFBF300E";
        SetUnchanged();
    }

    /// <inheritdoc />
    protected override Object CloneOverride() => new SfChartCandleSeriesInfo();

    /// <inheritdoc />
    protected override Object CloneProperties(Object clone) => base.CloneProperties(clone.As<SfChartCandleSeriesInfo>(c => { c.SegmentSpacing = SegmentSpacing; }));

    /// <inheritdoc />
    public override IList GetPropertiesForGrid(Boolean isDragging = false) {
        var collection = base.GetPropertiesForGrid(isDragging);
        collection.Add(nameof(SegmentSpacing));
        return collection;
    }

    /// <inheritdoc />
    protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer) {
        base.WriteXmlAttributesForStartElement(writer);

        if (SegmentSpacing != SfChartSeriesInfoSegmentSpacingUnits.Default) {
            writer.WriteAttributeString("SfChart:ChartSeriesBase.Spacing", SegmentSpacing.ToDoubleValue().ToString(CultureInfo.InvariantCulture));
        }
    }
}
