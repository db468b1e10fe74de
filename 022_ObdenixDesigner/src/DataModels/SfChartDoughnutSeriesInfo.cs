/*
 * Models a doughnut series in the chart designer by adding an optional Size to the inherited
 * circular series settings. Size is listed for the property grid and copied on clone. When XML is
 * written, the inherited Coefficient and Size are each emitted only if they have a value.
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
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.DataModels;

/// <summary>
/// Defines a doughnut series.
/// </summary>
[DisplayName("Doughnut Series")]
[AssociatedChartIcon("pb_chart_doughnut")]
[PbChartEditor(typeof(SfChartDoughnutSeriesEditor))]
internal class SfChartDoughnutSeriesInfo : SfChartCircularSeriesInfo, ISfChartCircularSeriesType {
    /// <summary>
    /// Nullable so that an unset size stays out of the XML.
    /// </summary>
    private Double? _size;

    /// <summary>
    /// Gets or sets the size of the doughnut series.
    /// </summary>
    [Display(Name = "_General_Size", GroupName = "_General_General", ResourceType = typeof(Resources))]
    [Category("Gen")]
    [ShowInGrid(false)]
    public Double? Size {
        get => _size;
        set => this.SetProperty(value, ref _size);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SfChartDoughnutSeriesInfo"/> class.
    /// </summary>
    public SfChartDoughnutSeriesInfo() {
        SetUnchanged();
    }

    /// <inheritdoc />
    protected override Object CloneOverride() => new SfChartDoughnutSeriesInfo();

    /// <inheritdoc />
    protected override Object CloneProperties(Object clone) => base.CloneProperties(clone.As<SfChartDoughnutSeriesInfo>(c => { c.Size = Size; }));

    /// <inheritdoc />
    public override IList GetPropertiesForGrid(Boolean isDragging = false) {
        var collection = base.GetPropertiesForGrid(isDragging);
        collection.Add(nameof(Size));
        return collection;
    }

    /// <inheritdoc />
    protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer) {
        base.WriteXmlAttributesForStartElement(writer);

        // The coefficient first goes through SfChartHelper.AdjustCoefficientValue, so the number
        // written is the adjusted value rather than the raw property.
        if (Coefficient.HasValue) {
            var coefficient = SfChartHelper.AdjustCoefficientValue(Coefficient.Value);
            writer.WriteAttributeString("DoughnutCoefficient", coefficient.ToString(CultureInfo.InvariantCulture));
        }

        // A null Size writes no DoughnutSize attribute, while a set value such as 0.8 is written
        // as 0.8 in invariant format.
        if (Size.HasValue) {
            writer.WriteAttributeString("DoughnutSize", Size.Value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
