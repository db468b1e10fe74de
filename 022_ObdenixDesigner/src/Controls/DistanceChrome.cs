/*
 * Draws the alignment guides, spacing bands and position readout that a designer shows around a
 * control while it is being placed or sized. It is a WPF chrome whose template must supply a Grid
 * named LayoutRoot; every visual is added to and removed from that grid. The two Update overloads
 * are virtual and throw NotSupportedException here, so a derived chrome has to override whichever
 * one it is called through. Measurements for one pass travel in a Context, and the Add helpers
 * create each Line or Border on first use and only reposition it afterwards. A visual's property
 * being null means it is not in the grid, and RemoveVisual keeps that true by nulling the property
 * as it detaches the element.
 */
using Obdenix.Designer.Core;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Obdenix.Designer.Controls { 

  internal abstract class DistanceChrome : DesignerChrome {

    /// <summary>
    /// Runs once per type, so every instance shares these brushes and numbers. Lines and margin
    /// bands use the same colour and differ only in opacity, with bands at 0.3 so content under
    /// them stays visible. The DefaultStyleKey override makes WPF look up the default style, and
    /// with it the template holding LayoutRoot, by the DistanceChrome type, and derived types
    /// inherit that key unless they override it again.
    /// </summary>
    static DistanceChrome() {
      DistanceChrome.LineBrush = new SolidColorBrush(Colors.DarkGoldenrod);
      DistanceChrome.LineOpacity = 1d;
      DistanceChrome.LineThickness = 2d;
      DistanceChrome.MarginBrush = new SolidColorBrush(Colors.DarkGoldenrod);
      DistanceChrome.MarginOpacity = 0.3;
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DistanceChrome), new FrameworkPropertyMetadata(typeof(DistanceChrome)));
    }

    /// <summary>
    /// Get-only static properties, assigned only in the static constructor; one brush object is set
    /// on every line that is created.
    /// </summary>
    public static Brush LineBrush {
      get;
    }

    public static double LineOpacity {
      get;
    }

    public static double LineThickness {
      get;
    }

    public static Brush MarginBrush {
      get;
    }

    public static double MarginOpacity {
      get;
    }

    /// <summary>
    /// Stored from the constructor; nothing in this class reads them, so they exist for derived
    /// chromes.
    /// </summary>
    protected BaselineCollection BaselinesX { get; set; }

    protected BaselineCollection BaselinesY { get; set; }

    /// <summary>
    /// Null until InitializeTemplate runs; every Add helper and RemoveVisual dereferences it, so
    /// none of them may be called before the template is applied.
    /// </summary>
    protected Grid LayoutRoot { get; set; }

    /// <summary>
    /// Created by AddPositionBox and cleared by RemoveVisuals; SetPosition does nothing while it is
    /// null.
    /// </summary>
    protected PositionBox PositionBox { get; set; }

    /// <summary>
    /// Guide lines are placed by X1/Y1/X2/Y2 coordinates inside LayoutRoot, and each is null
    /// whenever it is not shown.
    /// </summary>
    protected Line ControlLineLeft { get; set; }

    protected Line ControlLineTop { get; set; }

    protected Line ControlLineRight { get; set; }

    protected Line ControlLineBottom { get; set; }

    protected Line ControlLineCenterX { get; set; }

    protected Line ControlLineCenterY { get; set; }

    /// <summary>
    /// Spacing bands next to the control, positioned by a top-left Margin offset inside LayoutRoot.
    /// </summary>
    protected Border ControlMarginLeft { get; set; }

    protected Border ControlMarginTop { get; set; }

    protected Border ControlMarginRight { get; set; }

    protected Border ControlMarginBottom { get; set; }

    /// <summary>
    /// Bands glued to the edges of LayoutRoot by alignment rather than by offsets.
    /// </summary>
    protected Border SurfaceMarginLeft { get; set; }

    protected Border SurfaceMarginTop { get; set; }

    protected Border SurfaceMarginRight { get; set; }

    protected Border SurfaceMarginBottom { get; set; }

    protected enum MatchTypes {
      None,
      Top,
      Bottom,
      Left,
      Right,
      Center
    }

    /// <summary>
    /// Per-pass measurements filled by the caller; the Add helpers here read only ControlBounds,
    /// Distance, MarginWidth, SurfaceWidth and SurfaceHeight.
    /// </summary>
    protected class Context {
      public double ContentScale { get; set; }

      public Rect ControlRect { get; set; }

      public Bounds ControlBounds { get; set; }

      public double ControlWidth { get; set; }

      public double ControlHeight { get; set; }

      public double SurfaceWidth { get; set; }

      public double SurfaceHeight { get; set; }

      public double Left { get; set; }

      public double Top { get; set; }

      public double Right { get; set; }

      public double Bottom { get; set; }

      public double CenterX { get; set; }

      public double CenterY { get; set; }

      public double Distance { get; set; }

      public double MarginWidth { get; set; }

      /// <summary>
      /// Removal flags are not read in this class; they fit the condition argument of the
      /// three-argument RemoveVisual.
      /// </summary>
      public bool RemoveControlLineA { get; set; }

      public bool RemoveControlMarginA { get; set; }

      public bool RemoveSurfaceMarginA { get; set; }

      public bool RemoveControlLineB { get; set; }

      public bool RemoveControlMarginB { get; set; }

      public bool RemoveSurfaceMarginB { get; set; }

      public bool RemoveControlLineCenterX { get; set; }

      public bool RemoveControlLineCenterY { get; set; }

      /// <summary>
      /// Sets all eight flags to true, so after a reset every visual counts as to be removed until
      /// the caller clears the flag for one it draws in this pass.
      /// </summary>
      public void ResetRemovalFlags() {
        this.RemoveControlLineA = true;
        this.RemoveControlMarginA = true;
        this.RemoveSurfaceMarginA = true;
        this.RemoveControlLineB = true;
        this.RemoveControlMarginB = true;
        this.RemoveSurfaceMarginB = true;
        this.RemoveControlLineCenterX = true;
        this.RemoveControlLineCenterY = true;
      }
    }

    /// <summary>
    /// Stores the two baseline collections and hands the control to the base chrome.
    /// </summary>
    public DistanceChrome(DesignerControl control, BaselineCollection baselinesX, BaselineCollection baselinesY) : base(control) {
      this.BaselinesX = baselinesX;
      this.BaselinesY = baselinesY;
    }

    protected override void InitializeTemplate() {
      base.InitializeTemplate();
      // The as-cast yields null when the template part is missing or is not a Grid, after which
      // the first Add helper throws a NullReferenceException.
      this.LayoutRoot = (base.GetTemplateChild("LayoutRoot") as Grid);
    }

    /// <summary>
    /// Keyboard.Modifiers is compared for equality, so only Control alone or Alt alone disables the
    /// guides; Ctrl+Alt or Ctrl+Shift returns false. When it returns true the visuals have already
    /// been cleared, and the caller can skip its distance work for that pass.
    /// </summary>
    protected virtual bool IgnoreDistanceSupport() {
      if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Alt) {
        this.RemoveVisuals();
        return true;
      }

      return false;
    }

    /// <summary>
    /// Base version throws; a derived chrome that handles moves must override it.
    /// </summary>
    public virtual void Update(ref double x, ref double y) {
      throw new System.NotSupportedException();
    }

    /// <summary>
    /// Base version throws; a derived chrome that handles resizing must override it.
    /// </summary>
    public virtual void Update(Direction direction, ref double x, ref double y, ref double width, ref double height) {
      throw new System.NotSupportedException();
    }

    /// <summary>
    /// Adds the box once; later calls leave the existing box in place.
    /// </summary>
    protected void AddPositionBox() {
      if (this.PositionBox == null) {
        this.PositionBox = new PositionBox();
        this.LayoutRoot.Children.Add(this.PositionBox);
      }
    }

    /// <summary>
    /// Does nothing until AddPositionBox has run, and null text is shown as an empty string.
    /// </summary>
    protected void SetPosition(string text) {
      this.PositionBox?.Update(text ?? string.Empty);
    }

    /// <summary>
    /// Detaches all fifteen visuals and nulls their properties, so the next Add call for any of
    /// them builds a fresh element.
    /// </summary>
    protected void RemoveVisuals() {
      this.RemoveVisual<DistanceChrome, PositionBox>(this, c => c.PositionBox);
      this.RemoveVisual<DistanceChrome, Line>(this, c => c.ControlLineLeft);
      this.RemoveVisual<DistanceChrome, Line>(this, c => c.ControlLineTop);
      this.RemoveVisual<DistanceChrome, Line>(this, c => c.ControlLineRight);
      this.RemoveVisual<DistanceChrome, Line>(this, c => c.ControlLineBottom);
      this.RemoveVisual<DistanceChrome, Line>(this, c => c.ControlLineCenterX);
      this.RemoveVisual<DistanceChrome, Line>(this, c => c.ControlLineCenterY);
      this.RemoveVisual<DistanceChrome, Border>(this, c => c.ControlMarginLeft);
      this.RemoveVisual<DistanceChrome, Border>(this, c => c.ControlMarginTop);
      this.RemoveVisual<DistanceChrome, Border>(this, c => c.ControlMarginRight);
      this.RemoveVisual<DistanceChrome, Border>(this, c => c.ControlMarginBottom);
      this.RemoveVisual<DistanceChrome, Border>(this, c => c.SurfaceMarginLeft);
      this.RemoveVisual<DistanceChrome, Border>(this, c => c.SurfaceMarginTop);
      this.RemoveVisual<DistanceChrome, Border>(this, c => c.SurfaceMarginRight);
      this.RemoveVisual<DistanceChrome, Border>(this, c => c.SurfaceMarginBottom);
    }

    /// <summary>
    /// The expression must be a plain property access such as c =&gt; c.ControlLineLeft; its body
    /// is cast to MemberExpression and the member to PropertyInfo, so a method call or a field
    /// access throws InvalidCastException. A null expression or a property that is already null
    /// does nothing. The element is removed from this chrome's LayoutRoot even though the property
    /// is read from target.
    /// </summary>
    protected void RemoveVisual<T, TProperty>(T target, System.Linq.Expressions.Expression<System.Func<T, TProperty>> expression) where T : DistanceChrome where TProperty : UIElement {
      if (expression != null) {
        System.Reflection.PropertyInfo info = (System.Reflection.PropertyInfo)((System.Linq.Expressions.MemberExpression)expression.Body).Member;
        UIElement element = (UIElement)info.GetValue(target);
        if (element != null) {
          this.LayoutRoot.Children.Remove(element);
          // Nulling the property keeps the null-means-not-shown rule, which the lazy creation in
          // every Add helper relies on.
          info.SetValue(target, null);
        }
      }
    }

    /// <summary>
    /// Lets a caller pass a Context removal flag directly as the condition instead of wrapping each
    /// call in an if.
    /// </summary>
    protected void RemoveVisual<T, TProperty>(T target, System.Linq.Expressions.Expression<System.Func<T, TProperty>> expression, bool condition) where T : DistanceChrome where TProperty : UIElement {
      if (condition) {
        this.RemoveVisual<T,TProperty>(target, expression);
      }
    }

    /// <summary>
    /// Band of MarginWidth along the left edge of LayoutRoot, as tall as the surface; for example
    /// MarginWidth 10 and SurfaceHeight 600 give a 10 by 600 strip.
    /// </summary>
    protected void AddSurfaceMarginLeft(Context context) {
      if (this.SurfaceMarginLeft == null) {
        this.SurfaceMarginLeft = new Border() { Opacity = DistanceChrome.MarginOpacity, Background = DistanceChrome.MarginBrush, SnapsToDevicePixels = true };
        this.LayoutRoot.Children.Add(this.SurfaceMarginLeft);
      }
      // Size and alignment are reapplied on every call, so a reused band follows the current
      // Context values.
      this.SurfaceMarginLeft.Width = context.MarginWidth;
      this.SurfaceMarginLeft.Height = context.SurfaceHeight;
      this.SurfaceMarginLeft.VerticalAlignment = VerticalAlignment.Center;
      this.SurfaceMarginLeft.HorizontalAlignment = HorizontalAlignment.Left;
    }

    /// <summary>
    /// Band of MarginWidth across the top edge, as wide as the surface and centred horizontally.
    /// </summary>
    protected void AddSurfaceMarginTop(Context context) {
      if (this.SurfaceMarginTop == null) {
        this.SurfaceMarginTop = new Border() { Opacity = DistanceChrome.MarginOpacity, Background = DistanceChrome.MarginBrush, SnapsToDevicePixels = true };
        this.LayoutRoot.Children.Add(this.SurfaceMarginTop);
      }
      this.SurfaceMarginTop.Width = context.SurfaceWidth;
      this.SurfaceMarginTop.Height = context.MarginWidth;
      this.SurfaceMarginTop.VerticalAlignment = VerticalAlignment.Top;
      this.SurfaceMarginTop.HorizontalAlignment = HorizontalAlignment.Center;
    }

    /// <summary>
    /// Mirror of the left band, aligned to the right edge.
    /// </summary>
    protected void AddSurfaceMarginRight(Context context) {
      if (this.SurfaceMarginRight == null) {
        this.SurfaceMarginRight = new Border() { Opacity = DistanceChrome.MarginOpacity, Background = DistanceChrome.MarginBrush, SnapsToDevicePixels = true };
        this.LayoutRoot.Children.Add(this.SurfaceMarginRight);
      }
      this.SurfaceMarginRight.Width = context.MarginWidth;
      this.SurfaceMarginRight.Height = context.SurfaceHeight;
      this.SurfaceMarginRight.VerticalAlignment = VerticalAlignment.Center;
      this.SurfaceMarginRight.HorizontalAlignment = HorizontalAlignment.Right;
    }

    /// <summary>
    /// Mirror of the top band, aligned to the bottom edge.
    /// </summary>
    protected void AddSurfaceMarginBottom(Context context) {
      if (this.SurfaceMarginBottom == null) {
        this.SurfaceMarginBottom = new Border() { Opacity = DistanceChrome.MarginOpacity, Background = DistanceChrome.MarginBrush, SnapsToDevicePixels = true };
        this.LayoutRoot.Children.Add(this.SurfaceMarginBottom);
      }
      this.SurfaceMarginBottom.Width = context.SurfaceWidth;
      this.SurfaceMarginBottom.Height = context.MarginWidth;
      this.SurfaceMarginBottom.VerticalAlignment = VerticalAlignment.Bottom;
      this.SurfaceMarginBottom.HorizontalAlignment = HorizontalAlignment.Center;
    }

    /// <summary>
    /// Vertical guide at x whose length covers the control and every matched item. The loop takes
    /// the smallest scaled Top and largest scaled Bottom over the items' bounds plus the control's;
    /// for example a control spanning 100 to 140 and one item spanning 20 to 60 give a line from 20
    /// to 140. With no items only the control sets the span, and a null items array makes Select
    /// throw ArgumentNullException.
    /// </summary>
    protected void AddControlLineLeft(Context context, BaselineItem[] items, double x) {
      double min = double.MaxValue;
      double max = double.MinValue;
      foreach (Bounds bounds in items.Select(i => i.Bounds).Union(new Bounds[] { context.ControlBounds })) {
        if (bounds.ScaledValue.Top < min) {
          min = bounds.ScaledValue.Top;
        }

        if (bounds.ScaledValue.Bottom > max) {
          max = bounds.ScaledValue.Bottom;
        }
      }

      // Created on first use and reused after that, so repeated updates only move one Line.
      if (this.ControlLineLeft == null) {
        this.ControlLineLeft = new Line() { Opacity = DistanceChrome.LineOpacity, Stroke = DistanceChrome.LineBrush, StrokeThickness = DistanceChrome.LineThickness, SnapsToDevicePixels = true };
        this.LayoutRoot.Children.Add(this.ControlLineLeft);
      }
      this.ControlLineLeft.Y1 = min;
      this.ControlLineLeft.Y2 = max;
      this.ControlLineLeft.X1 = this.ControlLineLeft.X2 = x;
    }

    /// <summary>
    /// Horizontal guide at y, running from the leftmost scaled Left to the rightmost scaled Right
    /// of the items and the control.
    /// </summary>
    protected void AddControlLineTop(Context context, BaselineItem[] items, double y) {
      double min = double.MaxValue;
      double max = double.MinValue;
      foreach (Bounds bounds in items.Select(i => i.Bounds).Union(new Bounds[] { context.ControlBounds })) {
        if (bounds.ScaledValue.Left < min) {
          min = bounds.ScaledValue.Left;
        }

        if (bounds.ScaledValue.Right > max) {
          max = bounds.ScaledValue.Right;
        }
      }

      if (this.ControlLineTop == null) {
        this.ControlLineTop = new Line() { Opacity = DistanceChrome.LineOpacity, Stroke = DistanceChrome.LineBrush, StrokeThickness = DistanceChrome.LineThickness, SnapsToDevicePixels = true };
        this.LayoutRoot.Children.Add(this.ControlLineTop);
      }
      this.ControlLineTop.X1 = min;
      this.ControlLineTop.X2 = max;
      this.ControlLineTop.Y1 = this.ControlLineTop.Y2 = y;
    }

    /// <summary>
    /// Same vertical span rule as the left guide, drawn at the x supplied for the right edge.
    /// </summary>
    protected void AddControlLineRight(Context context, BaselineItem[] items, double x) {
      double min = double.MaxValue;
      double max = double.MinValue;
      foreach (Bounds bounds in items.Select(i => i.Bounds).Union(new Bounds[] { context.ControlBounds })) {
        if (bounds.ScaledValue.Top < min) {
          min = bounds.ScaledValue.Top;
        }

        if (bounds.ScaledValue.Bottom > max) {
          max = bounds.ScaledValue.Bottom;
        }
      }

      if (this.ControlLineRight == null) {
        this.ControlLineRight = new Line() { Opacity = DistanceChrome.LineOpacity, Stroke = DistanceChrome.LineBrush, StrokeThickness = DistanceChrome.LineThickness, SnapsToDevicePixels = true };
        this.LayoutRoot.Children.Add(this.ControlLineRight);
      }
      this.ControlLineRight.Y1 = min;
      this.ControlLineRight.Y2 = max;
      this.ControlLineRight.X1 = this.ControlLineRight.X2 = x;
    }

    /// <summary>
    /// Same horizontal span rule as the top guide, drawn at the y supplied for the bottom edge.
    /// </summary>
    protected void AddControlLineBottom(Context context, BaselineItem[] items, double y) {
      double min = double.MaxValue;
      double max = double.MinValue;
      foreach (Bounds bounds in items.Select(i => i.Bounds).Union(new Bounds[] { context.ControlBounds })) {
        if (bounds.ScaledValue.Left < min) {
          min = bounds.ScaledValue.Left;
        }

        if (bounds.ScaledValue.Right > max) {
          max = bounds.ScaledValue.Right;
        }
      }

      if (this.ControlLineBottom == null) {
        this.ControlLineBottom = new Line() { Opacity = DistanceChrome.LineOpacity, Stroke = DistanceChrome.LineBrush, StrokeThickness = DistanceChrome.LineThickness, SnapsToDevicePixels = true };
        this.LayoutRoot.Children.Add(this.ControlLineBottom);
      }
      this.ControlLineBottom.X1 = min;
      this.ControlLineBottom.X2 = max;
      this.ControlLineBottom.Y1 = this.ControlLineBottom.Y2 = y;
    }

    /// <summary>
    /// Despite the name this is a horizontal line at y, spanning items and control from left to
    /// right.
    /// </summary>
    protected void AddControlLineCenterY(Context context, BaselineItem[] items, double y) {
      double min = double.MaxValue;
      double max = double.MinValue;
      foreach (Bounds bounds in items.Select(i => i.Bounds).Union(new Bounds[] { context.ControlBounds })) {
        if (bounds.ScaledValue.Left < min) {
          min = bounds.ScaledValue.Left;
        }

        if (bounds.ScaledValue.Right > max) {
          max = bounds.ScaledValue.Right;
        }
      }

      if (this.ControlLineCenterY == null) {
        this.ControlLineCenterY = new Line() { Opacity = DistanceChrome.LineOpacity, Stroke = DistanceChrome.LineBrush, StrokeThickness = DistanceChrome.LineThickness, SnapsToDevicePixels = true };
        this.LayoutRoot.Children.Add(this.ControlLineCenterY);
      }
      this.ControlLineCenterY.X1 = min;
      this.ControlLineCenterY.X2 = max;
      this.ControlLineCenterY.Y1 = this.ControlLineCenterY.Y2 = y;
    }

    /// <summary>
    /// Despite the name this is a vertical line at x, spanning items and control from top to
    /// bottom.
    /// </summary>
    protected void AddControlLineCenterX(Context context, BaselineItem[] items, double x) {
      double min = double.MaxValue;
      double max = double.MinValue;
      foreach (Bounds bounds in items.Select(i => i.Bounds).Union(new Bounds[] { context.ControlBounds })) {
        if (bounds.ScaledValue.Top < min) {
          min = bounds.ScaledValue.Top;
        }

        if (bounds.ScaledValue.Bottom > max) {
          max = bounds.ScaledValue.Bottom;
        }
      }

      if (this.ControlLineCenterX == null) {
        this.ControlLineCenterX = new Line() { Opacity = DistanceChrome.LineOpacity, Stroke = DistanceChrome.LineBrush, StrokeThickness = DistanceChrome.LineThickness, SnapsToDevicePixels = true };
        this.LayoutRoot.Children.Add(this.ControlLineCenterX);
      }
      this.ControlLineCenterX.Y1 = min;
      this.ControlLineCenterX.Y2 = max;
      this.ControlLineCenterX.X1 = this.ControlLineCenterX.X2 = x;
    }

    /// <summary>
    /// Band of width Distance that ends at x, so it lies to the left of that edge. With x 200 and
    /// Distance 16 it covers 184 to 200 horizontally, and vertically it runs from the smallest Top
    /// to the largest Bottom of the items and the control.
    /// </summary>
    protected void AddControlMarginLeft(Context context, BaselineItem[] items, double x) {
      double min = double.MaxValue;
      double max = double.MinValue;
      foreach (Bounds bounds in items.Select(i => i.Bounds).Union(new Bounds[] { context.ControlBounds })) {
        if (bounds.ScaledValue.Top < min) {
          min = bounds.ScaledValue.Top;
        }

        if (bounds.ScaledValue.Bottom > max) {
          max = bounds.ScaledValue.Bottom;
        }
      }

      if (this.ControlMarginLeft == null) {
        this.ControlMarginLeft = new Border() { Opacity = DistanceChrome.MarginOpacity, Background = DistanceChrome.MarginBrush, SnapsToDevicePixels = true };
        this.LayoutRoot.Children.Add(this.ControlMarginLeft);
      }
      this.ControlMarginLeft.Margin = new Thickness(x - context.Distance, min, 0, 0);
      this.ControlMarginLeft.Width = context.Distance;
      // The added 1 counts both end rows, so a span from 20 to 140 gives a height of 121.
      this.ControlMarginLeft.Height = max - min + 1;
      // Top and Left alignment make the Margin an absolute offset inside the Grid; with stretch or
      // centre alignment the same margin would place the band elsewhere.
      this.ControlMarginLeft.VerticalAlignment = VerticalAlignment.Top;
      this.ControlMarginLeft.HorizontalAlignment = HorizontalAlignment.Left;
    }

    /// <summary>
    /// Band of height Distance that ends at y, above that edge, and is as wide as the items and the
    /// control together, plus one.
    /// </summary>
    protected void AddControlMarginTop(Context context, BaselineItem[] items, double y) {
      double min = double.MaxValue;
      double max = double.MinValue;
      foreach (Bounds bounds in items.Select(i => i.Bounds).Union(new Bounds[] { context.ControlBounds })) {
        if (bounds.ScaledValue.Left < min) {
          min = bounds.ScaledValue.Left;
        }

        if (bounds.ScaledValue.Right > max) {
          max = bounds.ScaledValue.Right;
        }
      }

      if (this.ControlMarginTop == null) {
        this.ControlMarginTop = new Border() { Opacity = DistanceChrome.MarginOpacity, Background = DistanceChrome.MarginBrush, SnapsToDevicePixels = true };
        this.LayoutRoot.Children.Add(this.ControlMarginTop);
      }
      this.ControlMarginTop.Margin = new Thickness(min, y - context.Distance, 0, 0);
      this.ControlMarginTop.Width = max - min + 1;
      this.ControlMarginTop.Height = context.Distance;
      this.ControlMarginTop.VerticalAlignment = VerticalAlignment.Top;
      this.ControlMarginTop.HorizontalAlignment = HorizontalAlignment.Left;
    }

    /// <summary>
    /// Band of width Distance that starts at x and extends to its right, covering the same vertical
    /// span as the left band.
    /// </summary>
    protected void AddControlMarginRight(Context context, BaselineItem[] items, double x) {
      double min = double.MaxValue;
      double max = double.MinValue;
      foreach (Bounds bounds in items.Select(i => i.Bounds).Union(new Bounds[] { context.ControlBounds })) {
        if (bounds.ScaledValue.Top < min) {
          min = bounds.ScaledValue.Top;
        }

        if (bounds.ScaledValue.Bottom > max) {
          max = bounds.ScaledValue.Bottom;
        }
      }

      if (this.ControlMarginRight == null) {
        this.ControlMarginRight = new Border() { Opacity = DistanceChrome.MarginOpacity, Background = DistanceChrome.MarginBrush, SnapsToDevicePixels = true };
        this.LayoutRoot.Children.Add(this.ControlMarginRight);
      }
      this.ControlMarginRight.Margin = new Thickness(x, min, 0, 0);
      this.ControlMarginRight.Width = context.Distance;
      this.ControlMarginRight.Height = max - min + 1;
      this.ControlMarginRight.VerticalAlignment = VerticalAlignment.Top;
      this.ControlMarginRight.HorizontalAlignment = HorizontalAlignment.Left;
    }

    /// <summary>
    /// Band of height Distance that starts at y and extends downward, covering the same horizontal
    /// span as the top band.
    /// </summary>
    protected void AddControlMarginBottom(Context context, BaselineItem[] items, double y) {
      double min = double.MaxValue;
      double max = double.MinValue;
      foreach (Bounds bounds in items.Select(i => i.Bounds).Union(new Bounds[] { context.ControlBounds })) {
        if (bounds.ScaledValue.Left < min) {
          min = bounds.ScaledValue.Left;
        }

        if (bounds.ScaledValue.Right > max) {
          max = bounds.ScaledValue.Right;
        }
      }

      if (this.ControlMarginBottom == null) {
        this.ControlMarginBottom = new Border() { Opacity = DistanceChrome.MarginOpacity, Background = DistanceChrome.MarginBrush, SnapsToDevicePixels = true };
        this.LayoutRoot.Children.Add(this.ControlMarginBottom);
      }
      this.ControlMarginBottom.Margin = new Thickness(min, y, 0, 0);
      this.ControlMarginBottom.Width = max - min + 1;
      this.ControlMarginBottom.Height = context.Distance;
      this.ControlMarginBottom.VerticalAlignment = VerticalAlignment.Top;
      this.ControlMarginBottom.HorizontalAlignment = HorizontalAlignment.Left;
    }
  }
}
