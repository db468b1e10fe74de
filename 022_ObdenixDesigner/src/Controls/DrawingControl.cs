/*
 * Hosts a single DrawingVisual in a WPF element so callers can draw directly into it. The
 * constructor parents the visual through a VisualCollection, and the two overrides expose it to
 * layout and rendering.
 */
using System.Windows;
using System.Windows.Media;

namespace Obdenix.Designer.Controls
{
    internal class DrawingControl : FrameworkElement
    {
        private readonly DrawingVisual _visual;
        private readonly VisualCollection _visuals;

        public DrawingControl()
        {
            _visual = new DrawingVisual();
            _visuals = new VisualCollection(this)
            {
                _visual
            };
        }

        public DrawingContext GetContext()
        {
            // RenderOpen replaces the visual's earlier content once the caller closes the returned
            // context.
            return _visual.RenderOpen();
        }

        #region Overrides of FrameworkElement

        protected override int VisualChildrenCount => _visuals.Count;

        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= _visuals.Count)
            {
                throw new System.ArgumentOutOfRangeException(nameof(index));
            }

            return _visuals[index];
        }

        #endregion
    }
}
