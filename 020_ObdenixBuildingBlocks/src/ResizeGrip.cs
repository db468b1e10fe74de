/*
 * A draggable grip of fixed 10×10 size that resizes a Target element while it is dragged.
 * MinWidth, MaxWidth, MinHeight and MaxHeight bound the sizes it will apply. Each is coerced
 * against its partner when set, so the effective minimum stays at or below the maximum.
 * OnDragDelta adds the drag change to the Target's current size and applies width and height
 * independently, each only when the result stays inside its bounds. The grip draws its own glyph
 * in OnRender.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Obdenix.BuildingBlocks
{
    public class ResizeGrip : DraggableElement
    {
        #region Dependency Properties

        /// <summary>
        /// The element whose Width and Height the grip changes. When Target is null, a drag resizes
        /// nothing but still reaches the base handler.
        /// </summary>
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register("Target", typeof(FrameworkElement), typeof(ResizeGrip),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public FrameworkElement Target
        {
            get => (FrameworkElement)GetValue(TargetProperty);
            set => SetValue(TargetProperty, value);
        }

        public static readonly DependencyProperty MinWidthProperty =
            DependencyProperty.Register("MinWidth", typeof(double), typeof(ResizeGrip),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure, null,
                    CoerceMinWidth));

        public double MinWidth
        {
            get => (double)GetValue(MinWidthProperty);
            set => SetValue(MinWidthProperty, value);
        }

        /// <summary>
        /// Keeps MinWidth from exceeding MaxWidth: with MaxWidth 200, setting MinWidth to 300
        /// yields 200.
        /// </summary>
        private static object CoerceMinWidth(DependencyObject d, object baseValue)
        {
            var value = (double)baseValue;
            var maxWidth = ((ResizeGrip)d).MaxWidth;

            return Math.Min(value, maxWidth);
        }

        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(double),
            typeof(ResizeGrip),
            new FrameworkPropertyMetadata(double.PositiveInfinity, FrameworkPropertyMetadataOptions.AffectsMeasure,
                null, CoerceMaxWidth));

        public double MaxWidth
        {
            get => (double)GetValue(MaxWidthProperty);
            set => SetValue(MaxWidthProperty, value);
        }

        /// <summary>
        /// Keeps MaxWidth from falling below MinWidth: setting it to 50 while MinWidth is 80 yields
        /// 80.
        /// </summary>
        private static object CoerceMaxWidth(DependencyObject d, object baseValue)
        {
            var value = (double)baseValue;
            var minWidth = ((ResizeGrip)d).MinWidth;

            return Math.Max(value, minWidth);
        }

        public static readonly DependencyProperty MinHeightProperty =
            DependencyProperty.Register("MinHeight", typeof(double), typeof(ResizeGrip),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure, null,
                    CoerceMinHeight));

        public double MinHeight
        {
            get => (double)GetValue(MinHeightProperty);
            set => SetValue(MinHeightProperty, value);
        }

        /// <summary>
        /// Keeps MinHeight from exceeding MaxHeight, in the same way CoerceMinWidth does for width.
        /// </summary>
        private static object CoerceMinHeight(DependencyObject d, object baseValue)
        {
            var value = (double)baseValue;
            var maxHeight = ((ResizeGrip)d).MaxHeight;

            return Math.Min(value, maxHeight);
        }

        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register("MaxHeight", typeof(double),
            typeof(ResizeGrip),
            new FrameworkPropertyMetadata(double.PositiveInfinity, FrameworkPropertyMetadataOptions.AffectsMeasure,
                null, CoerceMaxHeight));

        public double MaxHeight
        {
            get => (double)GetValue(MaxHeightProperty);
            set => SetValue(MaxHeightProperty, value);
        }

        /// <summary>
        /// Keeps MaxHeight from falling below MinHeight, in the same way CoerceMaxWidth does for
        /// width.
        /// </summary>
        private static object CoerceMaxHeight(DependencyObject d, object baseValue)
        {
            var value = (double)baseValue;
            var minHeight = ((ResizeGrip)d).MinHeight;

            return Math.Max(value, minHeight);
        }

        #endregion Dependency Properties

        #region Construction

        public ResizeGrip()
        {
            // Sets the inherited IsResizeMode flag, and shows the diagonal resize cursor over the
            // grip.
            IsResizeMode = true;
            Cursor = Cursors.SizeNWSE;
        }

        /// <summary>
        /// Virtual so a subclass can supply another glyph. The markup is parsed again on every
        /// call, and OnRender calls this method once per render.
        /// </summary>
        protected virtual PathGeometry CreatePathGeometry()
        {
            return PathGeometry.CreateFromGeometry(Geometry.Parse("M10,0L10,6L6,10L0,10ZM10,3L3,10"));
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Always asks for 10×10, whatever space is available; ArrangeOverride then accepts
            // whatever size the parent assigns.
            return new Size(10, 10);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            var pathGeometry = CreatePathGeometry();

            dc.DrawGeometry(Brushes.White, new Pen(Brushes.LightGray, 1.0), pathGeometry);
        }

        #endregion

        protected override void OnDragDelta(ElementDragDeltaEventArgs e)
        {
            // Any exception from resizing or from the base handler is caught and dropped, and the
            // Target keeps whichever dimensions were already assigned.
            try
            {
                if (Target != null)
                {
                    // Reads Target.Width, or the rendered size when the Target is auto (NaN) sized.
                    var width = (double.IsNaN(Target.Width) ? Target.ActualWidth : Target.Width) + e.HorizontalChange;

                    // Each axis is checked on its own, and an out-of-range size is rejected rather
                    // than clamped. For example, Width 100, HorizontalChange -30 and MinWidth 80
                    // give 70, which is rejected, so Width stays 100 while Height may still
                    // change.
                    if (MinWidth <= width && width <= MaxWidth)
                    {
                        Target.Width = width;
                    }

                    var height = (double.IsNaN(Target.Height) ? Target.ActualHeight : Target.Height) + e.VerticalChange;

                    if (MinHeight <= height && height <= MaxHeight)
                    {
                        Target.Height = height;
                    }
                }

                // The base handler runs after the Target has been resized, and only if neither
                // assignment threw.
                base.OnDragDelta(e);
            }
            catch
            {
                // ignored
            }
        }
    }
}
