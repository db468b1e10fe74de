using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Paints a picture of the dragged element (a brush of its size) under the mouse while it is dragged; the
    /// picture's top-left corner follows the given position.
    /// </summary>
    internal sealed class DragAdorner : Adorner
    {
        private readonly Brush _brush;
        private readonly Size _size;
        private Point _position;

        public DragAdorner(UIElement adornedElement, Brush brush, Size size, Point position) : base(adornedElement)
        {
            _brush = brush;
            _size = size;
            _position = position;
            IsHitTestVisible = false;
        }

        public void UpdatePosition(Point position)
        {
            _position = position;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(_brush, null, new Rect(_position, _size));
        }
    }
}
