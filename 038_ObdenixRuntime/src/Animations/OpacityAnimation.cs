namespace Obdenix.Runtime;

class OpacityAnimation : FadeAnimation
{
	public OpacityAnimation() : base("Opacity")
	{
		// Target is half opacity.
		this.Value = 0.5f;
	}

	public override CustomAnimation Clone() => new OpacityAnimation
	{
		Duration   = Duration,
		Delay      = Delay,
		EasingType = EasingType,
		Value      = Value
	};
}
