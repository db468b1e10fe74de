/*
 * Serves as the base adorner for designer controls, drawing child visuals over an element at
 * unzoomed scale. GetDesiredTransform strips the zoom from the layout transform, and
 * MeasureOverride instead enlarges the adorner by the designer's ContentScale. As a result,
 * children cover the zoomed element while their shapes keep their unscaled size. Subclasses add
 * children to Visuals, and the adorner ignores hit testing.
 */
using Obdenix.Designer.Extensions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Obdenix.Designer.Controls
{
    internal abstract class DesignerAdorner : Adorner
    {
        private Designer _designer;
        private DesignerSurface _surface;

        public Designer ContainingDesigner => _designer;

        public DesignerSurface ContainingSurface
        {
            get
            {
                // The surface is fetched from the designer on first access and cached; a null
                // result is fetched again next time.
                return _surface ?? (_surface = ContainingDesigner?.GetSurface());
            }
        }

        protected VisualCollection Visuals { get; }
        protected override int VisualChildrenCount => Visuals.Count;

        protected DesignerAdorner(UIElement adornedControl, Designer designer) :
            this(adornedControl)
        {
            _designer = designer.GetOrThrowIfNull(nameof(designer));
        }

        private DesignerAdorner(UIElement adornedControl) :
            base(adornedControl)
        {
            SnapsToDevicePixels = true;
            Visuals = new VisualCollection(this);
            IsHitTestVisible = false;
        }

        protected override Visual GetVisualChild(int index)
        {
            return Visuals[index];
        }
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            // Resetting M11 and M22 removes the scaling but keeps the offset. For example, a zoom
            // of 2 with offset (100,50) becomes a scale of 1 at (100,50).
            if (transform is MatrixTransform transformMatrix)
            {
                Matrix matrix = transformMatrix.Matrix;
                matrix.M11 = 1.0;
                matrix.M22 = 1.0;

                return new MatrixTransform(matrix);
            }
            else
            {
                return base.GetDesiredTransform(transform);
            }
        }
        protected override Size MeasureOverride(Size constraint)
        {
            // For example, an element rendered at 100x40 with ContentScale 1.5 gives the adorner a
            // size of 150x60.
            double scale = ContainingDesigner.ContentScale;

            Size desiredSize = AdornedElement.RenderSize;
            desiredSize.Width *= scale;
            desiredSize.Height *= scale;

            // Each entry of Visuals must be a UIElement, since the foreach casts it.
            foreach (UIElement item in Visuals)
            {
                item.Measure(desiredSize);
            }

            return desiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            foreach (UIElement item in Visuals)
            {
                item.Arrange(new Rect(new Point(), arrangeBounds));
            }

            return arrangeBounds;
        }
    }
}
