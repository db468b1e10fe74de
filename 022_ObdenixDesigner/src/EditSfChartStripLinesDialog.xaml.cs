/*
 * Edits a working collection of chart strip lines. A list box picks an entry, and a property
 * editor shows the picked one or is hidden when nothing is selected. Add and delete change the
 * collection, refresh the list box and then reselect, and that selection change drives the editor.
 * OK requires at least one entry and runs validation before closing with a true result, after
 * which the caller reads StripLines.
 */
namespace Obdenix.Designer
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Obdenix.Designer.Controls;
    using Obdenix.Designer.DataModels;
    using Obdenix.Designer.Helpers;

    public partial class EditSfChartStripLinesDialog : ObdenixWindow
    {
        internal SfChartStripLineInfoCollection StripLines { get; private set; }

        internal EditSfChartStripLinesDialog(SfChartStripLineInfoCollection stripLines)
        {
            this.TryRun(() =>
            {
                InitializeComponent();

                // A null argument, or a Clone result that is not an
                // SfChartStripLineInfoCollection, leaves the dialog with a new empty collection.
                this.StripLines =
                    stripLines?.Clone() as SfChartStripLineInfoCollection ?? new SfChartStripLineInfoCollection();
                this.StripLinesListBox.ItemsSource = this.StripLines;

                if (this.StripLines.Count > 0)
                {
                    this.StripLinesListBox.SelectedIndex = 0;
                }
            });
        }

        private void OnStripLinesListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (this.StripLinesListBox.SelectedIndex == -1)
                {
                    SetPropertyGridObject(null);
                    this.StripLinePropertyEditor.Visibility = Visibility.Collapsed;
                }
                else
                {
                    SetPropertyGridObject(this.StripLinesListBox.SelectedItem as SfChartStripLineInfo);
                    this.StripLinePropertyEditor.Visibility = Visibility.Visible;
                }

                this.StripLinePropertyEditor.ChartInfo = this.StripLinesListBox.SelectedIndex != -1 ? this.StripLinesListBox.SelectedItem as SfChartStripLineInfo : null; 
            });
        }

        private void OnAddStripLineButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                var stripLine = new SfChartStripLineInfo();
                this.StripLines.Add(stripLine);
                // Refresh makes the list box re-read the collection before the new last index is
                // selected, so the selection lands on the added item and the editor shows it.
                this.StripLinesListBox.Items.Refresh();

                this.StripLinesListBox.SelectedIndex = this.StripLines.Count - 1;
            });
        }

        private void OnDeleteStripLineButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // The strip line to delete comes from the clicked button's DataContext, not from
                // the list box selection, so it may differ from the selected entry.
                var stripLine = ((Button)sender).DataContext as SfChartStripLineInfo;
                if (stripLine == null)
                {
                    return;
                }

                int selectedIndex = this.StripLinesListBox.SelectedIndex;

                this.StripLines.Remove(stripLine);
                this.StripLinesListBox.Items.Refresh();

                if (this.StripLines.Count > 0)
                {
                    // Selection moves to the entry before the previously selected index, clamped
                    // at 0. With index 2 selected, 2 becomes 1; with index 0 it stays 0. When the
                    // list is now empty, no index is set.
                    this.StripLinesListBox.SelectedIndex = Math.Max(0, --selectedIndex);
                }
            });
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (this.StripLines.Count == 0)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditSfChartStripLinesDialog_PleaseFirstAddAtLeastOneStriplineToTheList_"));
                    return;
                }
                else
                {
                    var validationResults = new Core.ValidationResultCollection();
                    this.StripLines.Validate(validationResults);

                    // Validation messages are shown in MessagesDialog. This dialog closes with a
                    // true result only if that dialog returns true; otherwise it stays open for
                    // further edits.
                    if (validationResults.Count > 0)
                    {
                        var window = new MessagesDialog(validationResults) { Owner = this };
                        if (window.ShowDialog() != true)
                        {
                            return;
                        }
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

        private void SetPropertyGridObject(SfChartStripLineInfo model)
        {
            this.StripLinePropertyEditor.ChartInfo = model;
        }
    }
}
