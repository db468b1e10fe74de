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
/// Defines a bubble series.
/// </summary>
[DisplayName("Bubble Series")]
[AssociatedChartIcon("pb_chart_bubble")]
[PbChartEditor(typeof(SfChartBubbleSeriesEditor))]
internal class SfChartBubbleSeriesInfo : SfChartXyDataSeriesInfo {
    private string _sizePath;
    private double? _minimumRadius;
    private double? _maximumRadius;
    private bool _showZeroBubbles;

    /// <summary>
    /// Gets or sets the name of the column (field) from which the bubble size should be extracted.
    /// </summary>
    [Display(Name = "SfChartBubbleSeriesInfo_SizeColumn", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
    [Category("Gen")]
    [Editor(typeof(ChartsYAxisListSourceEditor), typeof(ChartsYAxisListSourceEditor))]
    public String SizePath {
        get => _sizePath;
        set => this.SetProperty(value, ref _sizePath);
    }

    /// <summary>
    /// Gets or sets the minimum value to be used for bubble size.
    /// </summary>
    [Display(Name = "SfChartBubbleSeriesInfo_MinimumRadius", GroupName = "_General_General", Order = 1, ResourceType = typeof(Resources))]
    [Category("Gen")]
    [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
    public Double? MinimumRadius {
        get => _minimumRadius;
        set => this.SetProperty(value, ref _minimumRadius);
    }

    /// <summary>
    /// Gets or sets the maximum value to be used for bubble size.
    /// </summary>
    [Display(Name = "SfChartBubbleSeriesInfo_MaximumRadius", GroupName = "_General_General", Order = 2, ResourceType = typeof(Resources))]
    [Category("Gen")]
    [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
    public Double? MaximumRadius {
        get => _maximumRadius;
        set => this.SetProperty(value, ref _maximumRadius);
    }

    /// <summary>
    /// Gets or sets a value indicating whether bubbles that have a size value of 0 should be drawn.
    /// </summary>
    [Display(Name = "SfChartBubbleSeriesInfo_ShowZeroBubbles", GroupName = "_General_General", Order = 0, ResourceType = typeof(Resources))]
    [Category("Gen")]
    public bool ShowZeroBubbles {
        get => _showZeroBubbles;
        set => this.SetProperty(value, ref _showZeroBubbles);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SfChartBubbleSeriesInfo"/> class.
    /// </summary>
    public SfChartBubbleSeriesInfo() {
        SetUnchanged();
    }

    /// <inheritdoc />
    protected override object CloneOverride() => new SfChartBubbleSeriesInfo();

    /// <inheritdoc />
    protected override object CloneProperties(object clone)
        => base.CloneProperties(clone.As<SfChartBubbleSeriesInfo>(c => {
            c.SizePath = SizePath;
            c.MinimumRadius = MinimumRadius;
            c.MaximumRadius = MaximumRadius;
            c.ShowZeroBubbles = ShowZeroBubbles;
        }));

    /// <inheritdoc />
    public override void Validate(ValidationResultCollection messages) {
        base.Validate(messages);

        var seriesIndex = ObjectContext.Get<int>("SeriesIndex");
        var seriesDisplayName = ObjectContext.Get<string>("SeriesDisplayName");
        // A bubble series needs a size column; an empty or missing one is an error, not a fallback
        // to a fixed size.
        if (SizePath.IsNullOrEmpty()) {
            messages.AddError(ResourcesHelper.GetValue("SfChartBubbleSeriesInfo_SizeColumnOfThe_0_Series_1_IsNotValid_", seriesIndex, seriesDisplayName));
        }
    }

    /// <inheritdoc />
    public override IList GetPropertiesForGrid(bool isDragging = false) {
        var collection = base.GetPropertiesForGrid(isDragging);

        collection.Add(nameof(SizePath));
        collection.Add(nameof(MinimumRadius));
        collection.Add(nameof(MaximumRadius));
        collection.Add(nameof(ShowZeroBubbles));

        return collection;
    }

    /// <inheritdoc />
    protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer) {
        base.WriteXmlAttributesForStartElement(writer);

        // Written even when SizePath is empty, which validation reports as an error.
        writer.WriteAttributeString("Size", SizePath);

        // Radii are optional: when unset the attribute is omitted and the chart's own default
        // applies.
        if (MinimumRadius.HasValue) {
            // Invariant culture keeps a decimal point in the markup whatever the designer's
            // regional settings, so 2.5 never becomes "2,5".
            writer.WriteAttributeString("MinimumRadius", MinimumRadius.Value.ToString(CultureInfo.InvariantCulture));
        }

        if (MaximumRadius.HasValue) {
            writer.WriteAttributeString("MaximumRadius", MaximumRadius.Value.ToString(CultureInfo.InvariantCulture));
        }

        writer.WriteAttributeString("ShowZeroBubbles", ShowZeroBubbles.ToString());
    }
}
