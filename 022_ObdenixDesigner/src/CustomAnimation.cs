using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer;

abstract class CustomAnimation
{
	#region Properties

	/// <summary>
	/// Milliseconds. ToStringRepresentation writes an empty duration field for this value, and
	/// UpdateFrom keeps it when the field is empty.
	/// </summary>
	public const double DefaultDuration = 500;

	#endregion

	#region Abstract Methods

	/// <summary>
	/// Duplicate an animation.
	/// </summary>
	/// <returns></returns>
	public abstract CustomAnimation Clone();


	/// <summary>
	/// The display name for this custom animation.
	/// </summary>
	public string DisplayName { get; }

	/// <summary>
	/// Animation duration in (ms) ; default is 500 ms.
	/// </summary>
	public double Duration { get; set; } = DefaultDuration;

	/// <summary>
	/// Animation delay in (ms) ; default is 0 ms.
	/// </summary>
	public double Delay { get; set; }

	/// <summary>
	/// Animation easing type ; default is Default (no easing, linear)
	/// </summary>
	public CustomAnimationEasingTypes EasingType { get; set; }

	#endregion

	#region ICustomAnimation, Basic Methods Implementation

	/// <summary>
	/// The group type for this animation.
	/// </summary>
	public virtual Type GroupType => GetType();

	protected CustomAnimation() : this(null)
	{
	}

	/// <summary>
	/// Without a display name, the type name minus "Animation" is used, e.g. "RotateAnimation"
	/// becomes "Rotate".
	/// </summary>
	protected CustomAnimation(string displayName)
	{
		if (displayName.IsNullOrWhiteSpace())
		{
			displayName = this.GetType().Name.Replace("Animation", string.Empty);
		}

		this.DisplayName = displayName;
	}

	#endregion

	#region Virtual Methods

	/// <summary>
	/// Define some default values for this animation.
	/// </summary>
	/// <param name="model">The ControlInfo where this animation should be applied for.</param>
	public virtual void SetDefaultValuesBasedOnModel(DataModels.ControlInfo model) {}

	/// <summary>
	/// This method changes properties on a control like opacity.
	/// </summary>
	/// <param name="element">The control to animate.</param>
	public virtual void SetPropValue(FrameworkElement element) {}

	/// <summary>
	/// This method changes transform proeprties of the RenderTransformGroup, like TranslateTransform.
	/// </summary>
	/// <param name="transform">The transform to modify.</param>
	public virtual void SetTransform(Transform transform) {}

	/// <summary>
	/// This method adds DoubleAnimations to a given animation set.
	/// </summary>
	/// <param name="element">The control where this animation is applied for.</param>
	/// <param name="transformGroupIndex">The index in transform group of the transform this animation is applied for; -1 means no transform group.</param>
	/// <param name="animationSet">Storyboard timelines.</param>
	public virtual void AddAnimation(FrameworkElement element, int transformGroupIndex, IList<AnimationTimeline> animationSet) {}

	#endregion

	#region Definition Methods

	/// <summary>
	/// Expects fields [type;duration;delay;easing;...]. An empty field keeps the current value.
	/// Fewer than four fields throws IndexOutOfRangeException.
	/// </summary>
	public virtual void UpdateFrom(string[] parts)
	{
		// Duration
		if (!parts[1].IsNullOrEmpty())
		{
			this.Duration = Convert.ToDouble(parts[1]);
		}

		// Delay
		if (!parts[2].IsNullOrEmpty())
		{
			this.Delay = Convert.ToDouble(parts[2]);
		}

		// EasingType
		if (!parts[3].IsNullOrEmpty())
		{
			this.EasingType = (CustomAnimationEasingTypes) Enum.Parse(typeof(CustomAnimationEasingTypes), parts[3]);
		}

		// Duration
		// Some negative durations lead to infinite animations, but this is not wanted
		if (this.Duration < 0)
		{
			this.Duration = 0;
		}

		// Since a duration of 0 leads to no animation,
		// we should force a delay of zero in that case;
		// otherwise no change will be applied at all, regardlesss of the delay...
		if (this.Duration == 0)
		{
			this.Delay = 0;
		}
	}

	/// <summary>
	/// Default values are written as empty fields, e.g. a 500 ms linear animation with no delay
	/// gives "Rotate;;;".
	/// </summary>
	public virtual string ToStringRepresentation()
	{
		var delay = this.Delay == 0 ? string.Empty : this.Delay.ToString();
		var duration = this.Duration == DefaultDuration ? string.Empty : this.Duration.ToString();
		var easing = this.EasingType == CustomAnimationEasingTypes.Default ? string.Empty : this.EasingType.ToString();
		// The first field must match the class name without "Animation", because
		// FromStringRepresentation rebuilds the type name from it.
		return $"{this.GetType().Name.Replace("Animation", string.Empty)};{duration};{delay};{easing}";
	}

	/// <summary>
	/// Returns null for blank input, an unknown type name or any parse failure; errors are logged,
	/// not thrown.
	/// </summary>
	public static CustomAnimation FromStringRepresentation(string definition)
	{
		if (!definition.IsNullOrWhiteSpace())
		{
			var values = definition.Split(';');
			if (values.Length > 0)
			{
				try
				{
					// Resolves the type by name inside the Obdenix.Designer namespace and needs a
					// public parameterless constructor.
					var animation = Activator.CreateInstance(Type.GetType("Obdenix.Designer." + values[0] + "Animation")) as CustomAnimation;
					animation.UpdateFrom(values);
					return animation;
				}
				catch (Exception e)
				{
					LogHelper.Error("Unable to parse custom animations from string representation. [" + e.Message + "]");
				}
			}
		}

		return null;
	}

	#endregion

	/// <summary>
	/// Compares every public property by value, so two animations of the same type with equal
	/// settings are equal.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (obj == null || this.GetType() != obj.GetType())
		{
			return false;
		}

		var properties = this.GetType().GetProperties();
		foreach (PropertyInfo p in properties)
		{
			var v1 = p.GetValue(this);
			var v2 = p.GetValue(obj);
			if (v1 == null && v2 != null)
			{
				return false;
			}
			if (v1 != null && !v1.Equals(v2))
			{
				return false;
			}
		}
		return true;
	}
}
