/*
 * Draws a block's outline, including its internals, with the selected-outline pen. The geometry
 * comes from the IGeometryInfo given to the constructor.
 */
using System.Windows;
using System.Windows.Media;

namespace Obdenix.BuildingBlocks
{
    public class BlockOutlineDraggingRenderer : UIElement
    {
        protected IGeometryInfo GeometryInfo;

        public BlockOutlineDraggingRenderer(IGeometryInfo geometryInfo)
        {
            GeometryInfo = geometryInfo;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The geometry is fetched again on every render, so the outline follows the current
            // shape. A null result draws nothing.
            var geometryData = GeometryInfo.GetOutlineGeometryInfo();

            if (geometryData != null)
            {
                drawingContext.DrawGeometry(null, Constants.PenOutlineSelected,
                    geometryData.BlockOutlineWithInternals);
            }
        }
    }
}
