using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// A content control that shows its <see cref="AdornerContent"/> in the adorner layer, just below itself and as
    /// wide as itself, while <see cref="ShowAdorner"/> is in force.
    /// </summary>
    public class AdornedControl : ContentControl
    {
        public static readonly DependencyProperty AdornerContentProperty =
            DependencyProperty.Register(nameof(AdornerContent), typeof(FrameworkElement), typeof(AdornedControl));

        private ContentAdorner _adorner;

        public FrameworkElement AdornerContent
        {
            get => (FrameworkElement)GetValue(AdornerContentProperty);
            set => SetValue(AdornerContentProperty, value);
        }

        public bool IsAdornerVisible => _adorner != null;

        public void ShowAdorner()
        {
            if (_adorner != null || AdornerContent == null)
            {
                return;
            }

            var layer = AdornerLayer.GetAdornerLayer(this);
            if (layer == null)
            {
                return;
            }

            _adorner = new ContentAdorner(this, AdornerContent);
            layer.Add(_adorner);
        }

        public void HideAdorner()
        {
            if (_adorner == null)
            {
                return;
            }

            AdornerLayer.GetAdornerLayer(this)?.Remove(_adorner);
            _adorner.Detach();
            _adorner = null;
        }

        private sealed class ContentAdorner : Adorner
        {
            private FrameworkElement _child;

            public ContentAdorner(UIElement adornedElement, FrameworkElement child) : base(adornedElement)
            {
                _child = child;
                AddLogicalChild(child);
                AddVisualChild(child);
            }

            protected override int VisualChildrenCount => _child == null ? 0 : 1;

            protected override Visual GetVisualChild(int index) => _child;

            public void Detach()
            {
                RemoveVisualChild(_child);
                RemoveLogicalChild(_child);
                _child = null;
            }

            protected override Size MeasureOverride(Size constraint)
            {
                _child?.Measure(new Size(AdornedElement.RenderSize.Width, double.PositiveInfinity));
                return AdornedElement.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                _child?.Arrange(new Rect(0, AdornedElement.RenderSize.Height, AdornedElement.RenderSize.Width, _child.DesiredSize.Height));
                return finalSize;
            }
        }
    }
}
