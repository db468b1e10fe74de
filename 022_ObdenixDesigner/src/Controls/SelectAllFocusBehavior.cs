/*
 * Lets a text box or password box select its whole text when it gains focus, switched on through
 * the attached Enable property. Turning Enable on attaches two handlers to the element, and
 * turning it off detaches them. The focus handler selects the text. The mouse handler takes the
 * first click on an unfocused element and turns it into a plain focus call, so the click does not
 * put the caret in place and undo the selection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obdenix.Designer.Controls;

public class SelectAllFocusBehavior
{
    /// <summary>
    /// Defaults to false, so elements are unchanged until Enable is set to true; each change runs
    /// OnEnableChanged.
    /// </summary>
    public static readonly DependencyProperty EnableProperty = DependencyProperty.RegisterAttached("Enable", typeof(bool), typeof(SelectAllFocusBehavior), new FrameworkPropertyMetadata(false, OnEnableChanged));

    public static bool GetEnable(FrameworkElement frameworkElement)
    {
        return (bool)frameworkElement.GetValue(EnableProperty);
    }

    public static void SetEnable(FrameworkElement frameworkElement, bool value)
    {
        frameworkElement.SetValue(EnableProperty, value);
    }

    /// <summary>
    /// Setting true twice subscribes the handlers twice; setting false removes one subscription
    /// each time.
    /// </summary>
    private static void OnEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement fe)
        {
            return;
        }

        if (e.NewValue is not bool)
        {
            return;
        }

        if ((bool)e.NewValue)
        {
            fe.GotFocus += SelectAll;
            fe.PreviewMouseDown += IgnoreMouseButton;
        }
        else
        {
            fe.GotFocus -= SelectAll;
            fe.PreviewMouseDown -= IgnoreMouseButton;
        }
    }

    private static void SelectAll(object sender, RoutedEventArgs e)
    {
        // GotFocus is a routed event, so on a container the original source is the inner box that
        // actually got focus; other sources are ignored.
        switch (e.OriginalSource)
        {
            case TextBox t:
                t.SelectAll();
                break;
            case PasswordBox p:
                p.SelectAll();
                break;
        }
    }

    /// <summary>
    /// Once focus is already inside the element, clicks pass through normally, so the user can
    /// still place the caret or drag a selection.
    /// </summary>
    private static void IgnoreMouseButton(object sender, MouseButtonEventArgs e)
    {
        if (sender is not FrameworkElement fe)
        {
            return;
        }

        if (fe.IsKeyboardFocusWithin)
        {
            return;
        }

        // Handling the press stops the box's own mouse logic, and Focus then raises GotFocus,
        // which selects all.
        e.Handled = true;
        fe.Focus();
    }
}
