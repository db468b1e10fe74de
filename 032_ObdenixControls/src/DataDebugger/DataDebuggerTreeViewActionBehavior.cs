/*
 * Attached Command and CommandParameter properties that run a command when the left mouse button
 * is pressed on an element. Setting a Command subscribes to MouseLeftButtonDown and clearing it
 * unsubscribes. The handler reads both values at click time, so later changes to either apply to
 * the next press.
 */
using System.Windows;
using System.Windows.Input;

namespace Obdenix.Controls.DataDebugger;

internal static class DataDebuggerTreeViewActionBehavior
{
    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.RegisterAttached(
            "Command",
            typeof(ICommand),
            typeof(DataDebuggerTreeViewActionBehavior),
            new PropertyMetadata(null, OnCommandChanged));

    public static readonly DependencyProperty CommandParameterProperty =
        DependencyProperty.RegisterAttached(
            "CommandParameter",
            typeof(object),
            typeof(DataDebuggerTreeViewActionBehavior));

    public static ICommand? GetCommand(DependencyObject element)
    {
        return (ICommand?)element.GetValue(CommandProperty);
    }

    public static void SetCommand(DependencyObject element, ICommand? value)
    {
        element.SetValue(CommandProperty, value);
    }

    public static object? GetCommandParameter(DependencyObject element)
    {
        return element.GetValue(CommandParameterProperty);
    }

    public static void SetCommandParameter(DependencyObject element, object? value)
    {
        element.SetValue(CommandParameterProperty, value);
    }

    private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement element)
        {
            return;
        }

        // Removing before adding keeps exactly one subscription when one command replaces another.
        if (e.OldValue != null)
        {
            element.MouseLeftButtonDown -= OnMouseLeftButtonDown;
        }

        if (e.NewValue != null)
        {
            element.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }
    }

    private static void OnMouseLeftButtonDown(object? sender, MouseButtonEventArgs e)
    {
        var element = (DependencyObject)sender!;
        var command = GetCommand(element);
        var parameter = GetCommandParameter(element);

        // When the command runs, marking the event handled stops further ordinary handlers, such
        // as those on ancestors, from reacting to the same press; a command that cannot execute
        // leaves the event untouched.
        if (command != null && command.CanExecute(parameter))
        {
            command.Execute(parameter);
            e.Handled = true;
        }
    }
}
