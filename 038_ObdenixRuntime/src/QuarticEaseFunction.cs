using System.Windows.Media.Animation;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Interpolates a value from the start to the end value using a <a href="https://en.wikipedia.org/wiki/Quartic_function">quartic</a> formula.
    /// <para>See <a href="http://referencesource.microsoft.com/#PresentationFramework/src/Framework/System/Windows/Media/Animation/QuarticEase.cs"/>.</para>
    /// </summary>
    internal class QuarticEaseFunction : EaseFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QuarticEaseFunction"/> class.
        /// </summary>
        /// <param name="easingMode">Easing mode.</param>
        public QuarticEaseFunction(EasingMode easingMode)
        {
            EasingFunction = new QuarticEase { EasingMode = easingMode };
        }
    }
}
