/*
 * Shows the outcome of a script validation run: a line describing the script's return value,
 * checked against the expected return type, and a grid with one row per log entry. Update rebuilds
 * both parts from scratch on each call, so one dialog instance can be reused. Each log row has a
 * message in column 2, an optional line label in column 0 and, when there is more text to reveal,
 * an arrow in column 1. The arrow's Tag holds the row index, which the click handler uses to find
 * the arrow and its hidden text by their indexed names and toggle them.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Scripting;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using System;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Grid = System.Windows.Controls.Grid;

namespace Obdenix.Designer;

/// <summary>
/// Interaction logic for ShowValidationResultDialog.xaml
/// </summary>
public partial class ShowValidationResultDialog : ObdenixWindow
{
    internal ShowValidationResultDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// returnType decides whether the return value section is shown at all and which mismatch note
    /// is appended. When it is null the section is hidden, but its text is still computed.
    /// </summary>
    internal void Update(Logs logs, object? returnValue, Type? returnType = null)
    {
        ReturnValueHeader.Visibility = returnType == null ? Visibility.Collapsed : Visibility.Visible;
        ReturnValueBox.Visibility = returnType == null ? Visibility.Collapsed : Visibility.Visible;
        // Cleared first so that values and log rows from a previous call do not linger.
        ReturnValueBox.Text = string.Empty;
        LogsGrid.Children.Clear();

        if (returnValue == null)
        {
            // A null result with an expected string type is shown as nil. Any other expected type
            // gets the localized no-value text, with an extra note when a number or boolean was
            // required.
            if (returnType == typeof(string))
            {
                ReturnValueBox.Text = "nil";
            }
            else
            {
                ReturnValueBox.Text = ResourcesHelper.GetValue("ShowValidationResultDialog_NoValueReturned");
                if (returnType == typeof(double) || returnType == typeof(bool))
                {
                    ReturnValueBox.Text += " " + ResourcesHelper.GetValue("ShowValidationResultDialog_ReturnValueExpected");
                }
            }
        }
        else
        {
            // Only string, double and bool results are described, and any other runtime type
            // leaves the box empty. A note is appended when the expected type is one of the other
            // two; for example, a double 3 with returnType bool reads "3 (Number)" followed by the
            // ExpectedStringOrBoolean note.
            Type type = returnValue.GetType();
            if (type == typeof(string))
            {
                ReturnValueBox.Text = $"\"{returnValue}\" (String)";
                if (returnType == typeof(double) || returnType == typeof(bool))
                {
                    ReturnValueBox.Text += " " + ResourcesHelper.GetValue("ShowValidationResultDialog_ReturnValueExpectedNumberOrBoolean");
                }
            }
            else if (type == typeof(double))
            {
                ReturnValueBox.Text = $"{returnValue} (Number)";
                if (returnType == typeof(string) || returnType == typeof(bool))
                {
                    ReturnValueBox.Text += " " + ResourcesHelper.GetValue("ShowValidationResultDialog_ReturnValueExpectedStringOrBoolean");
                }
            }
            else if (type == typeof(bool))
            {
                ReturnValueBox.Text = $"{returnValue} (Boolean)";
                if (returnType == typeof(string) || returnType == typeof(double))
                {
                    ReturnValueBox.Text += " " + ResourcesHelper.GetValue("ShowValidationResultDialog_ReturnValueExpectedStringOrNumber");
                }
            }
        }

        if (logs != null && logs.Count > 0)
        {
            int rowCount = logs.Count;
            // Builds one Auto row per entry. For 3 logs, "***" becomes "*,*,*,", then "*,*,*"
            // after trimming, then "Auto,Auto,Auto".
            LogsGrid.Rows = new string('*', rowCount).Replace("*", "*,").TrimEnd(',').Replace("*", "Auto");
            // i is the grid row of the current entry and also the name suffix that pairs an arrow
            // with its expandable text block.
            int i = 0;
            foreach (LogEntry log in logs)
            {
                // Entries with a negative line number get no label in column 0.
                if (log.LineNumber >= 0)
                {
                    TextBlock lineTextBlock = new()
                    {
                        Text = $"Line {log.LineNumber}",
                        FontFamily = new FontFamily("Consolas")
                    };
                    Grid.SetRow(lineTextBlock, i);
                    LogsGrid.Children.Add(lineTextBlock);
                }

                // A two-row grid holds the visible first line of the message above the collapsible
                // remainder.
                ExtendedGrid descriptionGrid = new()
                {
                    Rows = "Auto,Auto",
                    Margin = new Thickness(0, 2, 0, 0)    
                };
                Grid.SetRow(descriptionGrid, i);
                Grid.SetColumn(descriptionGrid, 2);
                LogsGrid.Children.Add(descriptionGrid);

                // An error entry is rendered as a fixed "Script failed" heading with its full
                // message hidden below an arrow, and it hides NoProblemsFound. The return then
                // leaves Update entirely, so entries after the first error are not added.
                if (log.Level == LogLevel.Error)
                {
                    NoProblemsFound.Visibility = Visibility.Collapsed;

                    // expand/collapse arrow
                    ValriMexIcon arrow = new()
                    {
                        Icon = "pb_icon_dropdown_down",
                        Name = $"LARWPB{i}",
                        Tag = i,
                        Margin = new Thickness(0),
                        VerticalAlignment = System.Windows.VerticalAlignment.Top,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center
                    };
                    arrow.PreviewMouseLeftButtonDown += OnArrowPreviewMouseLeftButtonDown;
                    Grid.SetRow(arrow, i);
                    Grid.SetColumn(arrow, 1);
                    LogsGrid.Children.Add(arrow);

                    // first line of message
                    TextBlock firstLineTextBlock = new()
                    {
                        Text = "Script failed",
                        Foreground = Brushes.Red,
                        FontWeight = FontWeights.Bold,
                        FontFamily = new FontFamily("Consolas")
                    };
                    descriptionGrid.Children.Add(firstLineTextBlock);

                    // rest of message
                    TextBlock restOfMessageTextBlock = new()
                    {
                        Text = log.Message,
                        Name = $"LMEXTB{i}",
                        FontFamily = new FontFamily("Consolas"),
                        Visibility = Visibility.Collapsed
                    };
                    Grid.SetRow(restOfMessageTextBlock, 1);
                    descriptionGrid.Children.Add(restOfMessageTextBlock);

                    // quit
                    return;
                }

                // Non-error messages are split at the first line break. The first line is always
                // visible and the remainder goes behind an arrow; for example, "a\nb\nc" gives "a"
                // and "b\nc".
                string? firstLine = null;
                string? restOfMessage = null;
                using (StringReader messageReader = new(log.Message))
                {
                    firstLine = messageReader.ReadLine();
                    restOfMessage = messageReader.ReadToEnd();
                }
                TextBlock messageTextBlock = new()
                {
                    Text = firstLine,
                    FontFamily = new FontFamily("Consolas")
                };
                descriptionGrid.Children.Add(messageTextBlock);

                // A single-line message leaves an empty remainder, so that row gets no arrow and
                // no hidden block.
                if (restOfMessage.IsNotNullOrEmpty())
                {
                    // expand/collapse arrow
                    ValriMexIcon arrow = new()
                    {
                        Icon = "pb_icon_dropdown_down",
                        Name = $"LARWPB{i}",
                        Tag = i,
                        Margin = new Thickness(0),
                        VerticalAlignment = System.Windows.VerticalAlignment.Top,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center
                    };
                    arrow.PreviewMouseLeftButtonDown += OnArrowPreviewMouseLeftButtonDown;
                    Grid.SetRow(arrow, i);
                    Grid.SetColumn(arrow, 1);
                    LogsGrid.Children.Add(arrow);

                    // rest of message
                    TextBlock restOfMessageTextBlock = new()
                    {
                        Text = restOfMessage,
                        Name = $"LMEXTB{i}",
                        FontFamily = new FontFamily("Consolas"),
                        Visibility = Visibility.Collapsed
                    };
                    TextBlock messageBlock = restOfMessageTextBlock;
                    Grid.SetRow(messageBlock, 1);
                    descriptionGrid.Children.Add(messageBlock);
                }

                // The index is advanced only here, so row indices stay consecutive; the error path
                // returns before reaching it.
                ++i;
            }
        }
        else
        {
            // With null or empty logs, the header is hidden and the NoLogs placeholder is shown
            // instead.
            LogsHeader.Visibility = Visibility.Collapsed;
            NoLogs.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Toggles one row. The clicked arrow's Tag gives the index, both elements are looked up by
    /// their LARWPB and LMEXTB names with that suffix, and the current icon name decides the
    /// direction, with the down icon meaning collapsed.
    /// </summary>
    private void OnArrowPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        int i = (int)(((sender as Control)!).Tag)!;
        ValriMexIcon arrowIcon = LogsGrid.GetNamedChild<ValriMexIcon>($"LARWPB{i}", StringComparison.OrdinalIgnoreCase)!;
        TextBlock messageTextBlock = LogsGrid.GetNamedChild<TextBlock>($"LMEXTB{i}", StringComparison.OrdinalIgnoreCase)!;
        // If either lookup finds nothing, the click is ignored.
        if (arrowIcon != null && messageTextBlock != null)
        {
            if (arrowIcon.Icon == "pb_icon_dropdown_down")
            {
                messageTextBlock.Visibility = Visibility.Visible;
                arrowIcon.Icon = "pb_icon_dropdown_up";
            }
            else
            {
                messageTextBlock.Visibility = Visibility.Collapsed;
                arrowIcon.Icon = "pb_icon_dropdown_down";
            }
        }
    }

    private void OnOkButtonClick(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
