using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Obdenix.Runtime;

/// <summary>
/// Rotates by Value degrees around (CenterX, CenterY) through the RotateTransform in the group.
/// </summary>
class RotateAnimation : CustomAnimation
{
	#region Properties

	public float Value { get; set; }

	public float CenterX { get; set; }

	public float CenterY { get; set; }

	#endregion

	#region ICustomAnimation Implementation


	public override void SetTransform(System.Windows.Media.Transform transform)
	{
		if (transform is RotateTransform t)
		{
			// The center is always applied, even when the angle is animated, so the rotation
			// pivots correctly.
			t.CenterX = this.CenterX;
			t.CenterY = this.CenterY;

			if (Duration <= 0)
			{
				t.Angle = this.Value;
			}
		}
	}

	public override void AddAnimation(FrameworkElement element, int transformGroupIndex, IList<AnimationTimeline> animationSet)
	{
		if (element == null || animationSet == null || transformGroupIndex == -1)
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
		Storyboard.SetTargetProperty(animation, new($"RenderTransform.Children[{transformGroupIndex}].Angle"));
		animationSet.Add(animation);
	}

	#endregion

	#region Class Methods

	public override CustomAnimation Clone() => new RotateAnimation
	{
		Duration   = Duration,
		Delay      = Delay,
		EasingType = EasingType,
		Value      = Value,
		CenterX    = CenterX,
		CenterY    = CenterY
	};

	#endregion

	#region Definition Methods

	public override void UpdateFrom(string[] parts)
	{
		base.UpdateFrom(parts);

		// Field order: angle at [4], CenterX at [5], CenterY at [6].
		if (!parts[4].IsNullOrEmpty())
		{
			this.Value = Convert.ToSingle(parts[4]);
		}

		if (!parts[5].IsNullOrEmpty())
		{
			this.CenterX = Convert.ToSingle(parts[5]);
		}

		if (!parts[6].IsNullOrEmpty())
		{
			this.CenterY = Convert.ToSingle(parts[6]);
		}
	}

	public override string ToStringRepresentation()
	{
		var value   = this.Value == 0 ? string.Empty : this.Value.ToString();
		var centerX = this.CenterX == 0 ? string.Empty : this.CenterX.ToString();
		var centerY = this.CenterY == 0 ? string.Empty : this.CenterY.ToString();
		return $"{base.ToStringRepresentation()};{value};{centerX};{centerY}";
	}

	#endregion
}
