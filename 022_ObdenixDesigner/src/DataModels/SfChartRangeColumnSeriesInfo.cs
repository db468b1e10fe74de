/*
 * Holds the settings of a range column series by adding a corner radius, a rounded-corners
 * position and a segment spacing to the range series settings. All three are shown in the property
 * grid, copied on clone, and written as attributes of the series' start element. A positive radius
 * is the single switch for rounded corners: it makes ContainsCustomTemplate true and causes both
 * the radius and the position to be written, while zero leaves both out. Validate reports a
 * negative radius.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using System.Collections;
using System.Globalization;
using System.Xml;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;

namespace Obdenix.Designer.DataModels
{
    [System.ComponentModel.DisplayName("Range Column Series")]
    [AssociatedChartIcon("pb_chart_column_range")]
    [PbChartEditor(typeof(SfChartRangeColumnSeriesEditor))]
    class SfChartRangeColumnSeriesInfo : SfChartRangeSeriesInfo, ISfChartSeriesCornerRadiusSupport, ISfChartSeriesSegmentSpacingSupport
    {
        #region Fields

        /// <summary>
        /// Defaults to 15. Validate rejects negative values, and 0 turns rounded corners off.
        /// </summary>
        private double _cornerRadius;
        /// <summary>
        /// Written only when CornerRadius is positive, so with a radius of 0 this value has no
        /// effect on the output.
        /// </summary>
        private SfChartSeriesInfoRoundedCornersPositions _roundedCornersPosition;
        private SfChartSeriesInfoSegmentSpacingUnits _segmentSpacing;

        #endregion

        #region Public Properties

        [Display(
           Name = "_General_CornerRadius",
           GroupName = "_General_Appearance",
           Order = 8,
           ResourceType = typeof(Resources)
           )]
        [Category("App")]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        public double CornerRadius
        {
            get => _cornerRadius;
            set => SetProperty(value, ref _cornerRadius, "CornerRadius");
        }

        [Display(
           Name = "_General_RoundedCornersPosition",
           GroupName = "_General_Appearance",
           Order = 9,
           ResourceType = typeof(Resources)
           )]
        [Category("App")]
        public SfChartSeriesInfoRoundedCornersPositions RoundedCornersPosition
        {
            get => _roundedCornersPosition;
            set => SetProperty(value, ref _roundedCornersPosition, "RoundedCornersPosition");
        }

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

        public SfChartRangeColumnSeriesInfo()
        {
            // A new series starts with rounded corners (radius 15, position Auto) and Default
            // spacing, all assigned before SetUnchanged.
            CornerRadius = 15;
            RoundedCornersPosition = SfChartSeriesInfoRoundedCornersPositions.Auto;

            SegmentSpacing = SfChartSeriesInfoSegmentSpacingUnits.Default;
            SetUnchanged();
        }

        #endregion

        #region Clone

        protected override object CloneOverride()
        {
            return new SfChartRangeColumnSeriesInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // All three properties are copied onto the clone before the base copies the inherited
            // range series values.
            return base.CloneProperties(clone.As<SfChartRangeColumnSeriesInfo>
                (
                    c =>
                    {
                        c.CornerRadius = CornerRadius;
                        c.RoundedCornersPosition = RoundedCornersPosition;
                        c.SegmentSpacing = SegmentSpacing;
                    }
                ));
        }

        #endregion

        #region Public APIs

        /// <summary>
        /// The series index and display name are read from ObjectContext only to fill the
        /// placeholders of the error message. A radius of 0 passes; only a negative radius adds an
        /// error.
        /// </summary>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            var index = ObjectContext.Get<int>("SeriesIndex");
            var metadata = ObjectContext.Get<string>("SeriesDisplayName");

            if (CornerRadius < 0)
            {
                messages.AddError(ResourcesHelper.GetValue("SfChartSeriesInfo_CornerRadius_0_OfTheSeries_1_IsNotValid_", index, metadata));
            }
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            IList properties = base.GetPropertiesForGrid(isDragging);

            properties.Add("CornerRadius");
            properties.Add("RoundedCornersPosition");
            properties.Add("SegmentSpacing");

            return properties;
        }

        /// <summary>
        /// Returns true for any positive radius. This is the same condition
        /// WriteXmlAttributesForStartElement uses, so a radius of 0 means neither a custom template
        /// nor corner attributes.
        /// </summary>
        public override bool ContainsCustomTemplate()
        {
            return CornerRadius > 0;
        }

        #endregion

        #region Internal Methods

        protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
        {
            base.WriteXmlAttributesForStartElement(writer);
            if (CornerRadius > 0)
            {
                // The radius is formatted with the invariant culture.
                writer.WriteAttributeString("CornerRadius", CornerRadius.ToString(CultureInfo.InvariantCulture));
                // The position is tied to the radius: with CornerRadius 15 and Auto, both
                // attributes are written; with 0, neither is.
                writer.WriteAttributeString("RoundedCornersPosition", RoundedCornersPosition.ToString());
            }

            if (SegmentSpacing != SfChartSeriesInfoSegmentSpacingUnits.Default)
            {
                writer.WriteAttributeString(
                    "SfChart:ChartSeriesBase.Spacing",
                    SegmentSpacing.ToDoubleValue().ToString(CultureInfo.InvariantCulture));
            }
        }

        #endregion
    }
}
