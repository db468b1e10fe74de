namespace Obdenix.Runtime;

class FadeInAnimation : FadeAnimation
{
	public FadeInAnimation() : base("Fade In")
	{
		// Target is fully opaque.
		this.Value = 1f;
	}

	public override CustomAnimation Clone() => new FadeInAnimation
	{
		Duration   = Duration,
		Delay      = Delay,
		EasingType = EasingType,
		Value      = Value
	};
}
