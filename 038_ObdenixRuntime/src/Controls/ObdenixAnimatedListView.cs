/*
 * Fades each item container in as it is prepared, staggering the starts so items appear one after
 * another within half a second; a zero Duration or a list of 100 or more items skips the
 * animation.
 */
namespace Obdenix.Runtime.Controls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media.Animation;

	public class ObdenixAnimatedListView : ItemsControl
	{
		public TimeSpan Duration
		{
			get => (TimeSpan)GetValue(DurationProperty);
			set => SetValue(DurationProperty, value);
		}

		public static readonly DependencyProperty DurationProperty =
			DependencyProperty.Register(nameof(Duration), typeof(TimeSpan), typeof(ObdenixAnimatedListView),
				new PropertyMetadata(TimeSpan.FromMilliseconds(400)));

		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			if (Duration != TimeSpan.Zero)
			{
				if (this.Items.Count < 100)
				{
					int index = this.ItemContainerGenerator.IndexFromContainer(element);

					// All items share one 500 ms window: with 10 items the step is 50 ms, so index
					// 3 starts at 150 ms.
					var animation = new DoubleAnimation
					{
						From = 0,
						To = 1,
						Duration = Duration,
						BeginTime = TimeSpan.FromMilliseconds(index * (500.0 / this.Items.Count)),

					};

					var target = (UIElement)element;
					// Set hidden first, or the item would show fully opaque while it waits for its
					// BeginTime.
					target.Opacity = 0;

					var storyboard = new Storyboard();
					storyboard.Children.Add(animation);
					Storyboard.SetTarget(storyboard, target);
					Storyboard.SetTargetProperty(storyboard, new PropertyPath(UIElement.OpacityProperty));
					storyboard.Begin();
				}
			}

			base.PrepareContainerForItemOverride(element, item);
		}
	}
}
