using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;

namespace Obdenix.Runtime;

/// <summary>
/// Base for the opacity animations; Value is the target opacity.
/// </summary>
abstract class FadeAnimation : CustomAnimation
{
	#region Properties

	public float Value { get; set; }

	#endregion

	#region Class Methods

	/// <summary>
	/// All opacity variants share one group.
	/// </summary>
	public override Type GroupType => typeof(FadeAnimation);

	protected FadeAnimation(string displayName) : base(displayName)
	{
	}

	#endregion

	#region ICustomAnimation Implementation

	public override void SetPropValue(FrameworkElement element)
	{
		// Only with a zero duration is the value set at once; otherwise AddAnimation animates it.
		if (element != null && Duration <= 0)
		{
			element.Opacity = this.Value;
		}
	}

	public override void AddAnimation(FrameworkElement element, int transformGroupIndex, IList<AnimationTimeline> animationSet)
	{
		// Opacity is a property of the element itself, so this animation applies only when there
		// is no transform group (-1).
		if (element == null || animationSet == null || transformGroupIndex != -1)
		{
			return;
		}

		if (Duration <= 0)
		{
			return;
		}

		var animation = new DoubleAnimation
		{
			To                = this.Value,
			EasingFunction    = this.EasingType.ToEasingFunction()
		};
		if (this.Delay > 0)
		{
			animation.BeginTime = TimeSpan.FromMilliseconds(this.Delay);
		}
		if (this.Duration > 0)
		{
			animation.Duration = new(TimeSpan.FromMilliseconds(this.Duration));
		}
		Storyboard.SetTarget(animation, element);
		Storyboard.SetTargetProperty(animation, new(UIElement.OpacityProperty));
		animationSet.Add(animation);
	}

	#endregion

	#region Definition Methods

	public override void UpdateFrom(string[] parts)
	{
		base.UpdateFrom(parts);
		if (!parts[4].IsNullOrEmpty())
		{
			this.Value = Convert.ToSingle(parts[4]);
		}
	}

	public override string ToStringRepresentation()
	{
		// Opacity is clamped to 0..1 when written, e.g. 1.3 is stored as 1. The parsed value is
		// not clamped.
		float value = this.Value < 0 ? 0 : (this.Value > 1 ? 1 : this.Value);
		return $"{base.ToStringRepresentation()};{value}";
	}

	#endregion
}
