/*
 * Lets the user choose which columns a sort step uses and the direction for each column. The
 * dialog keeps two lists of ColumnBinding items, and checkbox events move items between them. On
 * load, every query column goes into AvailableColumns. Names stored in the model's comma-separated
 * ColumnNames are then moved into SelectedColumns, each with the direction at the same position in
 * SortOrders. Checking or unchecking moves the same ColumnBinding object, so its chosen direction
 * stays with it, and each move refreshes which of the empty notice and the column list is shown.
 * OK writes the selected names and directions back as two parallel comma-separated strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Properties;
using Obdenix.Designer.Views;

namespace Obdenix.Designer;

/// <summary>
/// Interaction logic for EditQueryAppliedStepSortColumnsDialog.xaml
/// </summary>
internal partial class EditQueryAppliedStepSortColumnsDialog : AppliedStepDialog<QueryListElementAppliedStepSortColumnsInfo>, INotifyPropertyChanged
{
    [SuppressMessage("Minor Code Smell", "S4487:Unread \"private\" fields should be removed", Justification = "Bug: https://sonarsource.atlassian.net/browse/NET-329")]
    private ColumnBindingCollection _availableColumns;

    [SuppressMessage("Minor Code Smell", "S4487:Unread \"private\" fields should be removed", Justification = "Bug: https://sonarsource.atlassian.net/browse/NET-329")]
    private ColumnBindingCollection _selectedColumns;

    /// <summary>
    /// OnLoaded replaces this whole collection, so the setter raises PropertyChanged to make
    /// bindings pick up the new instance rather than keep the old one.
    /// </summary>
    public ColumnBindingCollection AvailableColumns
    {
        get => this._availableColumns;
        set
        {
            this._availableColumns = value;
            this.OnPropertyChanged(nameof(this.AvailableColumns));
        }
    }

    public ColumnBindingCollection SelectedColumns
    {
        get => this._selectedColumns;
        set
        {
            this._selectedColumns = value;
            this.OnPropertyChanged(nameof(this.SelectedColumns));
        }
    }

    public EditQueryAppliedStepSortColumnsDialog(QueryListElementAppliedStepSortColumnsInfo model, QueryListElementInfo query)
        : base(model, query)
    {
        this.InitializeComponent();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            // With no query columns there is nothing to sort, so OK is disabled and focus goes to
            // Cancel. Both collections keep their earlier values, which are null on first load.
            if (this.Columns == null ||
                this.Columns.Count == 0)
            {
                this.OkButton.IsEnabled = false;
                this.CancelButton.Focus();
                return;
            }

            this.AvailableColumns = new ColumnBindingCollection();
            this.SelectedColumns = new ColumnBindingCollection();

            foreach (var column in this.Columns)
            {
                this.AvailableColumns.Add(new ColumnBinding { Name = column.Name });
            }

            // A previous selection is restored only when both stored strings have content;
            // otherwise the dialog starts with every column available.
            if (!this.Model.ColumnNames
                .IsNullOrEmpty() && 
                !this.Model.SortOrders
                .IsNullOrEmpty())
            {
                var columnNames = this.Model.ColumnNames.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var sortOrders = this.Model.SortOrders.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                var index = 0;

                // Names and directions are paired by position: ColumnNames "B,A" with SortOrders
                // "Descending,Ascending" gives B descending, then A ascending. index advances even
                // when a name is no longer among the query columns, so later names still pair with
                // their own direction.
                foreach (var columnName in columnNames)
                {
                    var column = this.AvailableColumns.FirstOrDefault(c => c.Name == columnName);

                    if (column != null)
                    {
                        this.AvailableColumns.Remove(column);
                        // Enum.Parse turns the stored text, which OnOKButtonClick writes with
                        // ToString, back into a ListSortDirection.
                        this.SelectedColumns.Add(new ColumnBinding { Name = column.Name, SortOrder = (ListSortDirection)Enum.Parse(typeof(ListSortDirection), sortOrders[index]) });
                    }

                    index++;
                }
            }

            this.SetSelectedColumnsVisibility();
        });
    }

    /// <summary>
    /// Moves the unchecked binding object itself back into AvailableColumns, then sorts that list
    /// by Name in descending order.
    /// </summary>
    private void SelectedColumns_OnUnchecked(object sender, RoutedEventArgs e)
    {
        if ((sender as System.Windows.Controls.CheckBox)?.DataContext is not ColumnBinding context)
        {
            return;
        }
            
        this.SelectedColumns.Remove(context);
        this.AvailableColumns.Add(context);

        this.AvailableColumns.Sort(c => c.Name, ListSortDirection.Descending);
        this.SetSelectedColumnsVisibility();
    }

    /// <summary>
    /// The same object leaves AvailableColumns and joins SelectedColumns, keeping its SortOrder.
    /// SelectedColumns is then sorted by Name in descending order.
    /// </summary>
    private void AvailableColumns_OnChecked(object sender, RoutedEventArgs e)
    {
        if ((sender as System.Windows.Controls.CheckBox)?.DataContext is not ColumnBinding context)
        {
            return;
        }

        this.AvailableColumns.Remove(context);
        this.SelectedColumns.Add(context);

        this.SelectedColumns.Sort(c => c.Name, ListSortDirection.Descending);
        this.SetSelectedColumnsVisibility();
    }

    /// <summary>
    /// Exactly one of the placeholder border and the list view is visible: the border when nothing
    /// is selected, the list otherwise.
    /// </summary>
    private void SetSelectedColumnsVisibility()
    {
        this.NoSelectedColumnsBorder.Visibility = this.SelectedColumns.Any() ? Visibility.Collapsed : Visibility.Visible;
        this.ColumnsListView.Visibility = !this.SelectedColumns.Any() ? Visibility.Collapsed : Visibility.Visible;
    }

    private void OnOKButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            // A sort step needs at least one column, so the dialog stays open and focus returns to
            // the list.
            if (!this.SelectedColumns.Any())
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_AtLeastOneColumnMustBeSelected_"));
                this.ColumnsListView.Focus();
                return;
            }

            // Writes the format OnLoaded reads back, in the current order of SelectedColumns. For
            // example, A (Ascending) and B (Descending) give ColumnNames "A,B" and SortOrders
            // "Ascending,Descending".
            this.Model.ColumnNames = string.Join(",", this.SelectedColumns.ForEach(c => $"{c.Name}"));
            this.Model.SortOrders = string.Join(",", this.SelectedColumns.ForEach(c => $"{c.SortOrder}"));

            this.DialogResult = true;
        });
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            this.DialogResult = false;
        });
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public void OnPropertyChanged(string propertyName)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// One row in either list, holding a column name and its sort direction. Both values raise
    /// change notifications through SetProperty.
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class ColumnBinding : ViewModelBase
    {
        private string _name;
        public string Name
        {
            get => this._name;
            set
            {
                this.SetProperty(value, ref this._name);
            }
        }

        private ListSortDirection _sortOrder;
        public ListSortDirection SortOrder
        {
            get => this._sortOrder;
            set
            {
                this.SetProperty(value, ref this._sortOrder);
            }
        }
    }

    /// <summary>
    /// Ignores null items and out-of-range indices instead of throwing, so an insert, replace or
    /// remove that fails these checks does nothing.
    /// </summary>
    public class ColumnBindingCollection : SortableObservableCollection<ColumnBinding>
    {
        protected override void InsertItem(int index, ColumnBinding item)
        {
            if (item == null)
                return;

            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, ColumnBinding item)
        {
            if (item == null || index < 0 || index >= this.Count)
                return;

            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            if (index < 0 || index >= this.Count)
                return;

            base.RemoveItem(index);
        }

        protected void Sort()
        {
            this.Sort(item => item.Name, ListSortDirection.Descending);
        }
    }
}
