/*
 * Models a column series in the chart designer with threshold, rounded-corner and segment-spacing
 * properties on top of the inherited XY settings, with rounded corners at the Top by default.
 * Properties are listed for the grid after the inherited ones, copied onto a fresh instance from
 * CloneOverride, and checked by Validate for a negative radius. WriteXmlAttributesForStartElement
 * writes each group only when its feature is in use. A positive CornerRadius is the single switch
 * for both the custom template and the corner attributes.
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
/// Defines a chart for displaying column chart series.
/// </summary>
[DisplayName("Column Series")]
[AssociatedChartIcon("pb_chart_column")]
[PbChartEditor(typeof(SfChartColumnSeriesEditor))]
internal class SfChartColumnSeriesInfo : SfChartXyDataSeriesInfo, ISfChartSeriesCornerRadiusSupport, ISfChartSeriesThresholdValuesSupport, ISfChartSeriesSegmentSpacingSupport,
                                         ISfChartSeriesGradientSupport {
    /// <summary>
    /// Backing fields; the constructor and CloneProperties set them through the properties, never
    /// directly.
    /// </summary>
    private String _thresholdValues;
    private Boolean _showThresholdLine;
    private String _thresholdLineBrush;
    private Double? _thresholdLineThickness;
    private Double _cornerRadius;
    private SfChartSeriesInfoRoundedCornersPositions _roundedCornersPosition;
    private SfChartSeriesInfoSegmentSpacingUnits _segmentSpacing;

    /// <summary>
    /// A collection of objects used for conditional formatting.
    /// </summary>
    [Display(Name = "_General_ThresholdValues", GroupName = "_General_General", Order = 31, ResourceType = typeof(Resources))]
    [Category("Gen")]
    [Editor(typeof(SfChartThresholdValuesPropertyEditor), typeof(SfChartThresholdValuesPropertyEditor))]
    public String ThresholdValues {
        // Stored as one string, which the XML writer emits unchanged and passes with Source to
        // ThresholdValueDefinitionCollection.
        get => _thresholdValues;
        set => this.SetProperty(value, ref _thresholdValues);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the threshold line will be drawn.
    /// </summary>
    [Display(Name = "_General_ShowThresholdLine", GroupName = "_General_General", Order = 32, ResourceType = typeof(Resources))]
    [Category("Gen")]
    [ShowInGrid(false)]
    public Boolean ShowThresholdLine {
        // Turning on the threshold line is enough to enter the XML threshold block, even when
        // there are no threshold values.
        get => _showThresholdLine;
        set => this.SetProperty(value, ref _showThresholdLine);
    }

    /// <summary>
    /// Color of the threshold line
    /// </summary>
    [Display(Name = "_General_ThresholdLineColor", GroupName = "_General_General", Order = 33, ResourceType = typeof(Resources))]
    [Category("Gen")]
    [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
    [ProjectColor]
    [ShowInGrid(false)]
    public String ThresholdLineBrush {
        get => _thresholdLineBrush;
        set => this.SetProperty(value, ref _thresholdLineBrush);
    }

    /// <summary>
    /// Thickness of the threshold line.
    /// </summary>
    [Display(Name = "_General_ThresholdLineThickness", GroupName = "_General_General", Order = 34, ResourceType = typeof(Resources))]
    [Category("Gen")]
    [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
    [ShowInGrid(false)]
    public Double? ThresholdLineThickness {
        // Null means no thickness has been chosen; the property is nullable to keep that case
        // apart from 0.
        get => _thresholdLineThickness;
        set => this.SetProperty(value, ref _thresholdLineThickness);
    }

    /// <summary>
    /// Value of CornerRadius Property
    /// </summary>
    [Display(Name = "_General_CornerRadius", GroupName = "_General_Appearance", Order = 8, ResourceType = typeof(Resources))]
    [Category("App")]
    [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
    public Double CornerRadius {
        // Equals 15 after construction. Validate rejects values below 0, and only values above 0
        // are written or make ContainsCustomTemplate true.
        get => _cornerRadius;
        set => this.SetProperty(value, ref _cornerRadius);
    }

    /// <summary>
    /// Position of Rounded Corners for the column chart
    /// </summary>
    [Display(Name = "_General_RoundedCornersPosition", GroupName = "_General_Appearance", Order = 9, ResourceType = typeof(Resources))]
    [Category("App")]
    public SfChartSeriesInfoRoundedCornersPositions RoundedCornersPosition {
        // Top by default for columns. It matters only while CornerRadius is positive, because it
        // is written together with the radius.
        get => _roundedCornersPosition;
        set => this.SetProperty(value, ref _roundedCornersPosition);
    }

    /// <summary>
    /// Value of SegmentSpacing Property
    /// </summary>
    [Display(Name = "_General_SegmentSpacing", GroupName = "_General_Appearance", Order = 5, ResourceType = typeof(Resources))]
    [Category("App")]
    public SfChartSeriesInfoSegmentSpacingUnits SegmentSpacing {
        get => _segmentSpacing;
        set => this.SetProperty(value, ref _segmentSpacing);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SfChartColumnSeriesInfo"/> class.
    /// </summary>
    public SfChartColumnSeriesInfo() {
        // A new column series starts with radius 15 at the Top corners and Default spacing, so it
        // gets rounded tops and emits no spacing attribute.
        CornerRadius = 15;
        RoundedCornersPosition = SfChartSeriesInfoRoundedCornersPositions.Top;
        SegmentSpacing = SfChartSeriesInfoSegmentSpacingUnits.Default;
        // Called last, so the defaults above are already in place for whatever SetUnchanged
        // records.
        SetUnchanged();
    }

    /// <inheritdoc />
    protected override Object CloneOverride() => new SfChartColumnSeriesInfo();

    /// <inheritdoc />
    protected override Object CloneProperties(Object clone) => base.CloneProperties(clone.As<SfChartColumnSeriesInfo>(c => {
        // Own properties are set on the clone first, and the result then goes to the base, which
        // copies the inherited ones.
        c.ThresholdValues = ThresholdValues;
        c.ShowThresholdLine = ShowThresholdLine;
        c.ThresholdLineBrush = ThresholdLineBrush;
        c.ThresholdLineThickness = ThresholdLineThickness;
        c.CornerRadius = CornerRadius;
        c.RoundedCornersPosition = RoundedCornersPosition;
        c.SegmentSpacing = SegmentSpacing;
    }));

    /// <inheritdoc />
    public override void Validate(ValidationResultCollection messages) {
        base.Validate(messages);

        // Used only to fill the message placeholders that name the series with the bad radius.
        var seriesIndex = ObjectContext.Get<Int32>("SeriesIndex");
        var seriesDisplayName = ObjectContext.Get<String>("SeriesDisplayName");

        // A radius of 0 is accepted and just means no corner attributes are written; only negative
        // values are errors.
        if (CornerRadius < 0) {
            messages.AddError(ResourcesHelper.GetValue("SfChartSeriesInfo_CornerRadius_0_OfTheSeries_1_IsNotValid_", seriesIndex, seriesDisplayName));
        }
    }

    /// <inheritdoc />
    public override IList GetPropertiesForGrid(Boolean isDragging = false) {
        // Inherited names come first, and the seven names added here follow in this order.
        var collection = base.GetPropertiesForGrid(isDragging);

        collection.Add(nameof(ThresholdValues));
        collection.Add(nameof(ShowThresholdLine));
        collection.Add(nameof(ThresholdLineBrush));
        collection.Add(nameof(ThresholdLineThickness));
        collection.Add(nameof(CornerRadius));
        collection.Add(nameof(RoundedCornersPosition));
        collection.Add(nameof(SegmentSpacing));

        return collection;
    }

    /// <inheritdoc />
    public override Boolean ContainsCustomTemplate() => CornerRadius > 0;

    /// <inheritdoc />
    protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer) {
        base.WriteXmlAttributesForStartElement(writer);

        // There are two gates: a threshold line or non-empty values, and a Source that parses as a
        // designer binding. Failing either one writes none of the threshold attributes.
        if (ShowThresholdLine || ThresholdValues.IsNotNullOrEmpty()) {
            if (DesignerBinding.TryParse(Source, out var layerSourceBinding)) {
                // Source is written as the parsed binding's ElementName, not as the stored Source
                // text.
                writer.WriteAttributeString("Source", layerSourceBinding.ElementName);
                writer.WriteAttributeString("ThresholdValues", ThresholdValues);
                WriteXmlAttributesForConditionalFormatting(writer);
            }
        }

        // Uses the same condition as ContainsCustomTemplate, so the template and the corner
        // attributes appear together; a radius of 0 emits neither.
        if (CornerRadius > 0) {
            // The invariant culture keeps the decimal point, so 7.5 stays 7.5 under any UI
            // culture.
            writer.WriteAttributeString("CornerRadius", CornerRadius.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("RoundedCornersPosition", RoundedCornersPosition.ToString());
        }

        if (SegmentSpacing != SfChartSeriesInfoSegmentSpacingUnits.Default) {
            writer.WriteAttributeString("SfChart:ChartSeriesBase.Spacing", SegmentSpacing.ToDoubleValue().ToString(CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// Writes the DisplayZones, Operator and ActualValue properties to the XML as attributes.
    /// </summary>
    /// <param name="writer"> The XML writer.</param>
    protected virtual void WriteXmlAttributesForConditionalFormatting(XmlTextWriter writer) {
        // Passes the raw Source string along with ThresholdValues; a subclass may override this to
        // change the conditional-formatting output.
        ThresholdValueDefinitionCollection.WriteXmlForConditionalFormatting(writer, ThresholdValues, Source);
    }
}
