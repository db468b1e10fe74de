/*
 * An ItemsControl whose code adds only a bindable Duration dependency property, defaulting to 400
 * milliseconds.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls.Runtime;

public class ObdenixAnimatedListView : ItemsControl
{
    public static readonly DependencyProperty DurationProperty =
       DependencyProperty.Register("Duration", typeof(TimeSpan),
       typeof(ObdenixAnimatedListView), new PropertyMetadata(TimeSpan.FromMilliseconds(400)));

    public TimeSpan Duration
    {
        get => (TimeSpan)GetValue(DurationProperty);
        set => SetValue(DurationProperty, value);
    }
}
