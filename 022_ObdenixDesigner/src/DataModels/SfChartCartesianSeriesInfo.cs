/*
 * Extends a chart series with two Cartesian-only settings, an axis flip flag and a trend line
 * collection, and adds them to cloning, the grid property list and the XAML output. Each override
 * runs the base version first, so the IsTransposed attribute follows the base attributes and the
 * trend line element follows the base child elements.
 */
using System.Xml;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Resources = Obdenix.Resources;

namespace Obdenix.Designer.DataModels;

public abstract class SfChartCartesianSeriesInfo : SfChartSeriesInfo
{
    #region properties

    private bool _isTransposed;

    [Display(GroupName = nameof(Resources._General_General), Name = nameof(Resources.SfChartCartesianSeriesInfo_FlipAxis), Order = 3, ResourceType = typeof(Resources))]
    [Category("Gen")]
    [ShowInGrid(false)]
    public bool IsTransposed
    {
        get { return _isTransposed; }
        set { SetProperty(value, ref _isTransposed); }
    }

    private SfChartTrendLineInfoCollection _trendLines;

    [Display(GroupName = nameof(Resources._General_General), Name = nameof(Resources._General_Trendlines), Order = 4, ResourceType = typeof(Resources))]
    [Category("Gen")]
    [Editor(typeof(SfChartTrendLinesPropertyEditor), typeof(SfChartTrendLinesPropertyEditor))]
    public SfChartTrendLineInfoCollection TrendLines
    {
        get { return _trendLines; }
        set { SetProperty(value, ref _trendLines, true); }
    }

    #endregion

    #region constructor

    public SfChartCartesianSeriesInfo()
    {
        TrendLines = new SfChartTrendLineInfoCollection();
    }

    #endregion

    #region overrides

    protected override object CloneProperties(object clone) =>
        base.CloneProperties(clone.As<SfChartCartesianSeriesInfo>(c =>
        {
            // IsTransposed is copied here, so a clone made through this method keeps the
            // flip setting of the original.
            c.IsTransposed = IsTransposed;
            // Trend lines go through Clone(); a result of another type becomes null.
            c.TrendLines = TrendLines.Clone() as SfChartTrendLineInfoCollection;
        }));

    public override void Validate(ValidationResultCollection messages) => base.Validate(messages);

    public override System.Collections.IList GetPropertiesForGrid(bool isDragging = false)
    {
        var propertiesBase = base.GetPropertiesForGrid(isDragging);
        // TrendLines is appended after the base properties, and IsTransposed is not added here.
        propertiesBase.Add(nameof(TrendLines));
        return propertiesBase;
    }

    /// <inheritdoc/>
    protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
    {
        base.WriteXmlAttributesForStartElement(writer);
        // bool.ToString writes True or False.
        writer.WriteAttributeString("IsTransposed", IsTransposed.ToString());
    }

    /// <inheritdoc/>
    protected override void WriteXmlElements(XmlTextWriter writer)
    {
        base.WriteXmlElements(writer);

        // No Trendlines element is written for an empty collection.
        if (TrendLines.Count > 0)
        {
            string seriesName = GetSeriesName();

            // The element name joins controls:Obdenix, the series name from GetSeriesName and
            // .Trendlines.
            writer.WriteStartElement("controls:Obdenix" + seriesName + ".Trendlines");
            TrendLines.ToXaml(writer);
            writer.WriteEndElement();
        }
    }

    #endregion
}
