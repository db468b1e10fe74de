/*
 * An immutable corner radius with path strings for the four outside corners. The renderer
 * subtracts this radius from the straight edge lengths, so that an edge plus its corner path spans
 * the intended width.
 */
#nullable enable


namespace Obdenix.BuildingBlocks
{
    public class OutsideCornerPathInfo
    {
        public double Radius { get; }
        public string PathTopLeft { get; }
        public string PathTopRight { get; }
        public string PathBottomLeft { get; }
        public string PathBottomRight { get; }

        public OutsideCornerPathInfo(double radius, string pathTopLeft, string pathTopRight, string pathBottomLeft, string pathBottomRight)
        {
            Radius = radius;
            PathTopLeft = pathTopLeft;
            PathTopRight = pathTopRight;
            PathBottomLeft = pathBottomLeft;
            PathBottomRight = pathBottomRight;
        }
    }
}
