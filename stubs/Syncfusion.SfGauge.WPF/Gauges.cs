// Stand-in for Syncfusion.SfGauge.WPF (Syncfusion gauges; paid licence, not served). Plain controls
// with no rendering of their own, with the members the code uses. No licence logic.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Gauges")]

namespace Syncfusion.UI.Xaml.Gauges
{
    public enum PointerPosition { Inside, Outside, Cross, Custom }
    public enum RangeCap { None, Start, End, Both }
    public enum LinearPointerType { BarPointer, SymbolPointer, RangePointer }
    public enum LinearScaleDirection { Forward, Backward }

    public class GaugeGradientStop : DependencyObject
    {
        public Color Color { get; set; }
        public double Value { get; set; }
    }

    public class SfCircularGauge : Control
    {
        public ObservableCollection<CircularScale> Scales { get; } = [];
        /// <summary>The space around the scales, as a share of the gauge's radius.</summary>
        public double SpacingMargin { get; set; }

        /// <summary>How much the gauge's radius exceeds its first scale's (non-public, read by reflection).</summary>
        internal double DiffInRadius => Scales.Count == 0 ? 0 :
            (Math.Min(ActualWidth, ActualHeight) - Math.Min(Scales[0].ActualWidth, Scales[0].ActualHeight)) / 2;
    }

    public class CircularScale : Control
    {
        public double StartValue { get; set; }
        public double EndValue { get; set; } = 100;
        public double StartAngle { get; set; } = 130;
        public double SweepAngle { get; set; } = 280;
        public double Interval { get; set; } = 10;
        public ObservableCollection<CircularPointer> Pointers { get; } = [];

        /// <summary>The centre of the scale's laid-out area (non-public, read by reflection).</summary>
        internal Point ActualCenter => new(ActualWidth / 2, ActualHeight / 2);
    }

    public class CircularPointer : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double), typeof(CircularPointer));
        public static readonly DependencyProperty RangeCapProperty = DependencyProperty.Register(nameof(RangeCap), typeof(RangeCap), typeof(CircularPointer));
        public static readonly DependencyProperty RangePointerStrokeProperty = DependencyProperty.Register(nameof(RangePointerStroke), typeof(Brush), typeof(CircularPointer));
        public static readonly DependencyProperty RangePointerStrokeThicknessProperty = DependencyProperty.Register(nameof(RangePointerStrokeThickness), typeof(double), typeof(CircularPointer));

        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public RangeCap RangeCap { get => (RangeCap)GetValue(RangeCapProperty); set => SetValue(RangeCapProperty, value); }
        public Brush RangePointerStroke { get => (Brush)GetValue(RangePointerStrokeProperty); set => SetValue(RangePointerStrokeProperty, value); }
        public double RangePointerStrokeThickness { get => (double)GetValue(RangePointerStrokeThicknessProperty); set => SetValue(RangePointerStrokeThicknessProperty, value); }
        public Visibility RangePointerVisibility { get; set; }
        public double NeedlePointerStrokeThickness { get; set; }
        public PointerPosition PointerPlacement { get; set; }

        /// <summary>Nothing is drawn or dragged here, so the pointer never moves on its own.</summary>
        public event EventHandler<PointerPositionChangedEventArgs> PointerPositionChanged
        {
            add { }
            remove { }
        }

        /// <summary>The laid-out size of the element the pointer sits in; empty before layout (non-public, read by reflection).</summary>
        internal Size ParentSize => (VisualTreeHelper.GetParent(this) as FrameworkElement)?.RenderSize ?? new Size();
    }

    public class PointerPositionChangedEventArgs : EventArgs
    {
    }

    public class SfLinearGauge : Control
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(SfLinearGauge), new PropertyMetadata(Orientation.Horizontal));

        public LinearScale MainScale { get; set; } = new();
        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
    }

    public class LinearScale : Control
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(LinearScale));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(LinearScale), new PropertyMetadata(100.0));
        public static readonly DependencyProperty ScaleBarBorderBrushProperty = DependencyProperty.Register(nameof(ScaleBarBorderBrush), typeof(Brush), typeof(LinearScale));
        public static readonly DependencyProperty ScaleBarBorderThicknessProperty = DependencyProperty.Register(nameof(ScaleBarBorderThickness), typeof(Thickness), typeof(LinearScale));
        public static readonly DependencyProperty ScaleBarLengthProperty = DependencyProperty.Register(nameof(ScaleBarLength), typeof(double), typeof(LinearScale));
        public static readonly DependencyProperty ScaleBarSizeProperty = DependencyProperty.Register(nameof(ScaleBarSize), typeof(double), typeof(LinearScale));
        public static readonly DependencyProperty ScaleBarStrokeProperty = DependencyProperty.Register(nameof(ScaleBarStroke), typeof(Brush), typeof(LinearScale));

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public Brush ScaleBarBorderBrush { get => (Brush)GetValue(ScaleBarBorderBrushProperty); set => SetValue(ScaleBarBorderBrushProperty, value); }
        public Thickness ScaleBarBorderThickness { get => (Thickness)GetValue(ScaleBarBorderThicknessProperty); set => SetValue(ScaleBarBorderThicknessProperty, value); }
        public double ScaleBarLength { get => (double)GetValue(ScaleBarLengthProperty); set => SetValue(ScaleBarLengthProperty, value); }
        public double ScaleBarSize { get => (double)GetValue(ScaleBarSizeProperty); set => SetValue(ScaleBarSizeProperty, value); }
        public Brush ScaleBarStroke { get => (Brush)GetValue(ScaleBarStrokeProperty); set => SetValue(ScaleBarStrokeProperty, value); }
        public LinearScaleDirection ScaleDirection { get; set; }
        public double Interval { get; set; } = 10;
        public ObservableCollection<LinearPointer> Pointers { get; } = [];
    }

    public class LinearPointer : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double), typeof(LinearPointer));
        public static readonly DependencyProperty BarPointerStrokeProperty = DependencyProperty.Register(nameof(BarPointerStroke), typeof(Brush), typeof(LinearPointer));
        public static readonly DependencyProperty BarPointerStrokeThicknessProperty = DependencyProperty.Register(nameof(BarPointerStrokeThickness), typeof(double), typeof(LinearPointer));
        public static readonly DependencyProperty PointerPositionFactorProperty = DependencyProperty.Register(nameof(PointerPositionFactor), typeof(double), typeof(LinearPointer));

        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public Brush BarPointerStroke { get => (Brush)GetValue(BarPointerStrokeProperty); set => SetValue(BarPointerStrokeProperty, value); }
        public double BarPointerStrokeThickness { get => (double)GetValue(BarPointerStrokeThicknessProperty); set => SetValue(BarPointerStrokeThicknessProperty, value); }
        public double PointerPositionFactor { get => (double)GetValue(PointerPositionFactorProperty); set => SetValue(PointerPositionFactorProperty, value); }
        public double BarPointerStart { get; set; }
        public LinearPointerType PointerType { get; set; }
    }
}
