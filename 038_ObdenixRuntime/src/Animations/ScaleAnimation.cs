using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Obdenix.Runtime
{
    class ScaleAnimation : CustomAnimation
    {
        #region Properties

        /// <summary>
        /// A scale of 1 means unchanged size.
        /// </summary>
        public float ScaleX { get; set; } = 1;

        public float ScaleY { get; set; } = 1;

        public float CenterX { get; set; }

        public float CenterY { get; set; }

        #endregion

        #region ICustomAnimation Implementation


        public override void SetTransform(System.Windows.Media.Transform transform)
        {
            if (transform is ScaleTransform t)
            {
                // The center is always applied, even when the scale is animated, so the scaling
                // pivots correctly.
                t.CenterX = this.CenterX;
                t.CenterY = this.CenterY;

                if (this.Duration <= 0)
                {
                    t.ScaleX = this.ScaleX;
                    t.ScaleY = this.ScaleY;
                }
            }
        }

        public override void AddAnimation(FrameworkElement element, int transformGroupIndex, IList<AnimationTimeline> animationSet)
        {
            // Needs a transform group index, because the property paths address
            // RenderTransform.Children by position.
            if (element == null || animationSet == null || transformGroupIndex == -1)
            {
                return;
            }

            if (this.Duration <= 0)
            {
                return;
            }

            // X and Y get separate timelines with the same timing and easing, so they scale
            // together.
            var animationScaleX = new DoubleAnimation
            {
                To                = this.ScaleX,
                EasingFunction    = this.EasingType.ToEasingFunction()
            };
            if (this.Delay > 0)
            {
                animationScaleX.BeginTime = TimeSpan.FromMilliseconds(this.Delay);
            }
            if (this.Duration > 0)
            {
                animationScaleX.Duration = new(TimeSpan.FromMilliseconds(this.Duration));
            }
            Storyboard.SetTarget(animationScaleX, element);
            Storyboard.SetTargetProperty(animationScaleX, new($"RenderTransform.Children[{transformGroupIndex}].ScaleX"));
            animationSet.Add(animationScaleX);

            var animationScaleY = new DoubleAnimation
            {
                To                = this.ScaleY,
                EasingFunction    = this.EasingType.ToEasingFunction()
            };
            if (this.Delay > 0)
            {
                animationScaleY.BeginTime = TimeSpan.FromMilliseconds(this.Delay);
            }
            if (this.Duration > 0)
            {
                animationScaleY.Duration = new(TimeSpan.FromMilliseconds(this.Duration));
            }
            Storyboard.SetTarget(animationScaleY, element);
            Storyboard.SetTargetProperty(animationScaleY, new($"RenderTransform.Children[{transformGroupIndex}].ScaleY"));
            animationSet.Add(animationScaleY);
        }

        #endregion

        #region Class Methods

        public override CustomAnimation Clone() => new ScaleAnimation
        {
            Duration   = Duration,
            Delay      = Delay,
            EasingType = EasingType,
            ScaleX     = ScaleX,
            ScaleY     = ScaleY,
            CenterX    = CenterX,
            CenterY    = CenterY
        };

        #endregion

        #region Definition Methods

        /// <summary>
        /// Field order: ScaleX at [4], ScaleY at [5], CenterX at [6], CenterY at [7].
        /// </summary>
        public override void UpdateFrom(string[] parts)
        {
            base.UpdateFrom(parts);

            if (!parts[4].IsNullOrEmpty())
            {
                this.ScaleX = Convert.ToSingle(parts[4]);
            }

            if (!parts[5].IsNullOrEmpty())
            {
                this.ScaleY = Convert.ToSingle(parts[5]);
            }

            if (!parts[6].IsNullOrEmpty())
            {
                this.CenterX = Convert.ToSingle(parts[6]);
            }

            if (!parts[7].IsNullOrEmpty())
            {
                this.CenterY = Convert.ToSingle(parts[7]);
            }
        }

        public override string ToStringRepresentation()
        {
            // Only a zero center is written as an empty field. On reading, an empty field keeps
            // the property default; scales are always written so a scale of 0 comes back as 0.
            var scaleX  = this.ScaleX.ToString();
            var scaleY  = this.ScaleY.ToString();
            var centerX = this.CenterX == 0 ? string.Empty : this.CenterX.ToString();
            var centerY = this.CenterY == 0 ? string.Empty : this.CenterY.ToString();
            return $"{base.ToStringRepresentation()};{scaleX};{scaleY};{centerX};{centerY}";
        }

        #endregion
    }
}
