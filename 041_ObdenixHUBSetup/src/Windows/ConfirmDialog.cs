using System.Windows;
using System.Windows.Controls;

namespace Obdenix.HUB.Setup.Windows;

/// <summary>
/// Yes/No question in the wizard's style. With a confirmation text, Yes is only enabled once the
/// user ticked that box, for choices that destroy data.
/// </summary>
public sealed class ConfirmDialog : Window
{
    private ConfirmDialog(string title, string message, string? confirmText)
    {
        Title = title;
        Width = 520;
        SizeToContent = SizeToContent.Height;
        ResizeMode = ResizeMode.NoResize;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        var panel = new StackPanel { Margin = new Thickness(20) };
        panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 16) });

        var yes = new Button { Content = "Yes", MinWidth = 90, IsDefault = true, Margin = new Thickness(0, 0, 8, 0) };
        var no = new Button { Content = "No", MinWidth = 90, IsCancel = true };
        yes.Click += (_, _) => DialogResult = true;

        if (!string.IsNullOrEmpty(confirmText))
        {
            var box = new CheckBox { Content = confirmText, Margin = new Thickness(0, 0, 0, 16) };
            yes.IsEnabled = false;
            box.Checked += (_, _) => yes.IsEnabled = true;
            box.Unchecked += (_, _) => yes.IsEnabled = false;
            panel.Children.Add(box);
        }

        var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        buttons.Children.Add(yes);
        buttons.Children.Add(no);
        panel.Children.Add(buttons);
        Content = panel;
    }

    /// <summary>Shows the question modally; true only when the user chose Yes.</summary>
    public static bool Confirm(Window? owner, string title, string message, string? confirmText = null)
    {
        var dialog = new ConfirmDialog(title, message, confirmText);
        if (owner != null && owner.IsLoaded) dialog.Owner = owner;
        return dialog.ShowDialog() == true;
    }
}
