/*
 * Declares an ellipse control over a base Ellipse element with its own Fill, Stroke and
 * StrokeThickness dependency properties, and picks its default style by its own type.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Obdenix.Runtime.Controls
{
    public class ObdenixEllipse : ObdenixControl<Ellipse>
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(nameof(Fill), typeof(Brush), typeof(ObdenixEllipse), new PropertyMetadata(Brushes.Transparent));
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(nameof(Stroke), typeof(Brush), typeof(ObdenixEllipse), new PropertyMetadata(Brushes.DarkGray));
        /// <summary>
        /// With the default thickness of 0.0 the dark gray stroke draws no visible outline, so only
        /// the transparent fill applies until a thickness is set. Nothing in this class copies
        /// these values onto the Ellipse itself.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(nameof(StrokeThickness), typeof(double), typeof(ObdenixEllipse), new PropertyMetadata(0.0));

        public Brush Fill
        {
            get => (Brush)GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }

        public Brush Stroke
        {
            get => (Brush)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        public ObdenixEllipse()
        {
            DefaultStyleKey = typeof(ObdenixEllipse);
        }
    }
}
