/*
 * An immutable tab width and height with up and down path strings; the renderer appends the down
 * string along right-edge inputs and the up string along left edges.
 */
#nullable enable


namespace Obdenix.BuildingBlocks
{
    public class PuzzleTabPathInfo
    {
        public double Width { get; }
        public double Height { get; }
        public string PathUp { get; }
        public string PathDown { get; }

        public PuzzleTabPathInfo(double width, double height, string pathUp, string pathDown)
        {
            Width = width;
            Height = height;
            PathUp = pathUp;
            PathDown = pathDown;
        }
    }
}
