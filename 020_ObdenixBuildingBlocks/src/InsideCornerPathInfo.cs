/*
 * An immutable corner radius with two path-data strings, one for the top and one for the bottom of
 * an inside corner.
 */
#nullable enable


namespace Obdenix.BuildingBlocks
{
    public class InsideCornerPathInfo
    {
        public double Radius { get; }
        public string PathTop { get; }
        public string PathBottom { get; }

        public InsideCornerPathInfo(double radius, string pathTop, string pathBottom)
        {
            Radius = radius;
            PathTop = pathTop;
            PathBottom = pathBottom;
        }
    }
}
