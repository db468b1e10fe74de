namespace Obdenix.Runtime
{
    internal enum CustomAnimationTypes
    {
        /// <summary>
        /// None is separate from Default, so a control can be set to have no animation.
        /// </summary>
        None,
        Default,
        Rotate,
        Blink,
        Zoom,
        FadeOut,
        VerticalShake,
        HorizontalShake,
        ZigZagBounce,
        Custom,
    }
}
