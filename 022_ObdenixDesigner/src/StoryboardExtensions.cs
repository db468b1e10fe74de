using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using DependencyObject = System.Windows.DependencyObject;
using FrameworkElement = System.Windows.FrameworkElement;
using TranslateTransform = System.Windows.Media.TranslateTransform;

namespace Obdenix.Designer
{
	/// <summary>
	/// Builds and runs Storyboard animations; the Add methods only append children, so several can
	/// be stacked on one storyboard before it is begun.
	/// </summary>
	internal static class StoryboardExtensions
	{
		/// <summary>
		/// Begins the animation as an awaitable task.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static Task BeginAsync(this Storyboard value)
		{
			// The task completes only through the Completed event, so a storyboard that never
			// completes (for example a forever-repeating one) leaves the task pending forever.
			var tcs = new TaskCompletionSource<bool>();
			if (value == null)
			{
				// A null storyboard yields a faulted task instead of throwing here, so the caller
				// sees the exception only when awaiting.
				tcs.SetException(new ArgumentNullException());
			}
			else
			{
				// Attached an event handler if the animation ends.
				var onCompleteAction = default(EventHandler);
				// The handler removes itself before completing the task, so a storyboard that is
				// begun again does not call SetResult twice, which would throw.
				onCompleteAction = delegate (object s, EventArgs e)
				{
					value.Completed -= onCompleteAction;
					tcs.SetResult(true);
				};
				// The handler is attached before Begin so a completion raised during Begin is not
				// missed.
				value.Completed += onCompleteAction;
				value.Begin();
			}

			return tcs.Task;
		}


		/// <summary>
		/// Adds the fade in animation.
		/// </summary>
		/// <param name="value">Storyboard</param>
		/// <param name="element">Element</param>
		/// <param name="durationInMilliseconds">Duration in [ms]. Min of 50ms.</param>
		/// <param name="delayInMilliseconds">Delay in [ms]. Default is 0ms.</param>
		/// <returns></returns>
		public static void AddFadeInAnimation(this Storyboard value, DependencyObject element, double durationInMilliseconds, double delayInMilliseconds)
		{
			if (value != null)
			{
				// Opacity runs from 0 to 1 no matter what the element's current opacity is, so the
				// element jumps to transparent when the animation starts.
				var animator =
					new DoubleAnimation
					{
						BeginTime = TimeSpan.FromMilliseconds(delayInMilliseconds),
						From = 0,
						To = 1,
						Duration = new Duration(TimeSpan.FromMilliseconds(durationInMilliseconds.OrMin(50))),
					};

				// Setting a target on a null element only fails later, when the storyboard is
				// begun.
				Storyboard.SetTarget(animator, element);
				Storyboard.SetTargetProperty(animator, new PropertyPath(UIElement.OpacityProperty));

				value.Children.Add(animator);
			}
		}


		/// <summary>
		/// Adds the fade out animation.
		/// </summary>
		/// <param name="value">Storyboard</param>
		/// <param name="element">Element</param>
		/// <param name="durationInMilliseconds">Duration in [ms]. Min of 50ms.</param>
		/// <param name="delayInMilliseconds">Delay in [ms]. Default is 0ms.</param>
		/// <returns></returns>
		public static void AddFadeOutAnimation(this Storyboard value, DependencyObject element, double durationInMilliseconds, double delayInMilliseconds)
		{
			if (value != null)
			{
				var animator =
					new DoubleAnimation
					{
						BeginTime = TimeSpan.FromMilliseconds(delayInMilliseconds),
						From = 1,
						To = 0,
						Duration = new Duration(TimeSpan.FromMilliseconds(durationInMilliseconds.OrMin(50))),
					};

				Storyboard.SetTarget(animator, element);
				Storyboard.SetTargetProperty(animator, new PropertyPath(UIElement.OpacityProperty));

				value.Children.Add(animator);
			}
		}


		/// <summary>
		/// Adds the translate X animation. Notes, this is not a layout related animation, just
		/// graphically rendered. This will not change e.g. the position in panels.
		/// </summary>
		/// <param name="value">Storyboard</param>
		/// <param name="element">Element</param>
		/// <param name="from">From [Pixel]</param>
		/// <param name="to">To [Pixel]</param>
		/// <param name="durationInMilliseconds">Duration in [ms]. Min of 50ms.</param>
		/// <param name="easingFunction">Easing animation, which can be null</param>
		/// <returns></returns>
		public static void AddMoveXAnimation(this Storyboard value, DependencyObject element, double from, double to, double durationInMilliseconds, IEasingFunction easingFunction)
		{
			if (value != null)
			{
				var animator =
					new DoubleAnimation
					{
						From = from,
						To = to,
						Duration = new Duration(TimeSpan.FromMilliseconds(durationInMilliseconds.OrMin(50))),
					};

				if (easingFunction != null)
				{
					animator.EasingFunction = easingFunction;
				}

				if (element is FrameworkElement ele)
				{
					// Replaces any existing RenderTransform with a new one set at the start value,
					// so the element sits at "from" before the animation begins; other transforms
					// on the element are lost.
					ele.RenderTransform = new TranslateTransform { X = from };
					Storyboard.SetTarget(animator, element);
					// The property path goes through RenderTransform, so it resolves only while
					// the render transform is a TranslateTransform.
					Storyboard.SetTargetProperty(animator, new PropertyPath("(FrameworkElement.RenderTransform).(TranslateTransform.X)"));
					// Elements that are not a FrameworkElement get no animation, and nothing
					// signals this.
					value.Children.Add(animator);
				}
			}
		}


		/// <summary>
		/// Adds the translate Y animation. Notes, this is not a layout related animation, just
		/// graphically rendered. This will not change e.g. the position in panels.
		/// </summary>
		/// <param name="value">Storyboard</param>
		/// <param name="element">Element</param>
		/// <param name="from">From [Pixel]</param>
		/// <param name="to">To [Pixel]</param>
		/// <param name="durationInMilliseconds">Duration in [ms]. Min of 50ms.</param>
		/// <param name="easingFunction">Easing animation, which can be null</param>
		/// <returns></returns>
		public static void AddMoveYAnimation(this Storyboard value, DependencyObject element, double from, double to, double durationInMilliseconds, IEasingFunction easingFunction)
		{
			if (value != null)
			{
				var animator =
					new DoubleAnimation
					{
						From = from,
						To = to,
						Duration = new Duration(TimeSpan.FromMilliseconds(durationInMilliseconds.OrMin(50))),
					};

				if (easingFunction != null)
				{
					animator.EasingFunction = easingFunction;
				}

				if (element is FrameworkElement ele)
				{
					// Replaces any existing RenderTransform, dropping an X offset set by
					// AddMoveXAnimation on the same element; moving on both axes needs another
					// approach.
					ele.RenderTransform = new TranslateTransform { Y = from };
					Storyboard.SetTarget(animator, element);
					Storyboard.SetTargetProperty(animator, new PropertyPath("(FrameworkElement.RenderTransform).(TranslateTransform.Y)"));
					value.Children.Add(animator);
				}
			}
		}
	}
}
