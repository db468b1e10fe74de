/*
 * Builds and immediately starts WPF storyboards that fade an element's Opacity or slide it through
 * a TranslateTransform. Each method returns the running Storyboard so callers can stop it or watch
 * it. Every method follows the same steps: create a DoubleAnimation whose duration passes through
 * OrMin with MinimumDurationInMilliseconds, and set BeginTime only for a positive delay. It then
 * binds the animation to the element and a property path, wraps it in a new Storyboard, attaches
 * the optional Completed handler and calls Begin. The move methods also replace the element's
 * RenderTransform, and they return null without animating when the target is not a
 * FrameworkElement.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Obdenix.Runtime
{
    static class AnimationHelper
    {
        /// <summary>
        /// Passed to OrMin with each requested duration before that duration becomes an animation's
        /// Duration.
        /// </summary>
        public const double MinimumDurationInMilliseconds = 50;

        /// <summary>
        /// Fades Opacity from 0 to 1. With the default FillBehavior.Stop the animation releases
        /// Opacity when it ends, so the element shows its base opacity again; pass HoldEnd to keep
        /// it at 1. Example: FadeIn(e, 300, 100) waits 100 ms, then animates for the duration given
        /// by 300.OrMin(50).
        /// </summary>
        public static Storyboard FadeIn(DependencyObject element, double durationInMilliseconds, double delayInMilliseconds = 0, FillBehavior fillBehavior = FillBehavior.Stop, EventHandler completeAction = null)
        {
            var animation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = new Duration(TimeSpan.FromMilliseconds(durationInMilliseconds.OrMin(MinimumDurationInMilliseconds))),
                FillBehavior = fillBehavior,
            };

            // A zero or negative delay leaves BeginTime at its default of zero, so the animation
            // starts as soon as Begin is called.
            if (delayInMilliseconds > 0)
            {
                animation.BeginTime = TimeSpan.FromMilliseconds(delayInMilliseconds.OrMin(0));
            }

            // The target is set by object reference, so the element needs no name and no
            // namescope.
            Storyboard.SetTarget(animation, element);
            Storyboard.SetTargetProperty(animation, new PropertyPath("Opacity"));

            var storyboard = new Storyboard();
            storyboard.Children.Add(animation);

            // The handler is attached before Begin and is never removed, so it stays on this
            // storyboard instance.
            if (completeAction != null)
            {
                storyboard.Completed += completeAction;
            }

            // Begin is called here, so the returned storyboard is already running; calling Begin
            // on it again restarts it.
            storyboard.Begin();

            return storyboard;
        }

        /// <summary>
        /// Mirror of FadeIn, animating Opacity from 1 down to 0. With the default FillBehavior.Stop
        /// the element becomes visible again at its base opacity once the fade ends. Callers that
        /// want it to stay hidden pass HoldEnd, or set Opacity or Visibility in completeAction.
        /// </summary>
        public static Storyboard FadeOut(DependencyObject element, double durationInMilliseconds, double delayInMilliseconds = 0, FillBehavior fillBehavior = FillBehavior.Stop, EventHandler completeAction = null)
        {
            var animation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = new Duration(TimeSpan.FromMilliseconds(durationInMilliseconds.OrMin(MinimumDurationInMilliseconds))),
                FillBehavior = fillBehavior,
            };

            if (delayInMilliseconds > 0)
            {
                animation.BeginTime = TimeSpan.FromMilliseconds(delayInMilliseconds.OrMin(0));
            }

            Storyboard.SetTarget(animation, element);
            Storyboard.SetTargetProperty(animation, new PropertyPath("Opacity"));

            var storyboard = new Storyboard();
            storyboard.Children.Add(animation);

            if (completeAction != null)
            {
                storyboard.Completed += completeAction;
            }

            storyboard.Begin();

            return storyboard;
        }

        /// <summary>
        /// Slides the element horizontally from 'from' to 'to' through a TranslateTransform. No
        /// FillBehavior is set, so WPF's default HoldEnd keeps the element at 'to' after the
        /// animation. easingFunction is unwrapped through its EasingFunction property; when it is
        /// null the motion is linear.
        /// </summary>
        public static Storyboard MoveX(DependencyObject element, double from, double to, double durationInMilliseconds, double delayInMilliseconds = 0, EaseFunction easingFunction = null, EventHandler completeAction = null)
        {
            var animation = new DoubleAnimation
            {
                From = from,
                To = to,
                Duration = new Duration(TimeSpan.FromMilliseconds(durationInMilliseconds.OrMin(MinimumDurationInMilliseconds))),
            };

            if (delayInMilliseconds > 0)
            {
                animation.BeginTime = TimeSpan.FromMilliseconds(delayInMilliseconds.OrMin(0));
            }

            if (easingFunction != null)
            {
                animation.EasingFunction = easingFunction.EasingFunction;
            }

            // The property path below resolves only when RenderTransform is a TranslateTransform,
            // so a new one is assigned first. This discards any transform already on the element,
            // and because X starts at 'from', the element already sits there during any delay.
            if (element is FrameworkElement fe)
            {
                fe.RenderTransform = new TranslateTransform
                {
                    X = from,
                };

                Storyboard.SetTarget(animation, element);
                Storyboard.SetTargetProperty(animation, new PropertyPath("(FrameworkElement.RenderTransform).(TranslateTransform.X)"));

                var storyboard = new Storyboard();
                storyboard.Children.Add(animation);

                if (completeAction != null)
                {
                    storyboard.Completed += completeAction;
                }

                storyboard.Begin();

                return storyboard;
            }

            // Elements that are not FrameworkElement get no animation and a null result, so
            // callers must check the return value before using it.
            return null;
        }

        /// <summary>
        /// Vertical counterpart of MoveX, with the same transform replacement, the same HoldEnd
        /// default and the same null return for targets that are not FrameworkElement.
        /// </summary>
        public static Storyboard MoveY(DependencyObject element, double from, double to, double durationInMilliseconds, double delayInMilliseconds = 0, EaseFunction easingFunction = null, EventHandler completeAction = null)
        {
            var animation = new DoubleAnimation
            {
                From = from,
                To = to,
                Duration = new Duration(TimeSpan.FromMilliseconds(durationInMilliseconds.OrMin(MinimumDurationInMilliseconds))),
            };

            if (delayInMilliseconds > 0)
            {
                animation.BeginTime = TimeSpan.FromMilliseconds(delayInMilliseconds.OrMin(0));
            }

            if (easingFunction != null)
            {
                animation.EasingFunction = easingFunction.EasingFunction;
            }

            if (element is FrameworkElement fe)
            {
                fe.RenderTransform = new TranslateTransform
                {
                    Y = from,
                };

                Storyboard.SetTarget(animation, element);
                Storyboard.SetTargetProperty(animation, new PropertyPath("(FrameworkElement.RenderTransform).(TranslateTransform.Y)"));

                var storyboard = new Storyboard();
                storyboard.Children.Add(animation);

                if (completeAction != null)
                {
                    storyboard.Completed += completeAction;
                }

                storyboard.Begin();

                return storyboard;
            }

            return null;
        }

        /// <summary>
        /// Moves along both axes at once. X and Y can take separate easing functions, but they
        /// share one duration and one delay.
        /// </summary>
        public static Storyboard MoveXY(DependencyObject element, double fromX, double toX, double fromY, double toY, double durationInMilliseconds, double delayInMilliseconds = 0, EaseFunction easingFunctionX = null, EaseFunction easingFunctionY = null, EventHandler completeAction = null)
        {
            var animationX = new DoubleAnimation
            {
                From = fromX,
                To = toX,
                Duration = new Duration(TimeSpan.FromMilliseconds(durationInMilliseconds.OrMin(MinimumDurationInMilliseconds))),
            };

            if (delayInMilliseconds > 0)
            {
                animationX.BeginTime = TimeSpan.FromMilliseconds(delayInMilliseconds.OrMin(0));
            }

            var animationY = new DoubleAnimation
            {
                From = fromY,
                To = toY,
                Duration = new Duration(TimeSpan.FromMilliseconds(durationInMilliseconds.OrMin(MinimumDurationInMilliseconds))),
            };

            if (delayInMilliseconds > 0)
            {
                animationY.BeginTime = TimeSpan.FromMilliseconds(delayInMilliseconds.OrMin(0));
            }

            if (easingFunctionX != null)
            {
                animationX.EasingFunction = easingFunctionX.EasingFunction;
            }

            if (easingFunctionY != null)
            {
                animationY.EasingFunction = easingFunctionY.EasingFunction;
            }

            if (element is FrameworkElement fe)
            {
                // One TranslateTransform carries both starting offsets, since the two animation
                // paths address different properties of the same transform.
                fe.RenderTransform = new TranslateTransform
                {
                    X = fromX,
                    Y = fromY,
                };

                Storyboard.SetTarget(animationX, element);
                Storyboard.SetTargetProperty(animationX, new PropertyPath("(FrameworkElement.RenderTransform).(TranslateTransform.X)"));

                Storyboard.SetTarget(animationY, element);
                Storyboard.SetTargetProperty(animationY, new PropertyPath("(FrameworkElement.RenderTransform).(TranslateTransform.Y)"));

                // Both animations sit in one storyboard, so they start together and Completed
                // fires once, after both have finished.
                var storyboard = new Storyboard();
                storyboard.Children.Add(animationX);
                storyboard.Children.Add(animationY);

                if (completeAction != null)
                {
                    storyboard.Completed += completeAction;
                }

                storyboard.Begin();

                return storyboard;
            }

            return null;
        }
    }
}
