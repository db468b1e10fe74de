namespace Obdenix.Runtime;

class FadeOutAnimation : FadeAnimation
{
	public FadeOutAnimation() : base("Fade Out")
	{
		// Target is fully transparent.
		this.Value = 0f;
	}

	public override CustomAnimation Clone() => new FadeOutAnimation
	{
		Duration   = Duration,
		Delay      = Delay,
		EasingType = EasingType,
		Value      = Value
	};
}
