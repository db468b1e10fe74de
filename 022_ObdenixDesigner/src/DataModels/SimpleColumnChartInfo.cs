/*
 * Defines the column chart variant of the one-series chart model. When no series exists yet, its
 * constructor adds a single column series with label and color defaults and sets small fonts and
 * gridline thickness on both axes. CloneOverride relies on that constructor to produce a clone
 * that already has its default series. The grid gains editable fonts for both axis labels and
 * loses the legend toggle.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Properties;
using Obdenix.Designer.Views;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// The default column chart.
    /// </summary>
    [DebuggerDisplay("Column Chart")]
    [LocalizedDisplayName("SimpleColumnChartInfo_ColumnChart")]
    [DisplayIcon("pb_control_chart")]
    [AssociatedVisual(typeof(SimpleColumnChartItem))]
    [AssociatedDialog(typeof(ControlPropertiesDialog))]
    internal class SimpleColumnChartInfo : SimpleChartInfo
    {
        #region Appearance

        /// <summary>
        /// Gets or sets the primary axis font.
        /// </summary>
        [Display(Name = "_General_PrimaryAxisLabelFont", GroupName = "_General_Appearance", Order = 5, ResourceType = typeof(Resources))]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
        [Category("App")]
        public string XAxisFont
        {
            // The getter assumes PrimaryAxis exists, while the setter ignores the value when it is
            // null.
            get => PrimaryAxis!.LabelFont;
            set
            {
                if (PrimaryAxis != null)
                {
                    PrimaryAxis.LabelFont = value;
                }
            }
        }
        /// <summary>
        /// Gets or sets the secondary axis font.
        /// </summary>
        [Display(Name = "_General_SecondaryAxisLabelFont", GroupName = "_General_Appearance", Order = 6, ResourceType = typeof(Resources))]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
        [Category("App")]
        public string YAxisFont
        {
            get => SecondaryAxis!.LabelFont;
            set
            {
                if (SecondaryAxis != null)
                {
                    SecondaryAxis.LabelFont = value;
                }
            }
        }
        #endregion Appearance

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleColumnChartInfo"/> class.
        /// </summary>
        public SimpleColumnChartInfo()
        {
            // Runs only when the collection is empty, so the defaults below are never added on top
            // of existing series.
            if (Series.Count == 0)
            {
                // By default, Column chart allows to display details about its properties.
                var newSeries = new SfChartColumnSeriesInfo();
                newSeries.EnableAnimation = false;
                newSeries.ShowLabel = true;
                // Labels sit outside the columns in the small default font, with connector lines
                // of zero thickness.
                newSeries.LabelOptions!.LabelPosition = SfChartAdornmentLabelInfoLabelPositions.Outer;
                newSeries.LabelOptions!.Font = DefaultFonts.Small;
                newSeries.LabelOptions!.ConnectorStrokeThickness = 0;
                newSeries.CustomColors = "#FF00717F";
                Series.Add(newSeries);

                PrimaryAxis!.LabelFont = DefaultFonts.Small;
                // Gridlines are drawn only for the secondary axis; a thickness of 0 hides those of
                // the primary axis.
                PrimaryAxis!.GridlinesStrokeThickness = 0;
                SecondaryAxis!.LabelFont = DefaultFonts.Small;
                SecondaryAxis!.GridlinesStrokeThickness = 1;
            }
        }

        protected override object? CloneOverride()
        {
            // Returns a fresh instance whose constructor has already added the default series, so
            // the inherited clone logic has a Series[0] to copy bindings into.
            return new SimpleColumnChartInfo();
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            IList propNames = base.GetPropertiesForGrid(isDragging);
            propNames.Add(nameof(XAxisFont));
            propNames.Add(nameof(YAxisFont));
            // Drops the ShowLegend entry from the list built by the base, so the legend cannot be
            // toggled from the grid for this chart.
            propNames.Remove("ShowLegend");
            return propNames;
        }
    }
}
