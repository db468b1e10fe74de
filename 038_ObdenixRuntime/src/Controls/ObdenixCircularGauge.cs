/*
 * Draws a circular gauge whose scale spans 300 degrees, from -150 to +150 measured clockwise from
 * straight up, around the point (100,100). UpdateVisual draws the full scale arc and then calls
 * UpdateValue. UpdateValue maps the value to an angle, rotates the needle by it and draws the
 * trail arc from the scale start to that angle. InitializeTemplate looks up the parts by name, and
 * the update methods use them directly, so the template must supply every part.
 */
using Obdenix.Common.Logging;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Obdenix.Runtime.Controls
{
	[TemplatePart(Name = ScalePartName, Type = typeof(Path))]
	[TemplatePart(Name = TrailPartName, Type = typeof(Path))]
	[TemplatePart(Name = NeedlePartName, Type = typeof(Path))]
	[TemplatePart(Name = UnitTextPartName, Type = typeof(TextBlock))]
	[TemplatePart(Name = ValueTextPartName, Type = typeof(TextBlock))]
	public class ObdenixCircularGauge : ObdenixGauge
	{
		#region Constants

		private const string ScalePartName = "PART_Scale";
		private const string TrailPartName = "PART_Trail";
		private const string NeedlePartName = "PART_Needle";
		private const string UnitTextPartName = "PART_UnitText";
		private const string ValueTextPartName = "PART_ValueText";

		#endregion

		#region Template Parts

		protected Path ScalePart { get; set; }
		protected Path TrailPart { get; set; }
		protected Path NeedlePart { get; set; }
		protected TextBlock UnitTextPart { get; set; }
		protected TextBlock ValueTextPart { get; set; }

		#endregion

		#region Construction

		public ObdenixCircularGauge() 
		{
			DefaultStyleKey = typeof(ObdenixCircularGauge);
			// CreateTicks is an iterator, so its body, including the reads of Minimum and Maximum,
			// runs when the sequence is enumerated rather than here.
			Ticks = CreateTicks();
		}

		#endregion

		#region Public Methods

		protected override void InitializeTemplate()
		{
			base.InitializeTemplate();

			ScalePart = GetTemplateChild(ScalePartName) as Path;
			TrailPart = GetTemplateChild(TrailPartName) as Path;
			NeedlePart = GetTemplateChild(NeedlePartName) as Path;
			UnitTextPart = GetTemplateChild(UnitTextPartName) as TextBlock;
			ValueTextPart = GetTemplateChild(ValueTextPartName) as TextBlock;
		}

		#endregion

		#region Update Methods

		protected override void UpdateVisual()
		{
			base.UpdateVisual();

			// Drawn as a large arc ending at +150, which covers the whole 300-degree scale.
			ScalePart.Data = CreateGeometry(true, 150);
			UpdateUnit(Unit);
			UpdateValue(Value, Minimum, Maximum);
			ValueTextPart.Visibility = ShowValue ? Visibility.Visible : Visibility.Collapsed;
		}

		protected override void UpdateUnit(string text)
		{
			UnitTextPart.Visibility = text.IsNullOrWhiteSpace() ? Visibility.Collapsed : Visibility.Visible;
		}
		
		protected override void UpdateValue(double val, double min, double max)
		{
            try
            {
                // Returning here also skips base.UpdateValue; the catch block below does not.
                if(max <= min)
                    return;

                val = ValidateAndAdjustIfRequired(val);

                // The angle is computed from the Minimum and Maximum properties, not from the min
                // and max arguments.
                var angle = ConvertValueToAngle(val, Minimum, Maximum);

                NeedlePart.RenderTransform = new RotateTransform { Angle = angle };

                // Near the scale start (at or below -146 degrees) the trail is hidden. Past 30
                // degrees the sweep from -150 exceeds 180 degrees, so the arc must be drawn as a
                // large arc.
                if(angle > -146)
                {
                    TrailPart.Visibility = Visibility.Visible;
                    TrailPart.Data = CreateGeometry(angle > 30, angle);
                }
                else
                {
                    TrailPart.Visibility = Visibility.Collapsed;
                }

                ValueTextPart.Text = FormatValue(val);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            // Runs even after a logged exception, and receives the value as adjusted by
            // ValidateAndAdjustIfRequired.
            base.UpdateValue(val, min, max);
		}

		protected override void UpdateTrailBrush(Brush value)
		{
			TrailPart.Stroke = value;
		}

		#endregion

		#region Private Methods

		private IEnumerable<double> CreateTicks()
		{
			// Falls back to 0 to 100 when the range is empty or inverted. That range gives a
			// spacing of 10 and eleven ticks at -150, -120, ..., 150 degrees.
			var min = Minimum;
			var max = Maximum;

            if (min >= max)
            {
                min = 0;
                max = 100;
            }

            var spacing = (max - min) / 10;

            for (double tick = min; tick <= max; tick += spacing)
			{
				yield return ConvertValueToAngle(tick, min, max);
			}
		}

		private Geometry CreateGeometry(bool isLargeArc, double angle)
		{
			// Arc radius at the centre of the scale stroke. Example: a ScaleWidth of 10 gives 77 -
			// 5 = 72.
			var middleOfScale = 77 - ScaleWidth / 2;

			ArcSegment arc = new ArcSegment();
			arc.SweepDirection = SweepDirection.Clockwise;
			arc.IsLargeArc = isLargeArc;
			arc.Size = new Size(middleOfScale, middleOfScale);
			arc.Point = ScalePoint(angle, middleOfScale);

			PathFigure pathFigure = new PathFigure();
			pathFigure.Segments.Add(arc);
			pathFigure.IsClosed = false;
			pathFigure.StartPoint = ScalePoint(-150, middleOfScale);

			PathGeometry pathGeometry = new PathGeometry();
			pathGeometry.Figures.Add(pathFigure);

			return pathGeometry;
		}

		private double ConvertValueToAngle(double value, double minimum, double maximum) 
		{
			// Out-of-range values are placed 7.5 degrees beyond either end. Example: with min 0
			// and max 200, a value of 50 maps to 50/200*300 - 150 = -75.
			if (value == minimum) return -150.0;
			else if (value < minimum) return -157.5;
			else if (value == maximum) return 150.0;
			else if (value > maximum) return 157.5;

			var totalAngle = 300.0;
			return ((value - minimum) / (maximum - minimum) * totalAngle) + -150.0;
		}

		private static Point ScalePoint(double angle, double middleOfScale)
		{
			// The constant converts degrees to radians. Adding sin to x and subtracting cos from y
			// puts 0 degrees at the top and makes positive angles run clockwise.
			return new Point(100 + Math.Sin(0.01745329251994329577 * angle) * middleOfScale, 
							 100 - Math.Cos(0.01745329251994329577 * angle) * middleOfScale);
		}
		#endregion
	}
}
