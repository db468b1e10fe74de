namespace Obdenix.Runtime.Controls
{
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// Represents the path control of Obdenix.
    /// </summary>
    public class ObdenixPath : ObdenixControl<Path>
    {
        /// <summary>
        /// Identifies the <see cref="Data"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(Geometry), typeof(ObdenixPath),
                new PropertyMetadata(null));


        /// <summary>
        /// Identifies the <see cref="Stretch"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.Register("Stretch", typeof(Stretch), typeof(ObdenixPath),
                new PropertyMetadata(Stretch.Fill));


        /// <summary>
        /// Identifies the <see cref="Fill"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(ObdenixPath),
                new PropertyMetadata(Brushes.Transparent));


        /// <summary>
        /// Identifies the <see cref="Stroke"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush), typeof(ObdenixPath),
                new PropertyMetadata(Brushes.DarkGray));


        /// <summary>
        /// Identifies the <see cref="StrokeThickness"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(double), typeof(ObdenixPath),
                new PropertyMetadata(0.0D));


        /// <summary>
        /// Initializes a new instance of the <see cref="ObdenixPath"/> class.
        /// </summary>
        public ObdenixPath() : base()
        {
            // The default style key makes WPF look up the implicit style keyed by ObdenixPath,
            // which must supply the template.
            this.DefaultStyleKey = typeof(ObdenixPath);
        }


        /// <summary>
        /// Gets or sets a <see cref="Geometry"/>.
        /// </summary>
        public Geometry Data
        {
            // With no geometry the path draws nothing.
            get { return (Geometry)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }


        /// <summary>
        /// Gets or sets a <see cref="Stretch"/>.
        /// </summary>
        public Stretch Stretch
        {
            // The stretch defaults to Fill, so the geometry is scaled non-uniformly to fill the
            // control, and its original coordinates do not fix its size.
            get { return (Stretch)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }


        /// <summary>
        /// Gets or sets a <see cref="Brush"/>.
        /// </summary>
        public Brush Fill
        {
            // The default transparent fill still counts as a brush, so the interior area can take
            // part in hit testing.
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }


        /// <summary>
        /// Gets or sets a <see cref="Brush"/>.
        /// </summary>
        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }


        /// <summary>
        /// Gets or sets the width of the stroke.
        /// </summary>
        public double StrokeThickness
        {
            // The stroke defaults to 0, so only the fill is visible until StrokeThickness is set.
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }
    }
}
