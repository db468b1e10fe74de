/*
 * Defines a simple bar chart for the designer. It starts with one preset bar series and lightly
 * styled axes. Two font properties forward to the label fonts of the primary and secondary axes,
 * and both are added to the property grid. The preset is applied only when the Series collection
 * is still empty once the base constructor has run. Cloning starts from a new SimpleBarChartInfo,
 * so the clone goes through this constructor as well.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;


namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Define the information of a Bar Chart.
    /// </summary>
    [DebuggerDisplay("Bar Chart")]
    [LocalizedDisplayName("SimpleBarChartInfo_BarChart")]
    [DisplayIcon("pb_control_chart")]
    [AssociatedVisual(typeof(SimpleBarChartItem))]
    [AssociatedDialog(typeof(ControlPropertiesDialog))]
    internal class SimpleBarChartInfo : SimpleChartInfo
    {
        /// <summary>
        /// Font of the label of X Axis.
        /// </summary>
        [Display(Name = "_General_PrimaryAxisLabelFont", GroupName = "_General_Appearance", Order = 5, ResourceType = typeof(Resources))]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
        [System.ComponentModel.Category("App")]
        public string XAxisFont
        {
            // Reads the primary axis label font directly. The setter below writes it only when
            // PrimaryAxis is not null, and otherwise the assignment does nothing.
            get => this.PrimaryAxis.LabelFont;
            set
            {
                if (this.PrimaryAxis != null)
                {
                    this.PrimaryAxis.LabelFont = value;
                }
            }
        }

        /// <summary>
        /// Font of the label of Y Axis.
        /// </summary>
        [Display(Name = "_General_SecondaryAxisLabelFont", GroupName = "_General_Appearance", Order = 6, ResourceType = typeof(Resources))]
        [Editor(typeof(FontPropertyEditor), typeof(FontPropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionFontEditor))]
        [System.ComponentModel.Category("App")]
        public string YAxisFont
        {
            // The same forwarding as XAxisFont, but for the secondary axis label font.
            get => this.SecondaryAxis.LabelFont;
            set
            {
                if (this.SecondaryAxis != null)
                {
                    this.SecondaryAxis.LabelFont = value;
                }
            }
        }
        /// <summary>
        /// Initializes a new instance of the SimpleBarChartInfo class.
        /// </summary>
        public SimpleBarChartInfo()
        {

            // The preset runs only when no series exist yet, so it does not add a second series to
            // one already present.
            if (this.Series.Count == 0)
            {
                var series = new SfChartBarSeriesInfo();
                series.EnableAnimation = false;
                series.ShowLabel = true;
                series.LabelOptions.Font = DefaultFonts.Small;
                series.LabelOptions.LabelPosition = SfChartAdornmentLabelInfoLabelPositions.Outer;
                series.LabelOptions.ShowConnectorLine = true;
                series.LabelOptions.ConnectorHeight = 8;
                series.LabelOptions.ConnectorStrokeThickness = 0;
                series.CustomColors = "#FF00717F";
                this.Series.Add(series);
                // The axes also get the small font. Gridlines are turned off on the primary axis
                // (thickness 0) and kept at thickness 1 on the secondary axis.
                this.PrimaryAxis.LabelFont = DefaultFonts.Small;
                this.PrimaryAxis.GridlinesStrokeThickness = 0;
                this.SecondaryAxis.LabelFont = DefaultFonts.Small;
                this.SecondaryAxis.GridlinesStrokeThickness = 1;
            }
        }

        /// <summary>
        /// Performs the actual cloning.
        /// </summary>
        /// <returns>A clone of the instance.</returns>
        protected override object CloneOverride()
        {
            return new SimpleBarChartInfo();
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            var list = base.GetPropertiesForGrid(isDragging);
            // XAxisFont and YAxisFont are appended after the base list.
            list.Add("XAxisFont");
            list.Add("YAxisFont");
            return list;
        }
    }
}
