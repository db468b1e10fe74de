/*
 * Draws temporary spacing guides over a group of designer controls: thin lines, shaded margin
 * strips and a position readout, all placed on the template's LayoutRoot grid. Derived chromes
 * override one of the Update methods and call the Add helpers to show guides. Each guide is
 * created the first time its Add method runs, kept in a property and then only repositioned on
 * later calls. RemoveVisual takes a guide off the grid and nulls its property, so the next Add
 * builds a new one. InitializeTemplate must have found a Grid named LayoutRoot before any Add
 * runs. Context carries one pass's measurements and removal flags.
 */
using Obdenix.Designer.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Obdenix.Designer.Controls
{
	/// <summary>
	/// Abstract base that owns the guide elements and their lifetimes; it holds no layout logic of
	/// its own beyond placing each guide from the values it is given.
	/// </summary>
	internal abstract class DistanceGroupChrome : DesignerGroupChrome
	{
		static DistanceGroupChrome()
		{
			// Points the default style key at this type so the theme's template for it is applied,
			// which supplies the LayoutRoot part.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DistanceGroupChrome), new FrameworkPropertyMetadata(typeof(DistanceGroupChrome)));
		}
		/// <summary>
		/// The controls go to the base chrome; the two baseline collections are only stored here
		/// for derived classes.
		/// </summary>
		public DistanceGroupChrome(DesignerControl[] controls, BaselineCollection baselinesX, BaselineCollection baselinesY) : base(controls)
		{
			this.BaselinesX = baselinesX;
			this.BaselinesY = baselinesY;
		}
		/// <summary>
		/// Set by the constructor; no member of this class reads either baseline collection.
		/// </summary>
		protected BaselineCollection BaselinesX
		{
			get;
			set;
		}
		protected BaselineCollection BaselinesY
		{
			get;
			set;
		}
		/// <summary>
		/// Parent grid of every guide. It stays null until InitializeTemplate runs, and stays null
		/// if the template has no Grid named LayoutRoot. Every Add method and RemoveVisual then
		/// throws NullReferenceException.
		/// </summary>
		protected Grid LayoutRoot
		{
			get;
			set;
		}
		/// <summary>
		/// Null whenever the readout is not on screen; AddPositionBox creates it and RemoveVisuals
		/// clears it.
		/// </summary>
		protected PositionBox PositionBox
		{
			get;
			set;
		}
		/// <summary>
		/// Each line property is null while that line is absent; a non-null value is always a child
		/// of LayoutRoot.
		/// </summary>
		protected Line GroupLineLeft
		{
			get;
			set;
		}
		protected Line GroupLineTop
		{
			get;
			set;
		}
		protected Line GroupLineRight
		{
			get;
			set;
		}
		protected Line GroupLineBottom
		{
			get;
			set;
		}
		protected Line GroupLineCenterX
		{
			get;
			set;
		}
		protected Line GroupLineCenterY
		{
			get;
			set;
		}
		/// <summary>
		/// Shaded strips that show the gap between the group and nearby items, sized by
		/// Context.Distance.
		/// </summary>
		protected Border GroupMarginLeft
		{
			get;
			set;
		}
		protected Border GroupMarginTop
		{
			get;
			set;
		}
		protected Border GroupMarginRight
		{
			get;
			set;
		}
		protected Border GroupMarginBottom
		{
			get;
			set;
		}
		/// <summary>
		/// Shaded strips along the edges of the whole surface, sized from Context.MarginWidth and
		/// the surface size.
		/// </summary>
		protected Border SurfaceMarginLeft
		{
			get;
			set;
		}
		protected Border SurfaceMarginTop
		{
			get;
			set;
		}
		protected Border SurfaceMarginRight
		{
			get;
			set;
		}
		protected Border SurfaceMarginBottom
		{
			get;
			set;
		}
		protected override void InitializeTemplate()
		{
			base.InitializeTemplate();
			// The as cast leaves LayoutRoot null instead of throwing when the part is missing or
			// is not a Grid.
			this.LayoutRoot = base.GetTemplateChild("LayoutRoot") as Grid;
		}
		/// <summary>
		/// Returns true only when exactly Control or exactly Shift is held. Modifiers is a flag
		/// set, so Control plus Shift, or either with Alt, is not equal to either value and gives
		/// false. On true it also clears every guide as a side effect.
		/// </summary>
		protected virtual bool IgnoreDistanceSupport()
		{
			if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
			{
				this.RemoveVisuals();
				return true;
			}
			return false;
		}
		/// <summary>
		/// The default throws; a derived chrome overrides whichever overload it supports. The ref
		/// parameters let an override change the proposed position in place.
		/// </summary>
		public virtual void Update(ref double x, ref double y)
		{
			throw new NotSupportedException();
		}
		/// <summary>
		/// Resize form: direction says which edge moves, and all four ref values may be adjusted by
		/// an override. The default throws.
		/// </summary>
		public virtual void Update(Direction direction, ref double x, ref double y, ref double width, ref double height)
		{
			throw new NotSupportedException();
		}
		/// <summary>
		/// Idempotent; a second call leaves the existing box in place.
		/// </summary>
		protected void AddPositionBox()
		{
			if (this.PositionBox == null)
			{
				this.PositionBox = new PositionBox();
				this.LayoutRoot.Children.Add(this.PositionBox);
			}
		}
		protected void SetPosition(string text)
		{
			// Does nothing while no box exists; null text is shown as an empty string.
			this.PositionBox?.Update(text ?? string.Empty);
		}
		/// <summary>
		/// Takes down all fifteen guides: the readout, six lines, four group margins and four
		/// surface margins. Guides that are already null are skipped, so repeated calls are
		/// harmless.
		/// </summary>
		protected void RemoveVisuals()
		{
			this.RemoveVisual<DistanceGroupChrome, PositionBox>(this, c => c.PositionBox);
			this.RemoveVisual<DistanceGroupChrome, Line>(this, c => c.GroupLineLeft);
			this.RemoveVisual<DistanceGroupChrome, Line>(this, c => c.GroupLineTop);
			this.RemoveVisual<DistanceGroupChrome, Line>(this, c => c.GroupLineRight);
			this.RemoveVisual<DistanceGroupChrome, Line>(this, c => c.GroupLineBottom);
			this.RemoveVisual<DistanceGroupChrome, Line>(this, c => c.GroupLineCenterX);
			this.RemoveVisual<DistanceGroupChrome, Line>(this, c => c.GroupLineCenterY);
			this.RemoveVisual<DistanceGroupChrome, Border>(this, c => c.GroupMarginLeft);
			this.RemoveVisual<DistanceGroupChrome, Border>(this, c => c.GroupMarginTop);
			this.RemoveVisual<DistanceGroupChrome, Border>(this, c => c.GroupMarginRight);
			this.RemoveVisual<DistanceGroupChrome, Border>(this, c => c.GroupMarginBottom);
			this.RemoveVisual<DistanceGroupChrome, Border>(this, c => c.SurfaceMarginLeft);
			this.RemoveVisual<DistanceGroupChrome, Border>(this, c => c.SurfaceMarginTop);
			this.RemoveVisual<DistanceGroupChrome, Border>(this, c => c.SurfaceMarginRight);
			this.RemoveVisual<DistanceGroupChrome, Border>(this, c => c.SurfaceMarginBottom);
		}
		/// <summary>
		/// Reads the property named by the lambda through reflection. The lambda body must be a
		/// plain property access such as c =&gt; c.GroupLineTop. Any other shape fails the
		/// MemberExpression or PropertyInfo cast. A null expression or a null current value does
		/// nothing.
		/// </summary>
		protected void RemoveVisual<T, TProperty>(T target, Expression<Func<T, TProperty>> expression) where T : DistanceGroupChrome
			where TProperty : UIElement
		{
			if (expression != null)
			{
				PropertyInfo propertyInfo = (PropertyInfo)((MemberExpression)expression.Body).Member;
				UIElement element = (UIElement)propertyInfo.GetValue(target);
				if (element != null)
				{
					this.LayoutRoot.Children.Remove(element);
					// Nulling the property after removal keeps the rule that a non-null guide is
					// on the grid, so the next Add call builds a fresh element.
					propertyInfo.SetValue(target, null, null);
				}
			}
		}
		/// <summary>
		/// Removes the guide only when condition is true, so a pass can decide per guide whether it
		/// disappears.
		/// </summary>
		protected void RemoveVisual<T, TProperty>(T target, Expression<Func<T, TProperty>> expression, bool condition) where T : DistanceGroupChrome where TProperty : UIElement
		{
			if (condition)
			{
				this.RemoveVisual(target, expression);
			}
		}
		/// <summary>
		/// Strip MarginWidth wide by SurfaceHeight tall, docked to the grid's left edge and centred
		/// vertically. Size and alignment are applied on every call, so an existing strip follows
		/// surface resizes. For example, MarginWidth 10 and SurfaceHeight 600 give a 10 by 600
		/// strip on the left edge.
		/// </summary>
		protected void AddSurfaceMarginLeft(Context context)
		{
			if (this.SurfaceMarginLeft == null)
			{
				this.SurfaceMarginLeft = new Border
				{
					Opacity = DistanceChrome.MarginOpacity,
					Background = DistanceChrome.MarginBrush,
					SnapsToDevicePixels = true
				};
				this.LayoutRoot.Children.Add(this.SurfaceMarginLeft);
			}
			this.SurfaceMarginLeft.Width = context.MarginWidth;
			this.SurfaceMarginLeft.Height = context.SurfaceHeight;
			this.SurfaceMarginLeft.VerticalAlignment = VerticalAlignment.Center;
			this.SurfaceMarginLeft.HorizontalAlignment = HorizontalAlignment.Left;
		}
		/// <summary>
		/// Counterpart of the left strip: SurfaceWidth wide, MarginWidth tall, docked to the top
		/// and centred horizontally.
		/// </summary>
		protected void AddSurfaceMarginTop(Context context)
		{
			if (this.SurfaceMarginTop == null)
			{
				this.SurfaceMarginTop = new Border
				{
					Opacity = DistanceChrome.MarginOpacity,
					Background = DistanceChrome.MarginBrush,
					SnapsToDevicePixels = true
				};
				this.LayoutRoot.Children.Add(this.SurfaceMarginTop);
			}
			this.SurfaceMarginTop.Width = context.SurfaceWidth;
			this.SurfaceMarginTop.Height = context.MarginWidth;
			this.SurfaceMarginTop.VerticalAlignment = VerticalAlignment.Top;
			this.SurfaceMarginTop.HorizontalAlignment = HorizontalAlignment.Center;
		}
		/// <summary>
		/// Mirror of the left strip, docked to the grid's right edge.
		/// </summary>
		protected void AddSurfaceMarginRight(Context context)
		{
			if (this.SurfaceMarginRight == null)
			{
				this.SurfaceMarginRight = new Border
				{
					Opacity = DistanceChrome.MarginOpacity,
					Background = DistanceChrome.MarginBrush,
					SnapsToDevicePixels = true
				};
				this.LayoutRoot.Children.Add(this.SurfaceMarginRight);
			}
			this.SurfaceMarginRight.Width = context.MarginWidth;
			this.SurfaceMarginRight.Height = context.SurfaceHeight;
			this.SurfaceMarginRight.VerticalAlignment = VerticalAlignment.Center;
			this.SurfaceMarginRight.HorizontalAlignment = HorizontalAlignment.Right;
		}
		/// <summary>
		/// Mirror of the top strip, docked to the bottom edge.
		/// </summary>
		protected void AddSurfaceMarginBottom(Context context)
		{
			if (this.SurfaceMarginBottom == null)
			{
				this.SurfaceMarginBottom = new Border
				{
					Opacity = DistanceChrome.MarginOpacity,
					Background = DistanceChrome.MarginBrush,
					SnapsToDevicePixels = true
				};
				this.LayoutRoot.Children.Add(this.SurfaceMarginBottom);
			}
			this.SurfaceMarginBottom.Width = context.SurfaceWidth;
			this.SurfaceMarginBottom.Height = context.MarginWidth;
			this.SurfaceMarginBottom.VerticalAlignment = VerticalAlignment.Bottom;
			this.SurfaceMarginBottom.HorizontalAlignment = HorizontalAlignment.Center;
		}
		/// <summary>
		/// Vertical line at x that runs from the highest top to the lowest bottom among the items'
		/// scaled bounds and the group's bounds. For example, an item spanning 40 to 90 and a group
		/// spanning 100 to 150 give a line from 40 to 150.
		/// </summary>
		protected void AddGroupLineLeft(Context context, BaselineItem[] items, double x)
		{
			double top = double.MaxValue;
			double bottom = double.MinValue;
			// The group bounds are always included, so the loop runs at least once even when items
			// is empty, and top and bottom never stay at their sentinel values. Union also drops
			// bounds that compare equal. A null items array throws ArgumentNullException.
			foreach (Bounds bounds in Enumerable.Union(Enumerable.Select(items, (BaselineItem i) => i.Bounds), new Bounds[] { context.GroupBounds }))
			{
				Rect rect = bounds.ScaledValue;
				if (rect.Top < top)
				{
					top = rect.Top;
				}
				if (rect.Bottom > bottom)
				{
					bottom = rect.Bottom;
				}
			}
			if (this.GroupLineLeft == null)
			{
				this.GroupLineLeft = new Line
				{
					Opacity = DistanceChrome.LineOpacity,
					Stroke = DistanceChrome.LineBrush,
					StrokeThickness = DistanceChrome.LineThickness,
					SnapsToDevicePixels = true
				};
				this.LayoutRoot.Children.Add(this.GroupLineLeft);
			}
			this.GroupLineLeft.Y1 = top;
			this.GroupLineLeft.Y2 = bottom;
			// Equal X values make the line vertical; only its extent changes between calls.
			this.GroupLineLeft.X1 = (this.GroupLineLeft.X2 = x);
		}
		/// <summary>
		/// Horizontal line at y that runs from the leftmost to the rightmost edge of the items and
		/// the group, found the same way as the vertical extent of the left line.
		/// </summary>
		protected void AddGroupLineTop(Context context, BaselineItem[] items, double y)
		{
			double left = double.MaxValue;
			double right = double.MinValue;
			foreach (Bounds bounds in Enumerable.Union(Enumerable.Select(items, (BaselineItem i) => i.Bounds), new Bounds[] { context.GroupBounds }))
			{
				Rect rect = bounds.ScaledValue;
				if (rect.Left < left)
				{
					left = rect.Left;
				}
				if (rect.Right > right)
				{
					right = rect.Right;
				}
			}
			if (this.GroupLineTop == null)
			{
				this.GroupLineTop = new Line
				{
					Opacity = DistanceChrome.LineOpacity,
					Stroke = DistanceChrome.LineBrush,
					StrokeThickness = DistanceChrome.LineThickness,
					SnapsToDevicePixels = true
				};
				this.LayoutRoot.Children.Add(this.GroupLineTop);
			}
			this.GroupLineTop.X1 = left;
			this.GroupLineTop.X2 = right;
			this.GroupLineTop.Y1 = (this.GroupLineTop.Y2 = y);
		}
		/// <summary>
		/// Same vertical span as the left line, kept in its own element so both can be shown at
		/// once.
		/// </summary>
		protected void AddGroupLineRight(Context context, BaselineItem[] items, double x)
		{
			double top = double.MaxValue;
			double bottom = double.MinValue;
			foreach (Bounds bounds in Enumerable.Union(Enumerable.Select(items, (BaselineItem i) => i.Bounds), new Bounds[] { context.GroupBounds }))
			{
				Rect rect = bounds.ScaledValue;
				if (rect.Top < top)
				{
					top = rect.Top;
				}
				if (rect.Bottom > bottom)
				{
					bottom = rect.Bottom;
				}
			}
			if (this.GroupLineRight == null)
			{
				this.GroupLineRight = new Line
				{
					Opacity = DistanceChrome.LineOpacity,
					Stroke = DistanceChrome.LineBrush,
					StrokeThickness = DistanceChrome.LineThickness,
					SnapsToDevicePixels = true
				};
				this.LayoutRoot.Children.Add(this.GroupLineRight);
			}
			this.GroupLineRight.Y1 = top;
			this.GroupLineRight.Y2 = bottom;
			this.GroupLineRight.X1 = (this.GroupLineRight.X2 = x);
		}
		/// <summary>
		/// Same horizontal span as the top line, in its own element.
		/// </summary>
		protected void AddGroupLineBottom(Context context, BaselineItem[] items, double y)
		{
			double left = double.MaxValue;
			double right = double.MinValue;
			foreach (Bounds bounds in Enumerable.Union(Enumerable.Select(items, (BaselineItem i) => i.Bounds), new Bounds[] { context.GroupBounds }))
			{
				Rect rect = bounds.ScaledValue;
				if (rect.Left < left)
				{
					left = rect.Left;
				}
				if (rect.Right > right)
				{
					right = rect.Right;
				}
			}
			if (this.GroupLineBottom == null)
			{
				this.GroupLineBottom = new Line
				{
					Opacity = DistanceChrome.LineOpacity,
					Stroke = DistanceChrome.LineBrush,
					StrokeThickness = DistanceChrome.LineThickness,
					SnapsToDevicePixels = true
				};
				this.LayoutRoot.Children.Add(this.GroupLineBottom);
			}
			this.GroupLineBottom.X1 = left;
			this.GroupLineBottom.X2 = right;
			this.GroupLineBottom.Y1 = (this.GroupLineBottom.Y2 = y);
		}
		/// <summary>
		/// Despite the Y in its name this is a horizontal line, drawn at height y across the
		/// combined horizontal extent.
		/// </summary>
		protected void AddGroupLineCenterY(Context context, BaselineItem[] items, double y)
		{
			double left = double.MaxValue;
			double right = double.MinValue;
			foreach (Bounds bounds in Enumerable.Union(Enumerable.Select(items, (BaselineItem i) => i.Bounds), new Bounds[] { context.GroupBounds }))
			{
				Rect rect = bounds.ScaledValue;
				if (rect.Left < left)
				{
					left = rect.Left;
				}
				if (rect.Right > right)
				{
					right = rect.Right;
				}
			}
			if (this.GroupLineCenterY == null)
			{
				this.GroupLineCenterY = new Line
				{
					Opacity = DistanceChrome.LineOpacity,
					Stroke = DistanceChrome.LineBrush,
					StrokeThickness = DistanceChrome.LineThickness,
					SnapsToDevicePixels = true
				};
				this.LayoutRoot.Children.Add(this.GroupLineCenterY);
			}
			this.GroupLineCenterY.X1 = left;
			this.GroupLineCenterY.X2 = right;
			this.GroupLineCenterY.Y1 = (this.GroupLineCenterY.Y2 = y);
		}
		/// <summary>
		/// Vertical line at x across the combined vertical extent; the X names the coordinate it is
		/// fixed on.
		/// </summary>
		protected void AddGroupLineCenterX(Context context, BaselineItem[] items, double x)
		{
			double top = double.MaxValue;
			double bottom = double.MinValue;
			foreach (Bounds bounds in Enumerable.Union(Enumerable.Select(items, (BaselineItem i) => i.Bounds), new Bounds[] { context.GroupBounds }))
			{
				Rect rect = bounds.ScaledValue;
				if (rect.Top < top)
				{
					top = rect.Top;
				}
				if (rect.Bottom > bottom)
				{
					bottom = rect.Bottom;
				}
			}
			if (this.GroupLineCenterX == null)
			{
				this.GroupLineCenterX = new Line
				{
					Opacity = DistanceChrome.LineOpacity,
					Stroke = DistanceChrome.LineBrush,
					StrokeThickness = DistanceChrome.LineThickness,
					SnapsToDevicePixels = true
				};
				this.LayoutRoot.Children.Add(this.GroupLineCenterX);
			}
			this.GroupLineCenterX.Y1 = top;
			this.GroupLineCenterX.Y2 = bottom;
			this.GroupLineCenterX.X1 = (this.GroupLineCenterX.X2 = x);
		}
		/// <summary>
		/// Shaded strip Distance wide whose right edge sits at x, covering the combined vertical
		/// extent. Top and Left alignment make the margin's left and top values absolute offsets in
		/// the grid. For example, x 200, Distance 16, top 40 and bottom 150 give an offset of (184,
		/// 40) and a size of 16 by 111.
		/// </summary>
		protected void AddGroupMarginLeft(Context context, BaselineItem[] items, double x)
		{
			double top = double.MaxValue;
			double bottom = double.MinValue;
			foreach (Bounds bounds in Enumerable.Union(Enumerable.Select(items, (BaselineItem i) => i.Bounds), new Bounds[] { context.GroupBounds }))
			{
				Rect rect = bounds.ScaledValue;
				if (rect.Top < top)
				{
					top = rect.Top;
				}
				if (rect.Bottom > bottom)
				{
					bottom = rect.Bottom;
				}
			}
			if (this.GroupMarginLeft == null)
			{
				this.GroupMarginLeft = new Border
				{
					Opacity = DistanceChrome.MarginOpacity,
					Background = DistanceChrome.MarginBrush,
					SnapsToDevicePixels = true
				};
				this.LayoutRoot.Children.Add(this.GroupMarginLeft);
			}
			this.GroupMarginLeft.Margin = new Thickness(x - context.Distance, top, 0.0, 0.0);
			this.GroupMarginLeft.Width = context.Distance;
			// The added 1 makes the height include both end rows; 150 - 40 + 1 = 111. A negative
			// Distance would make the Width setter throw, so Distance must not be negative.
			this.GroupMarginLeft.Height = bottom - top + 1.0;
			this.GroupMarginLeft.VerticalAlignment = VerticalAlignment.Top;
			this.GroupMarginLeft.HorizontalAlignment = HorizontalAlignment.Left;
		}
		/// <summary>
		/// Strip Distance tall whose bottom edge sits at y, covering the combined horizontal extent
		/// with the same inclusive plus one width.
		/// </summary>
		protected void AddGroupMarginTop(Context context, BaselineItem[] items, double y)
		{
			double left = double.MaxValue;
			double right = double.MinValue;
			foreach (Bounds bounds in Enumerable.Union(Enumerable.Select(items, (BaselineItem i) => i.Bounds), new Bounds[] { context.GroupBounds }))
			{
				Rect rect = bounds.ScaledValue;
				if (rect.Left < left)
				{
					left = rect.Left;
				}
				if (rect.Right > right)
				{
					right = rect.Right;
				}
			}
			if (this.GroupMarginTop == null)
			{
				this.GroupMarginTop = new Border
				{
					Opacity = DistanceChrome.MarginOpacity,
					Background = DistanceChrome.MarginBrush,
					SnapsToDevicePixels = true
				};
				this.LayoutRoot.Children.Add(this.GroupMarginTop);
			}
			this.GroupMarginTop.Margin = new Thickness(left, y - context.Distance, 0.0, 0.0);
			this.GroupMarginTop.Width = right - left + 1.0;
			this.GroupMarginTop.Height = context.Distance;
			this.GroupMarginTop.VerticalAlignment = VerticalAlignment.Top;
			this.GroupMarginTop.HorizontalAlignment = HorizontalAlignment.Left;
		}
		/// <summary>
		/// Strip Distance wide that starts at x and extends to the right, the opposite side of x
		/// from the left margin.
		/// </summary>
		protected void AddGroupMarginRight(Context context, BaselineItem[] items, double x)
		{
			double top = double.MaxValue;
			double bottom = double.MinValue;
			foreach (Bounds bounds in Enumerable.Union(Enumerable.Select(items, (BaselineItem i) => i.Bounds), new Bounds[] { context.GroupBounds }))
			{
				Rect rect = bounds.ScaledValue;
				if (rect.Top < top)
				{
					top = rect.Top;
				}
				if (rect.Bottom > bottom)
				{
					bottom = rect.Bottom;
				}
			}
			if (this.GroupMarginRight == null)
			{
				this.GroupMarginRight = new Border
				{
					Opacity = DistanceChrome.MarginOpacity,
					Background = DistanceChrome.MarginBrush,
					SnapsToDevicePixels = true
				};
				this.LayoutRoot.Children.Add(this.GroupMarginRight);
			}
			this.GroupMarginRight.Margin = new Thickness(x, top, 0.0, 0.0);
			this.GroupMarginRight.Width = context.Distance;
			this.GroupMarginRight.Height = bottom - top + 1.0;
			this.GroupMarginRight.VerticalAlignment = VerticalAlignment.Top;
			this.GroupMarginRight.HorizontalAlignment = HorizontalAlignment.Left;
		}
		/// <summary>
		/// Strip Distance tall that starts at y and extends downward.
		/// </summary>
		protected void AddGroupMarginBottom(Context context, BaselineItem[] items, double y)
		{
			double left = double.MaxValue;
			double right = double.MinValue;
			foreach (Bounds bounds in Enumerable.Union(Enumerable.Select(items, (BaselineItem i) => i.Bounds), new Bounds[] { context.GroupBounds }))
			{
				Rect rect = bounds.ScaledValue;
				if (rect.Left < left)
				{
					left = rect.Left;
				}
				if (rect.Right > right)
				{
					right = rect.Right;
				}
			}
			if (this.GroupMarginBottom == null)
			{
				this.GroupMarginBottom = new Border
				{
					Opacity = DistanceChrome.MarginOpacity,
					Background = DistanceChrome.MarginBrush,
					SnapsToDevicePixels = true
				};
				this.LayoutRoot.Children.Add(this.GroupMarginBottom);
			}
			this.GroupMarginBottom.Margin = new Thickness(left, y, 0.0, 0.0);
			this.GroupMarginBottom.Width = right - left + 1.0;
			this.GroupMarginBottom.Height = context.Distance;
			this.GroupMarginBottom.VerticalAlignment = VerticalAlignment.Top;
			this.GroupMarginBottom.HorizontalAlignment = HorizontalAlignment.Left;
		}
		/// <summary>
		/// Edge or centre kinds; no member of this class reads them.
		/// </summary>
		protected enum MatchTypes
		{
			None,
			Top,
			Bottom,
			Left,
			Right,
			Center
		}
		/// <summary>
		/// Values for one guide pass. The Add helpers read GroupBounds as the span they always
		/// include, Distance for group strips, and MarginWidth with the surface size for surface
		/// strips. This class reads none of the other properties.
		/// </summary>
		protected class Context
		{
			public double ContentScale
			{
				get;
				set;
			}
			public Rect GroupRect
			{
				get;
				set;
			}
			public Bounds GroupBounds
			{
				get;
				set;
			}
			public double GroupWidth
			{
				get;
				set;
			}
			public double GroupHeight
			{
				get;
				set;
			}
			public double SurfaceWidth
			{
				get;
				set;
			}
			public double SurfaceHeight
			{
				get;
				set;
			}
			public double Left
			{
				get;
				set;
			}
			public double Top
			{
				get;
				set;
			}
			public double Right
			{
				get;
				set;
			}
			public double Bottom
			{
				get;
				set;
			}
			public double CenterX
			{
				get;
				set;
			}
			public double CenterY
			{
				get;
				set;
			}
			public double Distance
			{
				get;
				set;
			}
			public double MarginWidth
			{
				get;
				set;
			}
			/// <summary>
			/// The A and B removal flags and the two centre flags are read by no method in this
			/// class.
			/// </summary>
			public bool RemoveGroupLineA
			{
				get;
				set;
			}
			public bool RemoveGroupMarginA
			{
				get;
				set;
			}
			public bool RemoveSurfaceMarginA
			{
				get;
				set;
			}
			public bool RemoveGroupLineB
			{
				get;
				set;
			}
			public bool RemoveGroupMarginB
			{
				get;
				set;
			}
			public bool RemoveSurfaceMarginB
			{
				get;
				set;
			}
			public bool RemoveGroupLineCenterX
			{
				get;
				set;
			}
			public bool RemoveGroupLineCenterY
			{
				get;
				set;
			}
			/// <summary>
			/// Sets all eight removal flags to true and leaves every measurement unchanged.
			/// </summary>
			public void ResetRemovalFlags()
			{
				this.RemoveGroupLineA = true;
				this.RemoveGroupMarginA = true;
				this.RemoveSurfaceMarginA = true;
				this.RemoveGroupLineB = true;
				this.RemoveGroupMarginB = true;
				this.RemoveSurfaceMarginB = true;
				this.RemoveGroupLineCenterX = true;
				this.RemoveGroupLineCenterY = true;
			}
		}
	}
}
