using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml;
using Obdenix.Common;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels;

/// <summary>
/// Defines an area chart series.
/// </summary>
[DisplayName("Area Series")]
[AssociatedChartIcon("pb_chart_area")]
[PbChartEditor(typeof(SfChartAreaSeriesEditor))]
internal class SfChartAreaSeriesInfo : SfChartXyDataSeriesInfo, ISfChartDateTimeCategorySupport, ISfChartSeriesGradientSupport {
    private bool _isClosed;

    /// <summary>
    /// Gets or sets a value indicating whether the area created by the series should be closed.
    /// </summary>
    [Display(Name = "SfChartAreaSeriesInfo_Closed", GroupName = "_General_General", Order = 2, ResourceType = typeof(Resources))]
    [Category("Gen")]
    public bool IsClosed {
        get => _isClosed;
        set => this.SetProperty(value, ref _isClosed);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SfChartAreaSeriesInfo"/> class.
    /// </summary>
    public SfChartAreaSeriesInfo() {
        // The property defaults above are the baseline, so marking the instance unchanged here
        // keeps a freshly created series from reporting edits it never had.
        SetUnchanged();
    }

    /// <inheritdoc />
    protected override Object CloneOverride() => new SfChartAreaSeriesInfo();

    /// <inheritdoc />
    protected override Object CloneProperties(Object clone)
        => base.CloneProperties(clone.As<SfChartAreaSeriesInfo>(c => { c.IsClosed = IsClosed; }));

    /// <inheritdoc />
    public override IList GetPropertiesForGrid(Boolean isDragging = false) {
        var collection = base.GetPropertiesForGrid(isDragging);
        // Appended after the base entries, so this setting lists after the inherited ones.
        collection.Add(nameof(IsClosed));
        return collection;
    }

    /// <inheritdoc />
    protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer) {
        base.WriteXmlAttributesForStartElement(writer);
        // Always written, so the markup states the closed setting even when it is false;
        // bool.ToString gives "True" or "False".
        writer.WriteAttributeString("IsClosed", IsClosed.ToString());
    }
}
