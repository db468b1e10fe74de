namespace Obdenix.Runtime
{
    internal enum CustomAnimationEasingTypes
    {
        /// <summary>
        /// Default comes before the named curves.
        /// </summary>
        Default, 
        Linear,
        Cubic,
        Back,
        Bounce,
        Elastic,
        Circle,
        Quadratic,
        Quartic,
        Quintic,
        Sine,
    }
}
