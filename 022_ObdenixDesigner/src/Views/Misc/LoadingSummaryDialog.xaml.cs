/*
 * Shows the messages of a LoadingSummary as rows, each with a coloured type icon and wrapped text,
 * and closes with OK. The constructor builds all rows once from the summary, and the Loaded
 * handler brings the window to the front. The copy button reads the stored summary again and puts
 * the messages on the clipboard as plain text, one message per line.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Views.Misc;

/// <summary>
/// Dialog showing a summary of the loading process.
/// </summary>
public partial class LoadingSummaryDialog : ObdenixWindow
{
    /// <summary>
    /// Kept so the copy handler can rebuild the message text after construction.
    /// </summary>
    private readonly LoadingSummary _summary;

    public LoadingSummaryDialog(LoadingSummary summary)
    {
        InitializeComponent();
        _summary = summary;
        BuildMessageItems(summary);

        // Setting Topmost to true and then false lifts the window above other windows once without
        // keeping it always on top, and Activate gives it focus.
        Loaded += (_, _) =>
        {
            Topmost = true;
            Topmost = false;
            Activate();
        };
    }

    /// <summary>
    /// Builds a single StackPanel of two-column rows; an empty message list leaves the panel empty.
    /// </summary>
    private void BuildMessageItems(LoadingSummary summary)
    {
        var messagesPanel = new StackPanel();

        for (int i = 0; i < summary.Messages.Count; i++)
        {
            LoadingSummary.Message msg = summary.Messages[i];

            // Container grid: Icon column and Text column
            var container = new ExtendedGrid
            {
                Columns = "Auto,*",
                Margin = new Thickness(0, 8, 0, 8)
            };

            // Icon
            string icon = msg.Type switch
            {
                LoadingSummary.MessageType.Warning => "pb_icon_warning",
                LoadingSummary.MessageType.Error => "pb_icon_cross",
                _ => "pb_icon_info"
            };

            // Any type other than Warning or Error, info included, gets the info icon and the blue
            // colour.
            var iconControl = new ValriMexIcon
            {
                Icon = icon,
                IconWidth = 20,
                IconHeight = 20,
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Top,
                Foreground = msg.Type switch
                {
                    LoadingSummary.MessageType.Warning => new SolidColorBrush(Color.FromRgb(224, 160, 32)),
                    LoadingSummary.MessageType.Error => new SolidColorBrush(Color.FromRgb(224, 64, 64)),
                    _ => new SolidColorBrush(Color.FromRgb(80, 144, 208))
                }
            };
            Grid.SetColumn(iconControl, 0);
            container.Children.Add(iconControl);

            // Text
            var textBlock = new TextBlock
            {
                Text = msg.Text,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(textBlock, 1);
            container.Children.Add(textBlock);

            messagesPanel.Children.Add(container);

            // Separator between entries (not after the last one)
            if (i < summary.Messages.Count - 1)
            {
                // Separators go only between rows, so three messages produce two separators.
                messagesPanel.Children.Add(new Separator
                {
                    Margin = new Thickness(0, 2, 0, 2),
                    Opacity = 0.3
                });
            }
        }

        // Clearing first keeps the whole panel as the only item in the ItemsControl.
        MessagesItemsControl.Items.Clear();
        MessagesItemsControl.Items.Add(messagesPanel);
    }

    private void OnCopyToClipboardClick(object sender, RoutedEventArgs e)
    {
        var sb = new StringBuilder();
        foreach (LoadingSummary.Message msg in _summary.Messages)
        {
            // Uses the same type mapping as the icons, so any other type is labelled [Info].
            string prefix = msg.Type switch
            {
                LoadingSummary.MessageType.Warning => "[Warning]",
                LoadingSummary.MessageType.Error => "[Error]",
                _ => "[Info]"
            };
            sb.AppendLine($"{prefix} {msg.Text}");
        }

        // AppendLine ends every line with a newline, the last one included, and SetText replaces
        // the clipboard contents.
        Clipboard.SetText(sb.ToString());
    }

    private void OnOkButtonClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
