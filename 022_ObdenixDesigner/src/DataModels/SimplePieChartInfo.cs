/*
 * Defines the pie chart variant of the one-series chart model. When built with no series, it adds
 * one pie series with outside labels, slate-gray connector lines and a zero stroke thickness, and
 * it turns on a legend with 20 by 20 icons. The legend font is added to the grid as its own entry.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using Obdenix.Designer.Properties;

namespace Obdenix.Designer.DataModels;

/// <summary>
/// The default pie chart.
/// </summary>
[DebuggerDisplay("Pie Chart")]
[LocalizedDisplayName("_General_PieChart")]
[DisplayIcon("pb_control_chart")]
[AssociatedVisual(typeof(SimplePieChartItem))]
[AssociatedDialog(typeof(ControlPropertiesDialog))]
internal class SimplePieChartInfo : SimpleChartInfo
{
    #region Appearance

    /// <summary>
    /// Gets or sets the legend font.
    /// </summary>
    [Display(Name = "_General_LegendFont", GroupName = "_General_Appearance", Order = 6, ResourceType = typeof(Resources))]
    [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
    [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
    [Category("App")]
    public string LegendFont
    {
        // Reads and writes Legend.Font directly and throws when Legend is null.
        get => Legend!.Font;
        set => Legend!.Font = value;
    }
    #endregion Appearance

    /// <summary>
    /// Initializes a new instance of the <see cref="SimplePieChartInfo"/> class.
    /// </summary>
    public SimplePieChartInfo()
    {
        // Skipped when series already exist, so the defaults never add a second series.
        if (Series.Count == 0)
        {
            // By default, Pie chart allows to display details about its properties.
            var newSeries = new SfChartPieSeriesInfo();
            newSeries.EnableAnimation = false;
            newSeries.ShowLabel = true;
            newSeries.LabelPosition = SfChartCircularSeriesInfoLabelPositions.Outside;
            newSeries.LabelOptions!.Font = DefaultFonts.Small;
            newSeries.LabelOptions!.ShowConnectorLine = true;
            newSeries.LabelOptions!.ConnectorStroke = "SlateGray";
            newSeries.LabelOptions!.ConnectorHeight = 20;
            newSeries.Stroke = "SlateGray";
            // The stroke color is set, but a thickness of 0 means no outline is drawn around the
            // slices.
            newSeries.StrokeThickness = 0;
            Series.Add(newSeries);

            Legend!.ShowLegend = true;
            Legend!.IconWidth = 20;
            Legend!.IconHeight = 20;
            LegendFont = DefaultFonts.Small;
        }
    }

    protected override object? CloneOverride()
    {
        // Constructs a new instance, whose default series gives the inherited clone logic a
        // Series[0] to copy the bindings into.
        return new SimplePieChartInfo();
    }

    public override IList GetPropertiesForGrid(bool isDragging = false)
    {
        var propNames = base.GetPropertiesForGrid(isDragging);
        propNames.Add(nameof(LegendFont));
        return propNames;
    }
}
