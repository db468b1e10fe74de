/*
 * Holds the settings of an open-high-low-close series. It adds a segment spacing to the financial
 * series settings, sets a stroke thickness of 5 and bull and bear fill colors in the constructor,
 * and drops the animation and transposition entries from the property grid. Cloning copies the
 * spacing, and the spacing is written as an attached Spacing attribute only when it differs from
 * Default.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using System.Collections;
using System.Xml;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;

namespace Obdenix.Designer.DataModels
{
    [System.ComponentModel.DisplayName("OHLC Series")]
    [AssociatedChartIcon("pb_chart_ohlc")]
    [PbChartEditor(typeof(SfChartOHLCSeriesEditor))]
    class SfChartHiLoOpenCloseSeriesInfo : SfChartFinancialSeriesInfo, ISfChartSeriesSegmentSpacingSupport
    {
        #region Fields

        private SfChartSeriesInfoSegmentSpacingUnits _segmentSpacing;

        #endregion

        #region Public Properties

        [Display(
           Name = "_General_SegmentSpacing",
           GroupName = "_General_Appearance",
           Order = 5,
           ResourceType = typeof(Resources)
           )]
        [Category("App")]
        public SfChartSeriesInfoSegmentSpacingUnits SegmentSpacing
        {
            get => _segmentSpacing;
            set => SetProperty(value, ref _segmentSpacing, "SegmentSpacing");
        }

        #endregion

        #region Constructor

        public SfChartHiLoOpenCloseSeriesInfo()
        {
            SegmentSpacing = SfChartSeriesInfoSegmentSpacingUnits.Default;
            StrokeThickness = 5;

            // Both colors are ARGB hex strings, with eight hex digits after the hash, and they are
            // assigned before SetUnchanged like the other defaults.
            BullFillColor = "#FF31D386";
            BearFillColor = "#FFBF300E";

            SetUnchanged();
        }

        #endregion

        #region Clone

        protected override object CloneOverride()
        {
            return new SfChartHiLoOpenCloseSeriesInfo();
        }

        /// <summary>
        /// Sets the spacing on the clone, after which the base copies the inherited financial
        /// settings.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<SfChartHiLoOpenCloseSeriesInfo>
                (
                    c =>
                    {
                        c.SegmentSpacing = SegmentSpacing;
                    }
                ));
        }

        #endregion

        #region Public APIs

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            IList properties = base.GetPropertiesForGrid(isDragging);

            // These three inherited entries are taken out so the grid does not offer animation or
            // transposition for this series. SegmentSpacing is then appended at the end of the
            // list.
            properties.Remove("EnableAnimation");
            properties.Remove("AnimationDuration");
            properties.Remove("IsTransposed");

            properties.Add("SegmentSpacing");

            return properties;
        }

        #endregion

        #region Internal Methods

        protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
        {
            base.WriteXmlAttributesForStartElement(writer);

            if (SegmentSpacing != SfChartSeriesInfoSegmentSpacingUnits.Default)
            {
                // Formatted with the invariant culture, like the formatting used by
                // other series here.
                writer.WriteAttributeString(
                    "SfChart:ChartSeriesBase.Spacing",
                    SegmentSpacing.ToDoubleValue().ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        #endregion
    }
}
