namespace Obdenix.Runtime;

/// <summary>
/// Placeholder step with no visual effect. Its text is just "Wait", so UpdateFrom ignores all
/// fields.
/// </summary>
class WaitAnimation : CustomAnimation
{
	public WaitAnimation() : base("Wait")
	{
	}

	/// <summary>
	/// No settings are copied, so the base timing defaults apply.
	/// </summary>
	public override CustomAnimation Clone() => new WaitAnimation();

	public override void UpdateFrom(string[] parts) {}

	public override string ToStringRepresentation()
	{
		return "Wait";
	}
}
