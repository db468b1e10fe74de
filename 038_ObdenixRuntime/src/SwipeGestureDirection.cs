namespace Obdenix.Runtime
{
    public enum SwipeGestureDirection
    {
        /// <summary>
        /// Unknown is the first member, so it is the default value.
        /// </summary>
        Unknown,
        Right,
        Left,
        Up,
        Down,
    }
}
