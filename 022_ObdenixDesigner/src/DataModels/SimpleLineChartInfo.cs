/*
 * Defines the line chart variant of the one-series chart model. When no series is present, its
 * constructor adds one line series with a stroke thickness of 3 and labels above the points in a
 * small font. It also sets small label fonts and gridline thickness on both axes. Both axis label
 * fonts become extra grid entries, and unlike the column chart this class does not remove a
 * ShowLegend entry.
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

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// The default Line chart.
    /// </summary>
    [DebuggerDisplay("Line Chart")]
    [LocalizedDisplayName("SimpleLineChartInfo_LineChart")]
    [DisplayIcon("pb_control_chart")]
    [AssociatedVisual(typeof(SimpleLineChartItem))]
    [AssociatedDialog(typeof(ControlPropertiesDialog))]
    internal class SimpleLineChartInfo : SimpleChartInfo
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
            // The getter needs PrimaryAxis to exist; the setter skips the assignment when it is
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
        /// Initializes a new instance of the <see cref="SimpleLineChartInfo"/> class.
        /// </summary>
        public SimpleLineChartInfo()
        {
            // Runs only for an empty collection, so an existing series is never joined by a second
            // default one.
            if (Series.Count == 0)
            {
                var lineSeries = new SfChartLineSeriesInfo();
                lineSeries.EnableAnimation = false;
                lineSeries.ShowLabel = true;
                lineSeries.LabelOptions!.Font = DefaultFonts.Small;
                lineSeries.LabelOptions!.ShowConnectorLine = true;
                // Connector lines are enabled with a height of 20 but a thickness of 0, and labels
                // are placed at the top of each point.
                lineSeries.LabelOptions!.ConnectorStrokeThickness = 0;
                lineSeries.LabelOptions!.ConnectorHeight = 20;
                lineSeries.LabelOptions!.AdornmentsPosition = SfChartAdornmentLabelInfoAdornmentsPositions.Top;
                lineSeries.CustomColors = "#FF00717F";
                lineSeries.StrokeThickness = 3;
                Series.Add(lineSeries);

                PrimaryAxis!.LabelFont = DefaultFonts.Small;
                // Only the secondary axis keeps gridlines; a thickness of 0 hides those of the
                // primary axis.
                PrimaryAxis!.GridlinesStrokeThickness = 0;
                SecondaryAxis!.LabelFont = DefaultFonts.Small;
                SecondaryAxis!.GridlinesStrokeThickness = 1;
            }
        }

        protected override object? CloneOverride()
        {
            // The new instance carries the default series, so the inherited clone logic has a
            // Series[0] to receive the copied bindings.
            return new SimpleLineChartInfo();
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            IList propNames = base.GetPropertiesForGrid(isDragging);
            // The axis font entries are appended after the base's entries, which already include
            // the flattened series properties.
            propNames.Add(nameof(XAxisFont));
            propNames.Add(nameof(YAxisFont));
            return propNames;
        }
    }
}
