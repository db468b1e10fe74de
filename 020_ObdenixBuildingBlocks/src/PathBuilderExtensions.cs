using System.Windows.Media;
using System.Windows.Shapes;

namespace Obdenix.BuildingBlocks
{
    public static class PathBuilderExtensions
    {
        /// <summary>
        /// Converts a <see cref="PathDataBuilder"/> to a <see cref="Path"/> obect.
        /// </summary>
        /// <param name="value">The <see cref="PathDataBuilder"/> to convert.</param>
        /// <returns></returns>
        public static Path ToPathControl(this PathDataBuilder value)
        {
            // A null or empty builder gives null instead of an empty Path.
            if (value == null || value.IsEmpty)
                return null;

            // The SVG path string is parsed with the invariant culture, so decimal points are read
            // the same under any locale.
            var geometry = (Geometry)new GeometryConverter().ConvertFromInvariantString(value.ToSvgString());

            if (geometry != null)
            {
                // The geometry is frozen when possible so the Path's data is read-only and can be
                // shared across threads.
                if (geometry.CanFreeze)
                    geometry.Freeze();

                return new Path { Data = geometry };
            }

            return null;
        }
    }
}
