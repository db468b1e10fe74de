namespace Obdenix.Runtime.Controls
{
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Shapes;




    /// <summary>
    /// Represents the line control of Obdenix.
    /// </summary>
    public class ObdenixLine : ObdenixControl<Line>
    {
        /// <summary>
        /// Identifies the X1 dependency property.
        /// </summary>
        public static readonly DependencyProperty X1Property =
            DependencyProperty.Register("X1", typeof(double), typeof(ObdenixLine),
                new PropertyMetadata(0.0D));


        /// <summary>
        /// Identifies the Y1 dependency property.
        /// </summary>
        public static readonly DependencyProperty Y1Property =
            DependencyProperty.Register("Y1", typeof(double), typeof(ObdenixLine),
                new PropertyMetadata(0.0D));


        /// <summary>
        /// Identifies the X2 dependency property.
        /// </summary>
        public static readonly DependencyProperty X2Property =
            DependencyProperty.Register("X2", typeof(double), typeof(ObdenixLine),
                new PropertyMetadata(0.0D));


        /// <summary>
        /// Identifies the Y2 dependency property.
        /// </summary>
        public static readonly DependencyProperty Y2Property =
            DependencyProperty.Register("Y2", typeof(double), typeof(ObdenixLine),
                new PropertyMetadata(0.0D));


        /// <summary>
        /// Identifies the Stroke dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush), typeof(ObdenixLine),
                new PropertyMetadata(Brushes.DarkGray));


        /// <summary>
        /// Identifies the StrokeThickness dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(double), typeof(ObdenixLine),
                new PropertyMetadata(0.0D));


        /// <summary>
        /// Initializes a new instance of the <see cref="ObdenixLine"/> class.
        /// </summary>
        public ObdenixLine() : base()
        {
            // The default style key makes WPF look up the implicit style keyed by this exact type,
            // so the template must be defined for ObdenixLine itself rather than inherited from
            // the base control.
            this.DefaultStyleKey = typeof(ObdenixLine);
        }


        /// <summary>
        /// Gets or sets the X1 value of the start point of the line.
        /// </summary>
        public double X1
        {
            // Every coordinate defaults to 0, so a line with no endpoints set collapses to a
            // single point at the origin and draws nothing visible.
            get { return (double)GetValue(X1Property); }
            set { SetValue(X1Property, value); }
        }


        /// <summary>
        /// Gets or sets the Y1 value of the start point of the line.
        /// </summary>
        public double Y1
        {
            get { return (double)GetValue(Y1Property); }
            set { SetValue(Y1Property, value); }
        }


        /// <summary>
        /// Gets or sets the X2 value of the end point of the line.
        /// </summary>
        public double X2
        {
            get { return (double)GetValue(X2Property); }
            set { SetValue(X2Property, value); }
        }


        /// <summary>
        /// Gets or sets the Y2 value of the end point of the line.
        /// </summary>
        public double Y2
        {
            get { return (double)GetValue(Y2Property); }
            set { SetValue(Y2Property, value); }
        }


        /// <summary>
        /// Gets or sets the <see cref="Brush"/> that specifies how the <see cref="ObdenixLine"/> is painted.
        /// </summary>
        public Brush Stroke
        {
            // The stroke defaults to a dark gray brush, but the thickness defaults to 0, so a line
            // is invisible until StrokeThickness is given a positive value.
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }


        /// <summary>
        /// Gets or sets the width of the line strokes.
        /// </summary>
        public double StrokeThickness
        {
            // A thickness of 0 draws nothing even when a stroke brush is set.
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }
    }
}
