/*
 * A position and size that cannot be changed after construction.
 */
namespace Obdenix.Runtime
{
    public struct ScreenSize
    {
        public int X { get; }

        public int Y { get; }

        public int Width { get; }

        public int Height { get; }

        /// <summary>
        /// A zero-size rectangle at a non-zero position is not empty.
        /// </summary>
        public bool IsEmpty => X == 0 && Y == 0 && Width == 0 && Height == 0;

        public ScreenSize(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public static ScreenSize Empty = new ScreenSize(0, 0, 0, 0);
    }
}
