/*
 * Wraps a WPF SineEase configured with the given easing mode.
 */
using System.Windows.Media.Animation;

namespace Obdenix.Runtime
{

	internal class SineEaseFunction : EaseFunction
	{
		public SineEaseFunction(EasingMode easingMode)
		{
			EasingFunction = new SineEase { EasingMode = easingMode };
		}
	}
}
