using System.Windows.Media.Animation;


namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents a wrapper for easing functions supportet by the lua objects.
    /// </summary>
    internal abstract class EaseFunction
    {
        /// <summary>
        /// Gets or sets the easing function.
        /// </summary>
        internal EasingFunctionBase EasingFunction { get; set; }
    }
}
