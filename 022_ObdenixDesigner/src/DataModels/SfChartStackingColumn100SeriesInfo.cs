/*
 * Holds the settings of a 100% stacking column series on top of the shared XY series data: corner
 * radius, the position of rounded corners and segment spacing. New instances start with a 15
 * radius, so they report a custom template and write corner attributes until the radius is set to
 * 0. Validate rejects negative radii, using the series index and display name taken from
 * ObjectContext. The three values are copied into clones, appended to the grid list, and written
 * as start element attributes only when they differ from their off or default state.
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
	[DisplayName("Stacking Column 100 Series")]
	[AssociatedChartIcon("pb_chart_stacking_column_100")]
	[PbChartEditor(typeof(SfChartColumn100SeriesEditor))]
	internal class SfChartStackingColumn100SeriesInfo 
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
		/// Constructor for SfChartStackingColumn100SeriesInfo.
		/// </summary>
		public SfChartStackingColumn100SeriesInfo()
		{
			// Because this default is positive, ContainsCustomTemplate returns true for a fresh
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
			return new SfChartStackingColumn100SeriesInfo();
		}

		protected override object CloneProperties(object clone)
		{
			return base.CloneProperties(clone.As<SfChartStackingColumn100SeriesInfo>(c =>
			{
				c.CornerRadius = CornerRadius;
				c.RoundedCornersPosition = RoundedCornersPosition;
				c.SegmentSpacing = SegmentSpacing;
			}));
		}

		public override void Validate(ValidationResultCollection messages)
		{
			base.Validate(messages);

			// These values are read only to fill the series index and display name into the error
			// message.
			int seriesIndex = ObjectContext.Get<int>("SeriesIndex");
			string seriesDisplayName = ObjectContext.Get<string>("SeriesDisplayName");

			// Only negative radii are rejected; 0 is valid and means no corner attributes are
			// written.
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
			// Example: a radius of 0 gives false, and the default 15 gives true.
			return CornerRadius > 0.0;
		}

		protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
		{
			base.WriteXmlAttributesForStartElement(writer);

			// RoundedCornersPosition is written only together with a positive radius, so its value
			// is dropped when the radius is 0.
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
