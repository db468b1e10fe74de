/*
 * Lets the user build a list of chart series, held by a view model that is created from a binding
 * string and set as the DataContext. Series are added through NewChartSeriesDialog, either when
 * the user clicks New or, if a list element was passed in, right after the window loads. Each
 * accepted dialog's list, title, value member and display member become a ChartSerie that is
 * handed to the view model. The grid's selection handler enables Delete while a row is selected,
 * and OK has the view model create the binding string before the dialog closes with a true result.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.ViewModels;
using Button = System.Windows.Controls.Button;
using DataGrid = System.Windows.Controls.DataGrid;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;

namespace Obdenix.Designer
{
    public partial class SelectChartSeriesDialog : Window
    {
        /// <summary>
        /// Set once by the constructor; when it is non-null, OnLoaded opens the new-series dialog
        /// for this element.
        /// </summary>
        private ListElementInfo _preselectedElement = null;

        internal ViewModels.SelectChartSeriesDialogViewModel ViewModel
        {
            // Valid only after the constructor has assigned DataContext; any other DataContext
            // type makes this cast throw.
            get => (SelectChartSeriesDialogViewModel)DataContext;
        }

        /// <summary>
        /// Passes a null element, so no series dialog opens on load.
        /// </summary>
        internal SelectChartSeriesDialog(string bindingString)
            : this(bindingString, null)
        {
        }

        internal SelectChartSeriesDialog(string bindingString, ListElementInfo preselectedElement)
        {
            WindowExtensions.TryRun(this, () =>
            {
                InitializeComponent();
                // The preselected dialog waits for Loaded because WPF refuses an Owner window that
                // has not been shown yet.
                Loaded += OnLoaded;

                _preselectedElement = preselectedElement;
                DataContext = new SelectChartSeriesDialogViewModel(bindingString);
            });
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                if (_preselectedElement != null)
                {
                    var dlg = new NewChartSeriesDialog(_preselectedElement)
                    {
                        Owner = this,
                    };

                    // ShowDialog returns bool?, and GetValueOrDefault treats a null result like
                    // Cancel, so no series is added.
                    if (dlg.ShowDialog().GetValueOrDefault())
                    {
                        var series = new Core.ChartSerie
                        {
                            List = dlg.List,
                            Title = dlg.SeriesTitle,
                            ValueMember = dlg.ValueMember,
                            DisplayMember = dlg.DisplayMember
                        };

                        ViewModel.AddSerie(series);
                    }
                }
            });
        }

        private void OnSeriesGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // SelectedIndex is -1 when no row is selected, for example after the last row is
                // deleted, and that disables the button.
                DeleteButton.IsEnabled = SeriesGrid.SelectedIndex > -1;
            });
        }

        private void OnNewButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                var dlg = new NewChartSeriesDialog
                {
                    Owner = this
                };

                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    var series = new Core.ChartSerie
                    {
                        List = dlg.List,
                        Title = dlg.SeriesTitle,
                        ValueMember = dlg.ValueMember,
                        DisplayMember = dlg.DisplayMember
                    };

                    ViewModel.AddSerie(series);
                }
            });
        }

        private void OnDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // The as cast passes null to DeleteSerie if the selected item is not a ChartSerie.
                if (SeriesGrid.SelectedIndex > -1)
                    ViewModel.DeleteSerie(SeriesGrid.SelectedItem as Core.ChartSerie);
            });
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // The binding string must be built before DialogResult is set, because setting it
                // closes the window.
                ViewModel.CreateBindingString();
                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Closing with false skips building a binding string.
            DialogResult = false;
        }
    }
}
