/*
 * Draws four distance markers from the selected group's bounding box to the edges of the
 * containing surface, each showing the distance as rounded text. InitializeTemplate looks up the
 * template parts, and UpdateVisual must run after it because it uses those parts without null
 * checks. On each update the group rect is scaled by the designer's content scale to size and
 * place each strip. The label text uses unscaled canvas units. A side whose scaled gap is below a
 * scaled minimum hides its inner label and shows an outside marker placed just beyond the surface
 * edge.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Displays the group margins in the designer.
/// </summary>
internal class MarginGroupChrome : DesignerGroupChrome
{
	static MarginGroupChrome()
	{
		// Points the default style key at this type so that WPF resolves a style keyed by
		// MarginGroupChrome instead of the base chrome's style.
		FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof (MarginGroupChrome), new FrameworkPropertyMetadata(typeof (MarginGroupChrome)));
	}

	/// <summary>
	/// The controls array is handed unchanged to the base chrome, and UpdateVisual measures them
	/// through the Controls property.
	/// </summary>
	public MarginGroupChrome(DesignerControl[] controls) : base(controls)
	{
	}

	#region Parts

	/// <summary>
	/// Each side has an inner strip and an outside strip with a text block each; all are filled
	/// from template parts by name.
	/// </summary>
	protected Grid LeftGridRoot { get; set; }
	protected Grid LeftGridOutsideRoot { get; set; }
	protected TextBlock LeftGridText { get; set; }
	protected TextBlock LeftGridOutsideText { get; set; }

	protected Grid TopGridRoot { get; set; }
	protected Grid TopGridOutsideRoot { get; set; }
	protected TextBlock TopGridText { get; set; }
	protected TextBlock TopGridOutsideText { get; set; }

	protected Grid RightGridRoot { get; set; }
	protected Grid RightGridOutsideRoot { get; set; }
	protected TextBlock RightGridText { get; set; }
	protected TextBlock RightGridOutsideText { get; set; }


	protected Grid BottomGridRoot { get; set; }
	protected Grid BottomGridOutsideRoot { get; set; }
	protected TextBlock BottomGridText { get; set; }
	protected TextBlock BottomGridOutsideText { get; set; }

	#endregion

	protected override void InitializeTemplate()
	{
		base.InitializeTemplate();

		// The as-casts leave a property null when the template lacks that part or it has another
		// type.
		LeftGridRoot = GetTemplateChild("LeftGridRoot") as Grid;
		LeftGridOutsideRoot = GetTemplateChild("LeftGridOutsideRoot") as Grid;
		LeftGridText = GetTemplateChild("LeftGridText") as TextBlock;
		LeftGridOutsideText = GetTemplateChild("LeftGridOutsideText") as TextBlock;

		TopGridRoot = GetTemplateChild("TopGridRoot") as Grid;
		TopGridOutsideRoot = GetTemplateChild("TopGridOutsideRoot") as Grid;
		TopGridText = GetTemplateChild("TopGridText") as TextBlock;
		TopGridOutsideText = GetTemplateChild("TopGridOutsideText") as TextBlock;

		RightGridRoot = GetTemplateChild("RightGridRoot") as Grid;
		RightGridOutsideRoot = GetTemplateChild("RightGridOutsideRoot") as Grid;
		RightGridText = GetTemplateChild("RightGridText") as TextBlock;
		RightGridOutsideText = GetTemplateChild("RightGridOutsideText") as TextBlock;

		BottomGridRoot = GetTemplateChild("BottomGridRoot") as Grid;
		BottomGridOutsideRoot = GetTemplateChild("BottomGridOutsideRoot") as Grid;
		BottomGridText = GetTemplateChild("BottomGridText") as TextBlock;
		BottomGridOutsideText = GetTemplateChild("BottomGridOutsideText") as TextBlock;
	}

	protected override void UpdateVisual()
	{
		base.UpdateVisual();

		// The bounding rect is in unscaled surface units; everything used for layout below is
		// multiplied by the content scale.
		Rect controlsRect = ControlHelper.GetControlsRect(Controls);

		double left = controlsRect.X;
		double top = controlsRect.Y;

		double scale = ContainingDesigner.ContentScale;
		double scaledWidth = controlsRect.Width * scale;
		double scaledHeight = controlsRect.Height * scale;

		double containerWidth = ContainingSurface.ActualWidth * scale;
		double containerHeight = ContainingSurface.ActualHeight * scale;

		// Each strip is moved back by 10 from the group's centre line so that it sits centred on
		// that line.
		double margin = 10;
		// The threshold 40 is passed through the Scale extension with the current scale and
		// compared with scaled gaps.
		double minMargin = ((double) 40).Scale(scale);

		double scaledLeft = left * scale;
		double scaledTop = top * scale;

		double scaledX2 = scaledLeft + scaledWidth;
		double scaledY2 = scaledTop + scaledHeight;

		double hCenterX = scaledLeft + scaledWidth / 2;
		double vCenterY = scaledTop + scaledHeight / 2;

		double leftValue = scaledLeft;
		double topValue = scaledTop;

		// Example: surface 800 wide, scale 1.5, group X 100 and width 200 give scaledX2 450,
		// containerWidth 1200 and rightValue 750, while the right label shows 800-200-100 = 500.
		double rightValue = containerWidth - scaledX2;
		double bottomValue = containerHeight - scaledY2;

		// A group that sticks out past an edge yields a negative gap, so it is clamped to 0 and
		// the strip collapses instead of getting a negative size.
		if (leftValue < 0)
			leftValue = 0;
		if (topValue < 0)
			topValue = 0;
		if (rightValue < 0)
			rightValue = 0;
		if (bottomValue < 0)
			bottomValue = 0;

		// Left
		LeftGridText.Text = Math.Round(left).ToString();
		LeftGridRoot.Width = leftValue;
		LeftGridRoot.Margin = new Thickness(0, vCenterY - margin, 0, 0);
		// Gaps too narrow for an inner label switch to the outside marker, which copies the same
		// text.
		if (leftValue < minMargin)
		{
			LeftGridText.Visibility = Visibility.Hidden;
			LeftGridOutsideRoot.Visibility = Visibility.Visible;
			// A negative left margin equal to its own width places the outside marker entirely
			// left of the surface edge.
			LeftGridOutsideRoot.Margin = new Thickness(-LeftGridOutsideRoot.Width, vCenterY - margin, 0, 0);
			LeftGridOutsideText.Visibility = Visibility.Visible;
			LeftGridOutsideText.Text = LeftGridText.Text;
		}
		else
		{
			LeftGridText.Visibility = Visibility.Visible;
			LeftGridOutsideRoot.Visibility = Visibility.Hidden;
		}

		// Top
		TopGridText.Text = Math.Round(top).ToString();
		TopGridRoot.Height = topValue;
		TopGridRoot.Margin = new Thickness(hCenterX - margin, 0, 0, 0);
		if (topValue < minMargin)
		{
			TopGridText.Visibility = Visibility.Hidden;
			TopGridOutsideRoot.Visibility = Visibility.Visible;
			// Moved up by its own height so that it sits above the surface's top edge.
			TopGridOutsideRoot.Margin = new Thickness(hCenterX - margin, -TopGridOutsideRoot.Height, 0, 0);
			TopGridOutsideText.Visibility = Visibility.Visible;
			TopGridOutsideText.Text = TopGridText.Text;
		}
		else
		{
			TopGridText.Visibility = Visibility.Visible;
			TopGridOutsideRoot.Visibility = Visibility.Hidden;
		}

		// Right
		RightGridText.Text = Math.Round(ContainingSurface.ActualWidth - controlsRect.Width - left).ToString();
		RightGridRoot.Width = rightValue;
		// The right strip starts at the group's scaled right edge and runs to the container edge.
		RightGridRoot.Margin = new Thickness(scaledX2, vCenterY - margin, 0, 0);
		if (rightValue < minMargin)
		{
			RightGridText.Visibility = Visibility.Hidden;
			RightGridOutsideRoot.Visibility = Visibility.Visible;
			// Starts at the scaled container width, so the marker sits past the surface's right
			// edge.
			RightGridOutsideRoot.Margin = new Thickness(containerWidth, vCenterY - margin, -RightGridOutsideRoot.Width, 0);
			RightGridOutsideText.Visibility = Visibility.Visible;
			RightGridOutsideText.Text = RightGridText.Text;
		}
		else
		{
			RightGridText.Visibility = Visibility.Visible;
			RightGridOutsideRoot.Visibility = Visibility.Hidden;
		}

		// Bottom
		BottomGridText.Text = Math.Round(ContainingSurface.ActualHeight - controlsRect.Height - top).ToString();
		BottomGridRoot.Height = bottomValue;
		BottomGridRoot.Margin = new Thickness(hCenterX - margin, scaledY2, 0, 0);
		if (bottomValue < minMargin)
		{
			BottomGridText.Visibility = Visibility.Hidden;
			BottomGridOutsideRoot.Visibility = Visibility.Visible;
			// Starts at the scaled container height, so the marker sits below the surface's bottom
			// edge.
			BottomGridOutsideRoot.Margin = new Thickness(hCenterX - margin, containerHeight, 0, -BottomGridOutsideRoot.Height);
			BottomGridOutsideText.Visibility = Visibility.Visible;
			BottomGridOutsideText.Text = BottomGridText.Text;
		}
		else
		{
			BottomGridText.Visibility = Visibility.Visible;
			BottomGridOutsideRoot.Visibility = Visibility.Hidden;
		}
	}
}
