using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Obdenix.Designer.Helpers;

/// <summary>
/// Helpers that start WPF animations on dependency properties, plus opacity and translation
/// storyboards.
/// </summary>
internal static class AnimationHelper
{
    /// <summary>
    /// Lower bound applied through OrMin, so a zero or very short duration still animates. For
    /// example, 20 ms becomes 50 ms.
    /// </summary>
    public const double MinimumDurationInMilliseconds = 50;

    public static void StartAnimation(UIElement animatableElement, DependencyProperty dependencyProperty, double toValue, double animationDurationSeconds)
    {
        StartAnimation(animatableElement, dependencyProperty, toValue, animationDurationSeconds, null);
    }

    /// <summary>
    /// Animates from the property's current value, so the property must hold a double. Any other
    /// value throws on the cast.
    /// </summary>
    public static void StartAnimation(UIElement animatableElement, DependencyProperty dependencyProperty, double toValue, double animationDurationSeconds, EventHandler completedEvent)
    {
        var currentValue = (double)animatableElement.GetValue(dependencyProperty);
        DoubleAnimation animation = new DoubleAnimation()
        {
            From = currentValue,
            To = toValue,
            Duration = TimeSpan.FromSeconds(animationDurationSeconds)
        };
        // On completion the held value is written as a local value before the animation is
        // removed. Without this, the property would fall back to its pre-animation value.
        animation.Completed += (sender, e) => 
        {
            // Setze den Wert der DependencyProperty auf den Endwert der Animation, um die Stelle zu halten, bei der die Animation endet
            animatableElement.SetValue(dependencyProperty, animatableElement.GetValue(dependencyProperty));
            // Lösche danach die Animation
            CancelAnimation(animatableElement, dependencyProperty);

            // The caller's handler runs after the value is pinned, so it sees the final value.
            completedEvent?.Invoke(sender, e);
        };

        // Freeze the animation to improve performance.
        animation.Freeze();

        // Replaces any animation already running on this property.
        animatableElement.BeginAnimation(dependencyProperty, animation);
    }

    public static void CancelAnimation(UIElement animatableElement, DependencyProperty dependencyProperty)
    {
        // Passing null removes the animation from the property.
        animatableElement.BeginAnimation(dependencyProperty, null);
    }

    /// <summary>
    /// Gradually fades in an element.
    /// </summary>
    public static Storyboard FadeIn(DependencyObject element, double durationInMilliseconds, EventHandler completeAction = null)
    {
        // Always starts from opacity 0, whatever the element's current opacity is.
        DoubleAnimation fade = new DoubleAnimation()
        {
            From = 0,
            To = 1,
            Duration = new Duration(TimeSpan.FromMilliseconds(durationInMilliseconds.OrMin(MinimumDurationInMilliseconds)))
        };

        Storyboard.SetTarget(fade, element);
        Storyboard.SetTargetProperty(fade, new PropertyPath(nameof(UIElement.Opacity)));

        var sb = new Storyboard();
        sb.Children.Add(fade);

        // The handler is attached before Begin so a completion is never missed.
        if (completeAction != null)
        {
            sb.Completed += completeAction;
        }

        // The storyboard is already running when returned, so callers can stop or pause it.
        sb.Begin();

        return sb;
    }

    /// <summary>
    /// Gradually fades out an element.
    /// </summary>
    public static Storyboard FadeOut(DependencyObject element, double durationInMilliseconds)
    {
        return FadeOut(element, durationInMilliseconds, 0, null);
    }

    /// <summary>
    /// Gradually fades out an element with a certain delay.
    /// </summary>
    public static Storyboard FadeOut(DependencyObject element, double durationInMilliseconds, double delayInMilliseconds, EventHandler completeAction = null)
    {
        // BeginTime delays the start of the fade. This animation does not change the opacity
        // during the delay.
        DoubleAnimation fade = new DoubleAnimation()
        {
            From = 1,
            To = 0,
            BeginTime = TimeSpan.FromMilliseconds(delayInMilliseconds),
            Duration = new Duration(TimeSpan.FromMilliseconds(durationInMilliseconds.OrMin(MinimumDurationInMilliseconds)))
        };

        Storyboard.SetTarget(fade, element);
        Storyboard.SetTargetProperty(fade, new PropertyPath(nameof(UIElement.Opacity)));

        var sb = new Storyboard();
        sb.Children.Add(fade);

        if (completeAction != null)
        {
            sb.Completed += completeAction;
        }

        sb.Begin();

        return sb;
    }

    /// <summary>
    /// Moves an element on the X axis.
    /// The DependencyObject must be a FrameworkElement.
    /// </summary>
    public static Storyboard MoveX(DependencyObject element, double from, double to, double durationInMilliseconds, IEasingFunction easingFunction, EventHandler completeAction = null)
    {
        DoubleAnimation anim = new DoubleAnimation()
        {
            From = from,
            To = to,
            Duration = new Duration(TimeSpan.FromMilliseconds(durationInMilliseconds.OrMin(MinimumDurationInMilliseconds)))
        };


        if (easingFunction != null)
        {
            anim.EasingFunction = easingFunction;
        }

        // To move an element, we have to add a RenderTransform.
        // Only FrameworkElements support this. If something else is to be moved, don't know how to move it
        // and simply return null;
        if (element is not FrameworkElement frameworkElement)
        {
            return null;
        }
        else
        {
            // Replaces any existing RenderTransform, so other transforms on the element are lost.
            // The element also jumps to 'from' at once.
            frameworkElement.RenderTransform = new TranslateTransform()
            {
                X = from
            };
        }

        // Specify what is to be animated.
        Storyboard.SetTarget(anim, element);
        // This property path only resolves because RenderTransform is the TranslateTransform
        // assigned above.
        Storyboard.SetTargetProperty(anim, new PropertyPath("(FrameworkElement.RenderTransform).(TranslateTransform.X)"));

        var sb = new Storyboard();
        sb.Children.Add(anim);

        if (completeAction != null)
        {
            sb.Completed += completeAction;
        }

        sb.Begin();

        return sb;
    }

    /// <summary>
    /// Moves an element on the Y axis.
    /// </summary>
    public static Storyboard MoveY(DependencyObject element, double from, double to, double durationInMilliseconds, IEasingFunction easingFunction, EventHandler completeAction = null)
    {
        DoubleAnimation anim = new DoubleAnimation()
        {
            From = from,
            To = to,
            Duration = new Duration(TimeSpan.FromMilliseconds(durationInMilliseconds.OrMin(MinimumDurationInMilliseconds)))
        };


        if (easingFunction != null)
        {
            anim.EasingFunction = easingFunction;
        }

        // To move an element, we have to add a RenderTransform.
        // Only FrameworkElements support this. If something else is to be moved, don't know how to move it
        // and simply return null;
        if (element is not FrameworkElement frameworkElement)
        {
            // Elements that are not FrameworkElements get no animation and a null result, so
            // callers must handle null.
            return null;
        }
        else
        {
            // Replaces any existing RenderTransform and places the element at 'from' immediately.
            frameworkElement.RenderTransform = new TranslateTransform()
            {
                Y = from
            };
        }

        // Specify what is to be animated.
        Storyboard.SetTarget(anim, element);
        // Relies on the TranslateTransform assigned just above.
        Storyboard.SetTargetProperty(anim, new PropertyPath("(FrameworkElement.RenderTransform).(TranslateTransform.Y)"));

        var sb = new Storyboard();
        sb.Children.Add(anim);

        if (completeAction != null)
        {
            sb.Completed += completeAction;
        }

        sb.Begin();

        return sb;
    }
}
