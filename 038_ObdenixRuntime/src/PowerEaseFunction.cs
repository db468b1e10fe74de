using System.Windows.Media.Animation;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Interpolates a value from the start to the end value using an exponential formula.
    /// <para>See <a href="http://referencesource.microsoft.com/#PresentationFramework/src/Framework/MS/Internal/Animation/PowerEase.cs"/>.</para>
    /// </summary>
    internal class PowerEaseFunction : EaseFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PowerEaseFunction"/> class.
        /// </summary>
        /// <param name="easingMode">Easing mode.</param>
        public PowerEaseFunction(EasingMode easingMode)
        {
            // Power 2 makes this constructor the same curve as QuadraticEaseFunction.
            EasingFunction = new PowerEase { EasingMode = easingMode, Power = 2 };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PowerEaseFunction"/> class.
        /// </summary>
        /// <param name="easingMode">Easing mode.</param>
        /// <param name="power">The power.</param>
        public PowerEaseFunction(EasingMode easingMode, double power)
        {
            // Wraps a WPF PowerEase with the given exponent. For example, power 3 at halfway
            // progress gives 0.125 with EaseIn.
            EasingFunction = new PowerEase { EasingMode = easingMode, Power = power };
        }
    }
}
