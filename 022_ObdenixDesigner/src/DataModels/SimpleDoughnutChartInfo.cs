/*
 * Defines the doughnut chart variant of the one-series chart model. When created with no series,
 * it adds one doughnut series whose labels use a small font and connector lines. It also turns on
 * a legend with 20 by 20 icons. The legend font is exposed as its own grid entry that reads and
 * writes Legend.Font.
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
    /// The default doughnut chart.
    /// </summary>
    [DebuggerDisplay("Doughnut Chart")]
    [LocalizedDisplayName("SimpleDoughnutChartInfo_DoughnutChart")]
    [DisplayIcon("pb_control_chart")]
    [AssociatedVisual(typeof(SimpleDoughnutChartItem))]
    [AssociatedDialog(typeof(ControlPropertiesDialog))]
    internal class SimpleDoughnutChartInfo : SimpleChartInfo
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
            // Assumes Legend exists; both accessors throw otherwise.
            get => Legend!.Font;
            set => Legend!.Font = value;
        }

        #endregion Appearance

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleDoughnutChartInfo"/> class.
        /// </summary>
        public SimpleDoughnutChartInfo()
        {
            // Defaults are applied only when the collection is empty, so existing series are never
            // duplicated.
            if (Series.Count == 0)
            {
                // By default, Doughnut chart allows to display details about its properties.
                var newSeries = new SfChartDoughnutSeriesInfo();
                newSeries.EnableAnimation = false;
                newSeries.ShowLabel = true;
                newSeries.LabelOptions!.Font = DefaultFonts.Small;
                newSeries.LabelOptions!.ShowConnectorLine = true;
                newSeries.LabelOptions!.ConnectorStroke = "SlateGray";
                Series.Add(newSeries);

                Legend!.ShowLegend = true;
                Legend!.IconWidth = 20;
                Legend!.IconHeight = 20;
                // Set through the LegendFont property, which writes Legend.Font just like the
                // direct assignments above.
                LegendFont = DefaultFonts.Small;
            }
        }

        protected override object? CloneOverride()
        {
            // A new instance brings its own default series, which the inherited clone logic needs
            // before it copies the bindings.
            return new SimpleDoughnutChartInfo();
        }
        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            IList propNames = base.GetPropertiesForGrid(isDragging);
            propNames.Add(nameof(LegendFont));
            return propNames;
        }
    }
}
