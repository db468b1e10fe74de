/*
 * Immutable notch dimensions with path strings for both directions: the left one is appended along
 * the top edge moving right, the right one moving left.
 */
#nullable enable


namespace Obdenix.BuildingBlocks
{
    public class NotchPathInfo
    {
        public double Width { get; }
        public double Height { get; }
        public string PathLeft { get; }
        public string PathRight { get; }

        public NotchPathInfo(double width, double height, string pathLeft, string pathRight)
        {
            Width = width;
            Height = height;
            PathLeft = pathLeft;
            PathRight = pathRight;
        }
    }
}
