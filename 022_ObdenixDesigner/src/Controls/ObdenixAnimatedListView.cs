/*
 * Items control that fades each item container from transparent to opaque as the container is
 * prepared. The fade starts are staggered so items appear one after another.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Obdenix.Designer.Controls
{
    public class ObdenixAnimatedListView : ItemsControl
    {
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register(
                nameof(Duration), typeof(TimeSpan), typeof(ObdenixAnimatedListView),
                new PropertyMetadata(TimeSpan.FromMilliseconds(400.0)));

        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // Animation is skipped when Duration is zero or the list holds 100 or more items, and
            // those containers show at once.
            if (Duration != TimeSpan.Zero && Items.Count < 100)
            {
                var index = ItemContainerGenerator.IndexFromContainer(element);

                // Start delays are spread across 500 ms whatever the item count. For example, with
                // 10 items, index 3 waits 3 × 50 = 150 ms and then fades over Duration, which is
                // 400 ms by default.
                var animation = new DoubleAnimation
                {
                    From = 0.0,
                    To = 1.0,
                    Duration = Duration,
                    BeginTime = TimeSpan.FromMilliseconds(index * (500.0 / Items.Count))
                };

                var uiElement = ((UIElement)element);
                // Opacity is zeroed before the storyboard starts, so a delayed item stays hidden
                // while it waits for its BeginTime.
                uiElement.Opacity = 0.0;
                var storyboard = new Storyboard();
                storyboard.Children.Add(animation);
                Storyboard.SetTarget(storyboard, uiElement);
                Storyboard.SetTargetProperty(storyboard, new PropertyPath(OpacityProperty));
                storyboard.Begin();
            }
            base.PrepareContainerForItemOverride(element, item);
        }
    }
}
