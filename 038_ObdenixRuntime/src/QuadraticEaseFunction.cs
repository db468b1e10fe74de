using System.Windows.Media.Animation;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Interpolates a value from the start to the end value using a <a href="https://en.wikipedia.org/wiki/Quadratic_formula">quadratic</a> formula.
    /// <para>See <a href="http://referencesource.microsoft.com/#PresentationFramework/src/Framework/System/Windows/Media/Animation/QuadraticEase.cs"/>.</para>
    /// </summary>
    internal class QuadraticEaseFunction : EaseFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QuadraticEaseFunction"/> class.
        /// </summary>
        /// <param name="easingMode">Easing mode.</param>
        public QuadraticEaseFunction(EasingMode easingMode)
        {
            EasingFunction = new QuadraticEase { EasingMode = easingMode };
        }
    }
}
