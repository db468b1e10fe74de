namespace Obdenix.Designer.Core
{
    /// <summary>
    /// A stored window position and size, where -1 in a value means "not stored".
    /// </summary>
    public readonly struct RectN
    {
        /// <summary>
        /// Nothing stored: every value is -1.
        /// </summary>
        public static readonly RectN Minimum = new RectN(-1, -1, -1, -1);

        public RectN(double left, double top, double width, double height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public double Left { get; }

        public double Top { get; }

        public double Width { get; }

        public double Height { get; }
    }
}
