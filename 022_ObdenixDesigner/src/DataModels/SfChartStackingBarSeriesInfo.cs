/*
 * Holds the settings of a stacking bar series, extending the XY data series settings with a corner
 * radius, a rounded-corners position and a segment spacing. The grid lists them, cloning copies
 * them, and they are written as start-element attributes after the base ones. Rounded corners
 * depend on a positive radius alone: it turns on ContainsCustomTemplate and the writing of radius
 * and position, while zero switches both off. Default spacing is not written, and Validate flags a
 * negative radius.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using System.Collections;
using System.Xml;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;

namespace Obdenix.Designer.DataModels
{
    [System.ComponentModel.DisplayName("Stacking Bar Series")]
    [AssociatedChartIcon("pb_chart_stacking_bar")]
    [PbChartEditor(typeof(SfChartStackingBarSeriesEditor))]
    class SfChartStackingBarSeriesInfo : SfChartXyDataSeriesInfo, ISfChartInitialTransposedType, ISfChartBarSeriesType, ISfChartSeriesCornerRadiusSupport, ISfChartSeriesSegmentSpacingSupport
    {
        #region Fields

        /// <summary>
        /// Initial value 15. Validate flags values below zero, and a value of 0 means no rounded
        /// corners.
        /// </summary>
        private double _cornerRadius;
        /// <summary>
        /// Ignored in the output unless CornerRadius is positive, because it is written only
        /// alongside the radius.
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

        public SfChartStackingBarSeriesInfo()
        {
            // Each new series gets rounded corners with radius 15 at the Auto position, plus
            // Default spacing, all set ahead of SetUnchanged.
            CornerRadius = 15;
            RoundedCornersPosition = SfChartSeriesInfoRoundedCornersPositions.Auto;

            SegmentSpacing = SfChartSeriesInfoSegmentSpacingUnits.Default;
            SetUnchanged();
        }

        #endregion

        #region Clone

        protected override object CloneOverride()
        {
            return new SfChartStackingBarSeriesInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // Radius, position and spacing are set on the clone first, and then the base copies
            // the inherited values.
            return base.CloneProperties(clone.As<SfChartStackingBarSeriesInfo>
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

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            // These two ObjectContext values only fill the error message's placeholders. A radius
            // of exactly 0 is valid, and only a negative one is reported.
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

        public override bool ContainsCustomTemplate()
        {
            // True for every positive radius. WriteXmlAttributesForStartElement uses the same
            // test, so a custom template is reported exactly when the corner attributes are
            // written.
            return CornerRadius > 0;
        }

        #endregion

        #region Internal Methods

        protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
        {
            base.WriteXmlAttributesForStartElement(writer);
            // Both corner attributes depend on this one test: radius 15 with Auto writes both, and
            // radius 0 writes neither.
            if (CornerRadius > 0)
            {
                writer.WriteAttributeString("CornerRadius", CornerRadius.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("RoundedCornersPosition", RoundedCornersPosition.ToString());
            }
            if (SegmentSpacing != SfChartSeriesInfoSegmentSpacingUnits.Default)
            {
                writer.WriteAttributeString(
                    "SfChart:ChartSeriesBase.Spacing",
                    SegmentSpacing.ToDoubleValue().ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        #endregion
    }
}
