/*
 * Holds the settings of a stacking column series on top of the shared XY series data: corner
 * radius, rounded corner position and segment spacing. The constructor sets a radius of 15, so a
 * new series has rounded corners, reports a custom template and writes the corner attributes until
 * the radius is set to 0. Validate adds an error for negative radii, naming the series through the
 * index and display name in ObjectContext. The values are carried through clones, the grid list
 * and the start element attributes, where the default states are left out.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Xml;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
	[DisplayName("Stacking Column Series")]
	[AssociatedChartIcon("pb_chart_stacking_column")]
	[PbChartEditor(typeof(SfChartStackingColumnSeriesEditor))]
	internal class SfChartStackingColumnSeriesInfo 
		: SfChartXyDataSeriesInfo, 
		ISfChartSeriesCornerRadiusSupport,
		ISfChartSeriesSegmentSpacingSupport
	{
		#region Properties

		private double _cornerRadius;
		[Display(Name = "_General_CornerRadius", GroupName = "_General_Appearance", Order = 8, ResourceType = typeof(Resources))]
		[Category("App")]
		[Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
		public double CornerRadius
		{
			get { return _cornerRadius; }
			set { SetProperty(value, ref _cornerRadius); }
		}

		private SfChartSeriesInfoRoundedCornersPositions _roundedCornersPosition;
		[Display(Name = "_General_RoundedCornersPosition", GroupName = "_General_Appearance", Order = 9, ResourceType = typeof(Resources))]
		[Category("App")]
		public SfChartSeriesInfoRoundedCornersPositions RoundedCornersPosition
		{
			get { return _roundedCornersPosition; }
			set { SetProperty(value, ref _roundedCornersPosition); }
		}

		private SfChartSeriesInfoSegmentSpacingUnits _segmentSpacing;
		[Display(Name = "_General_SegmentSpacing", GroupName = "_General_Appearance", Order = 5, ResourceType = typeof(Resources))]
		[Category("App")]
		public SfChartSeriesInfoSegmentSpacingUnits SegmentSpacing
		{
			get { return _segmentSpacing; }
			set { SetProperty(value, ref _segmentSpacing); }
		}
		#endregion

		#region Constructor

		/// <summary>
		/// Constructor for SfChartStackingColumnSeriesInfo.
		/// </summary>
		public SfChartStackingColumnSeriesInfo()
		{
			// This positive default is what makes ContainsCustomTemplate true for a newly created
			// series.
			CornerRadius = 15d;
			RoundedCornersPosition = SfChartSeriesInfoRoundedCornersPositions.Auto;
			SegmentSpacing = SfChartSeriesInfoSegmentSpacingUnits.Default;
			SetUnchanged();
		}
		#endregion

		#region Overrides

		protected override object CloneOverride()
		{
			return new SfChartStackingColumnSeriesInfo();
		}

		protected override object CloneProperties(object clone)
		{
			return base.CloneProperties(clone.As<SfChartStackingColumnSeriesInfo>(c =>
			{
				c.CornerRadius = CornerRadius;
				c.RoundedCornersPosition = RoundedCornersPosition;
				c.SegmentSpacing = SegmentSpacing;
			}));
		}

		public override void Validate(ValidationResultCollection messages)
		{
			base.Validate(messages);

			// Read only to put the series index and display name into the validation message.
			int seriesIndex = ObjectContext.Get<int>("SeriesIndex");
			string seriesDisplayName = ObjectContext.Get<string>("SeriesDisplayName");

			// Zero passes validation and turns the corner attributes off; only values below 0 are
			// errors.
			if (CornerRadius < 0)
			{
				messages.AddError(ResourcesHelper.GetValue("SfChartSeriesInfo_CornerRadius_0_OfTheSeries_1_IsNotValid_", seriesIndex, seriesDisplayName));
			}
		}

		public override IList GetPropertiesForGrid(bool isDragging = false)
		{
			IList props = base.GetPropertiesForGrid(isDragging);
			props.Add("CornerRadius");
			props.Add("RoundedCornersPosition");
			props.Add("SegmentSpacing");
			return props;
		}

		public override bool ContainsCustomTemplate()
		{
			// A radius of 0 returns false and 15 returns true; negative values also return false.
			return CornerRadius > 0.0;
		}

		protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
		{
			base.WriteXmlAttributesForStartElement(writer);

			// The position attribute is tied to a positive radius, since it means nothing without
			// rounded corners.
			if (CornerRadius > 0.0)
			{
				writer.WriteAttributeString("CornerRadius", CornerRadius.ToString(CultureInfo.InvariantCulture));
				writer.WriteAttributeString("RoundedCornersPosition", RoundedCornersPosition.ToString());
			}

			if (SegmentSpacing != SfChartSeriesInfoSegmentSpacingUnits.Default)
			{
				writer.WriteAttributeString("SfChart:ChartSeriesBase.Spacing", SegmentSpacing.ToDoubleValue().ToString(CultureInfo.InvariantCulture));
			}
		}
		#endregion
	}
}
