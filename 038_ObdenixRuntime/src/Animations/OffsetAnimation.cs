using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Obdenix.Runtime;

/// <summary>
/// Moves the control through the TranslateTransform in its render transform group.
/// </summary>
class OffsetAnimation : CustomAnimation
{
	#region Properties

	public float OffsetX { get; set; }

	public float OffsetY { get; set; }

	#endregion

	#region ICustomAnimation Implementation


	public override void SetTransform(Transform transform)
	{
		// Only with a zero duration are the offsets set at once; otherwise the values come from
		// AddAnimation.
		if (transform is TranslateTransform t && Duration <= 0)
		{
			t.X = this.OffsetX;
			t.Y = this.OffsetY;
		}
	}

	public override void AddAnimation(FrameworkElement element, int transformGroupIndex, IList<AnimationTimeline> animationSet)
	{
		// Needs a transform group index, because the property path addresses
		// RenderTransform.Children by position.
		if (element == null || animationSet == null || transformGroupIndex == -1)
		{
			return;
		}

		if (Duration <= 0)
		{
			return;
		}

		var animationX = new DoubleAnimation
		{
			To                = this.OffsetX,
			EasingFunction    = this.EasingType.ToEasingFunction()
		};
		if (this.Delay > 0)
		{
			animationX.BeginTime = TimeSpan.FromMilliseconds(this.Delay);
		}
		if (this.Duration > 0)
		{
			animationX.Duration = new(TimeSpan.FromMilliseconds(this.Duration));
		}

		Storyboard.SetTarget(animationX, element);
		Storyboard.SetTargetProperty(animationX, new($"RenderTransform.Children[{transformGroupIndex}].X"));
		animationSet.Add(animationX);

		var animationY = new DoubleAnimation
		{
			To                = this.OffsetY,
			EasingFunction    = this.EasingType.ToEasingFunction()
		};
		if (this.Delay > 0)
		{
			animationY.BeginTime = TimeSpan.FromMilliseconds(this.Delay);
		}
		if (this.Duration > 0)
		{
			animationY.Duration = new(TimeSpan.FromMilliseconds(this.Duration));
		}
		Storyboard.SetTarget(animationY, element);
		Storyboard.SetTargetProperty(animationY, new($"RenderTransform.Children[{transformGroupIndex}].Y"));
		animationSet.Add(animationY);
	}

	#endregion

	#region Class Methods

	public override CustomAnimation Clone() => new OffsetAnimation
	{
		Duration   = Duration,
		Delay      = Delay,
		EasingType = EasingType,
		OffsetX    = OffsetX,
		OffsetY    = OffsetY
	};

	#endregion

	#region Definition Methods

	/// <summary>
	/// Offset fields are X at [4] and Y at [5]; both must be present, even if empty.
	/// </summary>
	public override void UpdateFrom(string[] parts)
	{
		base.UpdateFrom(parts);

		if (!parts[4].IsNullOrEmpty())
		{
			this.OffsetX = Convert.ToSingle(parts[4]);
		}

		if (!parts[5].IsNullOrEmpty())
		{
			this.OffsetY = Convert.ToSingle(parts[5]);
		}
	}

	public override string ToStringRepresentation()
	{
		// Zero is written as an empty field, which UpdateFrom reads back as "keep default" (0).
		var offsetX = this.OffsetX == 0 ? string.Empty : this.OffsetX.ToString();
		var offsetY = this.OffsetY == 0 ? string.Empty : this.OffsetY.ToString();
		return $"{base.ToStringRepresentation()};{offsetX};{offsetY}";
	}

	#endregion
}
