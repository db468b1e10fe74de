/*
 * Draws a dial whose scale sweeps 300 degrees clockwise around the point (100,100), from -150 to
 * 150 degrees, with 0 pointing straight up. InitializeTemplate caches the named template parts.
 * UpdateVisual then rebuilds the scale arc and calls UpdateValue, which maps Value to an angle,
 * rotates the needle and redraws the trail arc from the scale start to that angle. The ticks use
 * the same angle mapping.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;

namespace Obdenix.Designer.Controls
{
	[TemplatePart(Name = ScalePartName, Type = typeof(Path))]
	[TemplatePart(Name = TrailPartName, Type = typeof(Path))]
	[TemplatePart(Name = NeedlePartName, Type = typeof(Path))]
	[TemplatePart(Name = UnitTextPartName, Type = typeof(TextBlock))]
	[TemplatePart(Name = ValueTextPartName, Type = typeof(TextBlock))]
	internal class CircularGauge : Gauge
	{
		#region Constructor

		/// <summary>
		/// These names must match the elements in the control template; a missing element, or one
		/// of another type, leaves its property null.
		/// </summary>
		private const string ScalePartName = "PART_Scale";
		private const string TrailPartName = "PART_Trail";
		private const string NeedlePartName = "PART_Needle";
		private const string UnitTextPartName = "PART_UnitText";
		private const string ValueTextPartName = "PART_ValueText";

		public CircularGauge()
		{
			DefaultStyleKey = typeof(CircularGauge);
			// The iterator runs lazily, so Minimum and Maximum are read each time Ticks is
			// enumerated.
			Ticks = CreateTicks();
		}

		#endregion

		#region Member variables

		protected Path ScalePart { get; set; }
		protected Path TrailPart { get; set; }
		protected Path NeedlePart { get; set; }
		protected TextBlock UnitTextPart { get; set; }
		protected TextBlock ValueTextPart { get; set; }
		#endregion

		#region Protected Members

		protected override void InitializeTemplate()
		{
			base.InitializeTemplate();
			ScalePart = GetTemplateChild(ScalePartName) as Path;
			TrailPart = GetTemplateChild(TrailPartName) as Path;
			NeedlePart = GetTemplateChild(NeedlePartName) as Path;
			UnitTextPart = GetTemplateChild(UnitTextPartName) as TextBlock;
			ValueTextPart = GetTemplateChild(ValueTextPartName) as TextBlock;
		}

		protected override void UpdateVisual()
		{
			base.UpdateVisual();
			ScalePart.Data = CreateGeometry(true, 150);
			UpdateUnit();
			UpdateValue();
		}

		protected override void UpdateScaleWidth()
		{
			// The arc radius depends on ScaleWidth, so the whole dial is redrawn.
			UpdateVisual();
		}

		protected override void UpdateUnit()
		{
			UnitTextPart.Visibility = Unit.IsNullOrWhiteSpace() ? Visibility.Collapsed : Visibility.Visible;
		}

		protected override void UpdateFormattedValue()
		{
			ValueTextPart.Text = FormatValue();
		}

		protected override void UpdateValue()
		{
			try
			{
				// An empty or inverted range would make the divisor in ConvertValueToAngle zero or
				// negative, so the needle keeps its last position.
				if (Maximum <= Minimum)
				{
					return;
				}

				double angle = ConvertValueToAngle(Value);

				NeedlePart.RenderTransform = new RotateTransform { Angle = angle };

				// The trail is hidden within 4 degrees of the start and below Minimum (-157.5).
				// Past 30 degrees the sweep from -150 exceeds 180 degrees and needs the large-arc
				// flag; angle 60, for example, sweeps 210 degrees.
				if (angle > -146)
				{
					TrailPart.Visibility = Visibility.Visible;
					TrailPart.Data = CreateGeometry(angle > 30, angle);
				}
				else
				{
					TrailPart.Visibility = Visibility.Hidden;
				}

				ValueTextPart.Text = FormatValue();
			}
			catch (Exception e)
			{
				MessageBoxHelper.ShowError(MainWindow.Current, ResourcesHelper.GetValue("_General_ErrorInCircularGauge"), e);
			}
		}

		private IEnumerable<double> CreateTicks()
		{
			// Ten equal intervals give eleven ticks: for a range of 0 to 100 the spacing is 10 and
			// the angles run -150, -120, ... 150.
			double tickSpacing = (Maximum - Minimum) / 10;
			if (tickSpacing <= 0)
			{
				yield break;
			}

			double tick = Minimum;

			while (tick <= Maximum)
			{
				yield return ConvertValueToAngle(tick);
				tick += tickSpacing;
			}
		}
		#endregion

		#region Private Members

		private Geometry CreateGeometry(bool isLargeArc, double angle)
		{
			// The arc follows the middle of the scale band, for example 77 - 10/2 = 72 when
			// ScaleWidth is 10.
			double middleOfScale = 77 - (ScaleWidth / 2);

			ArcSegment arcSegment = new()
			{
				SweepDirection = SweepDirection.Clockwise,
				IsLargeArc = isLargeArc,
				Size = new Size(middleOfScale, middleOfScale),
				Point = ScalePoint(angle, middleOfScale)
			};

			PathFigure pathFigure = new()
			{
				Segments = { arcSegment },
				IsClosed = false,
				StartPoint = ScalePoint(-150, middleOfScale)
			};

			PathGeometry geometryGroup = new()
			{
				Figures = { pathFigure }
			};

			return geometryGroup;
		}

		private double ConvertValueToAngle(double value)
		{
			// Out-of-range values are pegged 7.5 degrees past the scale ends. Inside the range, 25
			// on a 0 to 100 scale gives 0.25 * 300 - 150 = -75.
			if (value == Minimum)
			{
				return -150;
			}

			if (value < Minimum)
			{
				return -157.5;
			}

			if (value == Maximum)
			{
				return 150;
			}

			if (value > Maximum)
			{
				return 157.5;
			}

			double totalAngle = 150 * 2;
			double unitValue = (value - Minimum) / (Maximum - Minimum);
			double angle = (unitValue * totalAngle) - 150;
			return angle;
		}

		private static Point ScalePoint(double angle, double middleOfScale)
		{
			return new Point(
				100 + (Math.Sin((Math.PI / 180) * angle) * middleOfScale),
				100 - (Math.Cos((Math.PI / 180) * angle) * middleOfScale));
		}

		#endregion
	}
}
