/*
 * Collects the settings for a new chart series: a list element, a title, and two different columns
 * used as the value and display members. OnLoaded fills the grid with the project's list elements
 * that have more than one column and applies any preselected element. Selecting a list loads its
 * column names into both combo boxes and enables the inputs; clearing the selection empties and
 * disables them. The OK handler checks the inputs in a fixed order and stops at the first failure
 * with an error message. Only when every check passes does it copy the choices into the four
 * properties and set DialogResult true, so callers should read them only after ShowDialog returns
 * true.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    public partial class NewChartSeriesDialog
    {
        #region Fields

        /// <summary>
        /// A null value means nothing is preselected; it is applied in OnLoaded because the grid
        /// has no ItemsSource before then.
        /// </summary>
        private readonly ListElementInfo _preselectedElement;

        #endregion

        #region Constructors

        internal NewChartSeriesDialog()
            : this(null)
        {
        }

        internal NewChartSeriesDialog(ListElementInfo preselectedElement)
        {
            InitializeComponent();

            _preselectedElement = preselectedElement;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Holds the Name of the chosen list element, not the element itself.
        /// </summary>
        internal string List { get; set; }

        internal string SeriesTitle { get; set; }

        internal string ValueMember { get; set; }

        internal string DisplayMember { get; set; }

        #endregion

        #region Event Handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Lists need at least two columns because the value and display columns must
                // differ; a list with only column A is left out, and a list with A and B is shown.
                ListGrid.ItemsSource = ObdenixProject.Package.Data.Elements.OfType<ListElementInfo>().Where(i => i.Columns.Count > 1);

                if (_preselectedElement != null)
                {
                    ListGrid.SelectedItem = _preselectedElement;
                }

                ListGrid.Focus();
            });
        }

        private void OnListGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.TryRun(() =>
            {
                // SelectedIndex is -1 when nothing is selected, which sends control to the else
                // branch that clears and disables the inputs.
                if (ListGrid.SelectedIndex > -1)
                {
                    var listElementInfo = ListGrid.SelectedItem as ListElementInfo;
                    // The same name array feeds both combo boxes and both start at index 0, so
                    // they begin equal. With columns [Id, Name] both show Id, and OK is rejected
                    // until the user changes one of them.
                    var columnNames = listElementInfo.Columns.Select(c => c.Name).ToArray();

                    // The title defaults to the list name and replaces any typed title each time
                    // the selection changes.
                    TitleTextBox.Text = listElementInfo.Name;
                    ValueMemberComboBox.ItemsSource = columnNames;
                    DisplayMemberComboBox.ItemsSource = columnNames;
                    TitleTextBox.IsEnabled = true;
                    ValueMemberComboBox.IsEnabled = true;
                    DisplayMemberComboBox.IsEnabled = true;
                    ValueMemberComboBox.SelectedIndex = 0;
                    DisplayMemberComboBox.SelectedIndex = 0;
                }
                else
                {
                    TitleTextBox.Text = string.Empty;
                    ValueMemberComboBox.ItemsSource = null;
                    DisplayMemberComboBox.ItemsSource = null;
                    TitleTextBox.IsEnabled = false;
                    ValueMemberComboBox.IsEnabled = false;
                    DisplayMemberComboBox.IsEnabled = false;
                }
            });
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // The checks run in order: list, title, value column, display column, then the two
                // columns being different. Only the first failing message is shown.
                if (ListGrid.SelectedIndex == -1)
                {
                    MessageBoxHelper.ShowError(
                        this,
                        ResourcesHelper.GetValue("NewChartSeriesDialog_PleaseSelectTheListForTheNewChartSeries_"));
                    return;
                }

                if (TitleTextBox.Text.IsNullOrWhiteSpace())
                {
                    MessageBoxHelper.ShowError(
                        this,
                        ResourcesHelper.GetValue("NewChartSeriesDialog_PleaseSelectTheTitleForTheNewChartSeries_"));
                    return;
                }

                if (ValueMemberComboBox.SelectedIndex == -1)
                {
                    MessageBoxHelper.ShowError(
                        this,
                        ResourcesHelper.GetValue("NewChartSeriesDialog_PleaseSelectTheValueColumnForTheNewChartSeries_"));
                    return;
                }

                if (DisplayMemberComboBox.SelectedIndex == -1)
                {
                    MessageBoxHelper.ShowError(
                        this,
                        ResourcesHelper.GetValue("NewChartSeriesDialog_PleaseSelectTheDisplayColumnForTheNewChartSeries_"));
                    return;
                }

                // Compares the two selected column names as strings, so equal names are rejected.
                if (ValueMemberComboBox.SelectedItem as string == DisplayMemberComboBox.SelectedItem as string)
                {
                    MessageBoxHelper.ShowError(
                        this,
                        ResourcesHelper.GetValue("NewChartSeriesDialog_TheValueAndDisplayColumnCannotBeTheSameForTheNewChartSeries_"));
                    return;
                }

                // These are assigned only after every check passes, so a rejected OK leaves the
                // properties at their earlier values (null the first time).
                this.List = (ListGrid.SelectedItem as ListElementInfo).Name;
                this.SeriesTitle = TitleTextBox.Text;
                this.ValueMember = ValueMemberComboBox.SelectedItem as string;
                this.DisplayMember = DisplayMemberComboBox.SelectedItem as string;

                this.DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Closes the window and makes ShowDialog return false.
            this.DialogResult = false;
        }

        #endregion
    }
}
