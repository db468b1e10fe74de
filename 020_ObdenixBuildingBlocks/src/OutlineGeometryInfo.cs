/*
 * Geometries from the latest render: the plain outline, the outline with inline input holes cut
 * out, and the connector marker, which is null when absent.
 */
#nullable enable

using System.Windows.Media;

namespace Obdenix.BuildingBlocks
{
    public class OutlineGeometryInfo
    {
        public Geometry? BlockOutline { get; set; }
        public Geometry? BlockOutlineWithInternals { get; set; }
        public Geometry? OutputConnectorMarkerOutline { get; set; }
    }
}
