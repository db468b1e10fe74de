/*
 * Animation that produces a damped, oscillating angle in degrees for a double-typed target
 * property.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using Obdenix.BuildingBlocks;

namespace Obdenix.BuildingBlocks;

public class WiggleAnimation : AnimationTimeline
{
    public static readonly DependencyProperty HeightProperty =
        DependencyProperty.Register(nameof(Height), typeof(double), typeof(WiggleAnimation),
            new FrameworkPropertyMetadata(100d));

    public const double Wiggles = 3.0;

    public const double Displacement = 10.0;

    public override Type TargetPropertyType => typeof(double);

    public double Height
    {
        get => (double)GetValue(HeightProperty);
        set => SetValue(HeightProperty, value);
    }

    protected override Freezable CreateInstanceCore()
    {
        return new WiggleAnimation();
    }

    public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue,
        AnimationClock animationClock)
    {
        // The peak angle is the one whose tangent is Displacement over Height, converted to
        // degrees. With the default Height of 100 that is atan(0.1), about 5.71 degrees.
        var maxWiggleAngle = Math.Atan(Displacement / Height) / Math.PI * 180.0;
        var animationClockOpacity = animationClock.CurrentProgress.Value;
        // The sine runs Wiggles half-cycles over the clock's progress, while (1 - progress)
        // shrinks the amplitude to zero. For example, at progress 1/6 the sine is 1 and the factor
        // is 5/6, giving Math.Round(4.76) = 5 degrees; at progress 1 the angle is 0.
        var angle = Math.Round(Math.Sin(animationClockOpacity * Math.PI * Wiggles) *
                               (1.0 - animationClockOpacity) * maxWiggleAngle);
        return angle;
    }
}
