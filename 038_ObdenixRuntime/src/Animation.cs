using System.Windows;
using System.Windows.Media.Animation;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime;

/// <summary>
/// Script-facing animation entry points. Overloads without a duration use 500 ms, and those without
/// a delay use 0.
/// </summary>
internal class Animation
{
    public static void FadeIn(DependencyObject element)
    {
        FadeIn(element, 500);
    }
    public static void FadeIn(DependencyObject element, double durationInMilliseconds)
    {
        AnimationHelper.FadeIn(element, durationInMilliseconds);
    }
    public static void FadeOut(DependencyObject element)
    {
        FadeOut(element, 500);
    }
    public static void FadeOut(DependencyObject element, double durationInMilliseconds)
    {
        AnimationHelper.FadeOut(element, durationInMilliseconds);
    }
    public static void FadeInOrOut(bool fadeIn, DependencyObject element)
    {
        if (fadeIn)
        {
            FadeIn(element);
        }
        else
        {
            FadeOut(element);
        }
    }
    public static void FadeInOrOut(bool fadeIn, DependencyObject element, double durationInMilliseconds)
    {
        if (fadeIn)
        {
            FadeIn(element, durationInMilliseconds);
        }
        else
        {
            FadeOut(element, durationInMilliseconds);
        }
    }
    /// <summary>
    /// Offsets are ignored; this runtime substitutes a 500 ms fade and logs a warning on every
    /// call.
    /// </summary>
    public static void PopIn(DependencyObject element, double fromVerticalOffset, double fromHorizontalOffset)
    {
        AnimationHelper.FadeIn(element, 500);
        Log.Warning("PopIn animation type is currently not supported for this runtime type.");
    }
    /// <summary>
    /// Falls back to a 500 ms fade-out and warns on every call.
    /// </summary>
    public static void PopOut(DependencyObject element)
    {
        AnimationHelper.FadeOut(element, 500);
        Log.Warning("PopOut animation type is currently not supported for this runtime type.");
    }
    public static void PopInOrOut(bool popIn, DependencyObject element, double fromVerticalOffset, double fromHorizontalOffset)
    {
        if (popIn)
        {
            PopIn(element, fromVerticalOffset, fromHorizontalOffset);
        }
        else
        {
            PopOut(element);
        }
    }
    public static void MoveX(DependencyObject element, double from, double to, double durationInMilliseconds)
    {
        AnimationHelper.MoveX(element, from, to, durationInMilliseconds, 0);
    }
    public static void MoveX(DependencyObject element, double from, double to, double durationInMilliseconds, double delayInMilliseconds)
    {
        AnimationHelper.MoveX(element, from, to, durationInMilliseconds, delayInMilliseconds);
    }
    public static void MoveX(DependencyObject element, double from, double to, double durationInMilliseconds, double delayInMilliseconds, EaseFunction easingFunction)
    {
        AnimationHelper.MoveX(element, from, to, durationInMilliseconds, delayInMilliseconds, easingFunction);
    }
    public static void MoveY(DependencyObject element, double from, double to, double durationInMilliseconds)
    {
        AnimationHelper.MoveY(element, from, to, durationInMilliseconds, 0);
    }
    public static void MoveY(DependencyObject element, double from, double to, double durationInMilliseconds, double delayInMilliseconds)
    {
        AnimationHelper.MoveY(element, from, to, durationInMilliseconds, delayInMilliseconds);
    }
    public static void MoveY(DependencyObject element, double from, double to, double durationInMilliseconds, double delayInMilliseconds, EaseFunction easingFunction)
    {
        AnimationHelper.MoveY(element, from, to, durationInMilliseconds, delayInMilliseconds, easingFunction);
    }
    public static void MoveXY(DependencyObject element, double fromX, double toX, double fromY, double toY, double durationInMilliseconds)
    {
        AnimationHelper.MoveXY(element, fromX, toX, fromY, toY, durationInMilliseconds, 0);
    }
    public static void MoveXY(DependencyObject element, double fromX, double toX, double fromY, double toY, double durationInMilliseconds, double delayInMilliseconds)
    {
        AnimationHelper.MoveXY(element, fromX, toX, fromY, toY, durationInMilliseconds, delayInMilliseconds);
    }
    public static void MoveXY(DependencyObject element, double fromX, double toX, double fromY, double toY, double durationInMilliseconds, double delayInMilliseconds, EaseFunction easingFunctionX, EaseFunction easingFunctionY)
    {
        AnimationHelper.MoveXY(element, fromX, toX, fromY, toY, durationInMilliseconds, delayInMilliseconds, easingFunctionX, easingFunctionY);
    }
}

/// <summary>
/// Represents a back animation ease function. It gers its name from backing up before continuing forward.
/// </summary>
internal class BackEaseFunction : EaseFunction
{
    /// <summary>
    /// Sets up a new back ease function class with a amplitude value of 0.5.
    /// </summary>
    /// <param name="easingMode">Mode to parse ease function with. For example <see cref="EasingMode.EaseIn"/>.</param>
    public BackEaseFunction(EasingMode easingMode)
    {
        // Amplitude sets how far the motion runs backwards before moving to the target; 0 gives no
        // overshoot.
        EasingFunction = new BackEase
        {
            EasingMode = easingMode,

            // a smaller value should result in less back of animation
            Amplitude = 0.5d
        };
    }

    /// <summary>
    /// Sets up a new back ease function class with a custom amplitude value.
    /// </summary>
    /// <param name="easingMode">Mode to parse ease function with. For example <see cref="EasingMode.EaseIn"/>.</param>
    /// <param name="amplitude">Custom amplitude of the back animation which determines how strong the back animation will look..</param>
    public BackEaseFunction(EasingMode easingMode, double amplitude)
    {
        EasingFunction = new BackEase
        {
            EasingMode = easingMode,

            // a smaller value should result in less back of animation
            Amplitude = amplitude
        };
    }
}

/// <summary>
/// Represents a bouncing animation ease function. Its animation will bounce instead of forcefully pulling objects into its target point. .
/// </summary>
internal class BounceEaseFunction : EaseFunction
{
    /// <summary>
    /// Sets up a new bounce ease function class with 2 bounces and a bounciness of 1.5.
    /// </summary>
    /// <param name="easingMode">Mode to parse ease function with. For example <see cref="EasingMode.EaseIn"/>.</param>
    public BounceEaseFunction(EasingMode easingMode)
    {
        // Bounces counts the rebounds. Bounciness is how much each rebound shrinks relative to the
        // one before.
        EasingFunction = new BounceEase
        {
            EasingMode = easingMode,
            Bounces = 2,
            Bounciness = 1.5d
        };
    }

    /// <summary>
    /// Sets up a new bounce ease function class with a custom amount of bounces and a bounciness of 1.5.
    /// </summary>
    /// <param name="easingMode">Mode to parse ease function with. For example <see cref="EasingMode.EaseIn"/>.</param>
    /// <param name="bounces">Custom amount of bounces.</param>
    public BounceEaseFunction(EasingMode easingMode, int bounces)
    {
        EasingFunction = new BounceEase
        {
            EasingMode = easingMode,
            Bounces = bounces,
            Bounciness = 1.5d
        };
    }

    /// <summary>
    /// Sets up a new bounce ease function class with a custom amount of bounces and a custom bounciness.
    /// </summary>
    /// <param name="easingMode">Mode to parse ease function with. For example <see cref="EasingMode.EaseIn"/>.</param>
    /// <param name="bounces">Custom amount of bounces.</param>
    /// <param name="bounciness">Custom value for how bouncy the animation should be.</param>
    public BounceEaseFunction(EasingMode easingMode, int bounces, double bounciness)
    {
        EasingFunction = new BounceEase
        {
            EasingMode = easingMode,
            Bounces = bounces,
            Bounciness = bounciness
        };
    }

    /// <summary>
    /// Gets the default bounce ease function with <see cref="EasingMode.EaseOut"/> as the easing mode.
    /// </summary>
    public static BounceEaseFunction Default { get; } = new(EasingMode.EaseOut, 2, 4);
}
