/*
 * Base for animation steps that share a duration, delay and easing type, with a
 * semicolon-separated text form for saving and reloading. FromStringRepresentation splits a
 * definition, creates by reflection the class in this namespace named by the first field plus the
 * suffix Animation, and hands the split fields to UpdateFrom. ToStringRepresentation writes the
 * same four-field layout back, leaving default values empty. Subclasses override the empty hook
 * methods to apply their effect to an element, a transform or an animation list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Obdenix.Runtime
{
    internal abstract class CustomAnimation
    {
        /// <summary>
        /// ToStringRepresentation omits a Duration equal to this value, and a reload restores it
        /// through the property initializer.
        /// </summary>
        public const double DefaultDuration = 500;

        protected CustomAnimation() : this(null)
        {
        }

        protected CustomAnimation(string displayName)
        {
            if (displayName.IsNullOrWhiteSpace())
            {
                // A class named ZoomAnimation, for example, gets the display name Zoom.
                displayName = this.GetType().Name.Replace("Animation", string.Empty);
            }

            this.DisplayName = displayName;
        }

        /// <summary>
        /// A copy with the same settings, so an animation set can be cloned step by step.
        /// </summary>
        public abstract CustomAnimation Clone();

        public string DisplayName { get; }

        public double Duration { get; set; } = DefaultDuration;

        public double Delay { get; set; }

        public CustomAnimationEasingTypes EasingType { get; set; }

        /// <summary>
        /// Returns the concrete runtime type unless a subclass overrides it to report a shared
        /// type.
        /// </summary>
        public virtual Type GroupType { get { return this.GetType(); } }

        /// <summary>
        /// Two animations are equal when they share a runtime type and every public property
        /// matches by that value's own Equals; a null on this side with a non-null on the other
        /// fails.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            foreach (var prop in this.GetType().GetProperties())
            {
                var ownValue = prop.GetValue(this);
                var otherValue = prop.GetValue(obj);

                if (ownValue == null && otherValue != null)
                {
                    return false;
                }

                if (ownValue != null && !ownValue.Equals(otherValue))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// These hooks do nothing here; subclasses override the ones they need.
        /// </summary>
        public virtual void SetPropValue(FrameworkElement element)
        {
        }

        public virtual void SetTransform(Transform transform)
        {
        }

        public virtual void AddAnimation(FrameworkElement element, int transformGroupIndex, IList<AnimationTimeline> animationSet)
        {
        }

        /// <summary>
        /// Expects at least four fields, with index 0 being the type name. A shorter array, an
        /// unparsable number or an unknown easing name throws, and FromStringRepresentation
        /// swallows that. An empty field keeps the current value.
        /// </summary>
        public virtual void UpdateFrom(string[] parts)
        {
            if (!parts[1].IsNullOrEmpty())
            {
                this.Duration = Convert.ToDouble(parts[1]);
            }
            if (!parts[2].IsNullOrEmpty())
            {
                this.Delay = Convert.ToDouble(parts[2]);
            }
            if (!parts[3].IsNullOrEmpty())
            {
                this.EasingType = (CustomAnimationEasingTypes)Enum.Parse(typeof(CustomAnimationEasingTypes), parts[3]);
            }

            // A negative duration is clamped to 0, and a zero duration also clears Delay;
            // "Zoom;-5;200;" ends with Duration 0 and Delay 0.
            if (this.Duration < 0)
            {
                this.Duration = 0;
            }

            if (this.Duration == 0)
            {
                this.Delay = 0;
            }
        }

        public virtual string ToStringRepresentation()
        {
            // Default values become empty fields: Duration 500, Delay 100 and Linear easing on
            // ZoomAnimation yield "Zoom;;100;".
            var delay = this.Delay == 0 ? string.Empty : this.Delay.ToString();
            var duration = this.Duration == DefaultDuration ? string.Empty : this.Duration.ToString();
            var easingType = this.EasingType == CustomAnimationEasingTypes.Linear ? string.Empty : this.EasingType.ToString();

            return $"{this.GetType().Name.Replace("Animation", string.Empty)};{duration};{delay};{easingType}";
        }

        public static CustomAnimation FromStringRepresentation(string definition)
        {
            if (!definition.IsNullOrWhiteSpace())
            {
                var parts = definition.Split(';');
                if (parts.Length > 0)
                {
                    try
                    {
                        // Any failure lands in the catch and returns null: a name with no matching
                        // type, a type that is not a CustomAnimation, or bad fields.
                        var animation = Activator.CreateInstance(Type.GetType(typeof(CustomAnimation).Namespace + "." + parts[0] + "Animation")) as CustomAnimation;
                        animation.UpdateFrom(parts);
                        return animation;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return null;
        }
    }
}
