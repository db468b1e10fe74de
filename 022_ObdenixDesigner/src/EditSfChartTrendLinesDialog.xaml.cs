/*
 * Edits a working collection of chart trend lines in the same way as the strip-line dialog. The
 * list box selection chooses which trend line the property editor shows, and add and delete
 * reselect after refreshing the list. OK closes with a true result after the collection's
 * validation, and the caller then reads TrendLines. Unlike the strip-line dialog, OK has no check
 * for an empty list, so removing every trend line can still be confirmed if validation allows it.
 */
namespace Obdenix.Designer
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Obdenix.Designer.Controls;
    using Obdenix.Designer.DataModels;

    public partial class EditSfChartTrendLinesDialog : ObdenixWindow
    {
        internal SfChartTrendLineInfoCollection TrendLines { get; private set; }

        internal EditSfChartTrendLinesDialog(SfChartTrendLineInfoCollection trendLines)
        {
            this.TryRun(() =>
            {
                InitializeComponent();

                // A null argument, or a Clone result of another type, falls back to a new empty
                // collection.
                this.TrendLines =
                    trendLines?.Clone() as SfChartTrendLineInfoCollection ?? new SfChartTrendLineInfoCollection();
                this.TrendLinesListBox.ItemsSource = this.TrendLines;

                if (this.TrendLines.Count > 0)
                {
                    this.TrendLinesListBox.SelectedIndex = 0;
                }
            });
        }

        private void OnTrendLinesListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (this.TrendLinesListBox.SelectedIndex == -1)
                {
                    SetPropertyGridObject(null);
                    this.TrendLinePropertyEditor.Visibility = Visibility.Collapsed;
                }
                else
                {
                    SetPropertyGridObject(this.TrendLinesListBox.SelectedItem as SfChartTrendLineInfo);
                    this.TrendLinePropertyEditor.Visibility = Visibility.Visible;
                }

                this.TrendLinePropertyEditor.ChartInfo = this.TrendLinesListBox.SelectedIndex != -1 ? this.TrendLinesListBox.SelectedItem as SfChartTrendLineInfo : null;
            });
        }

        private void OnAddTrendLineButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                var trendLine = new SfChartTrendLineInfo();
                this.TrendLines.Add(trendLine);
                this.TrendLinesListBox.Items.Refresh();

                // After the refresh, the new item is the last one, so selecting Count - 1 shows it
                // in the editor.
                this.TrendLinesListBox.SelectedIndex = this.TrendLines.Count - 1;
            });
        }

        private void OnDeleteTrendLineButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // The row's button supplies the trend line through its DataContext, which may
                // differ from the selected entry.
                var trendLine = ((Button)sender).DataContext as SfChartTrendLineInfo;
                if (trendLine == null)
                {
                    return;
                }

                int selectedIndex = this.TrendLinesListBox.SelectedIndex;

                this.TrendLines.Remove(trendLine);
                this.TrendLinesListBox.Items.Refresh();

                if (this.TrendLines.Count > 0)
                {
                    // Selection steps back one from the old selected index, never below 0.
                    // Deleting with index 3 selected selects 2; with index 0 selected it stays 0.
                    // An empty list gets no selection.
                    this.TrendLinesListBox.SelectedIndex = Math.Max(0, --selectedIndex);
                }
            });
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                var validationResults = new Core.ValidationResultCollection();
                this.TrendLines.Validate(validationResults);

                if (validationResults.Count > 0)
                {
                    var window = new MessagesDialog(validationResults) { Owner = this };
                    // Any validation messages appear in MessagesDialog, and only a true result
                    // from it lets this dialog close.
                    if (window.ShowDialog() != true)
                    {
                        return;
                    }
                }

                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void SetPropertyGridObject()
        {
            SetPropertyGridObject(null);
        }

        private void SetPropertyGridObject(SfChartTrendLineInfo model)
        {
            this.TrendLinePropertyEditor.ChartInfo = model;
        }
    }
}
