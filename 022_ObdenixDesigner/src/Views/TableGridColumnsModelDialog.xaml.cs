/*
 * Edits the column list of a TableGridInfo bound to a list data source. The constructor resolves
 * that source; when none is found it sets IsCanceled and throws a MessageException inside TryRun.
 * Available source columns fill DataSourceColumnsList, while chosen columns live in
 * ViewModel.Columns, shown by ColumnsGrid. Every add or remove calls ToggleOkButton, so OK is
 * enabled only while at least one column is chosen. On OK the grid rows are serialized to JSON
 * into _model.Columns.
 */
using Newtonsoft.Json;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obdenix.Designer.Views
{
    /// <summary>
    ///   Interaction logic for TableGridColumnsModelDialog.xaml
    /// </summary>
    internal partial class TableGridColumnsModelDialog : ModelDialog<TableGridInfo>
    {
        /// <summary>
        /// These three properties are static, so their values are shared by every instance of the
        /// dialog.
        /// </summary>
        public static bool IsEditing { get; set; }

        public static bool IsDragging { get; set; }

        public static object DraggedItem { get; set; }

        public ListElementInfo Source { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal EditTableGridColumnsDialogViewModel ViewModel { get; set; }
        /// <summary>
        /// Object that receives the column JSON; the first constructor replaces it with the passed
        /// model, the second keeps this new instance.
        /// </summary>
        private TableGridInfo _model = new TableGridInfo();

        public TableGridColumnsModelDialog(TableGridInfo model) : base(model)
        {
            this.TryRun(() =>
            {
                InitializeComponent();

                _model = model;
                ListElementInfo source = null;
                // The Source binding is resolved and cast; a source that is not a ListElementInfo
                // becomes null and leads to the error below.
                if (model != null && model.Source != null)
                {
                    source = BindingHelper.GetBindingInfo(model.Source).Source as ListElementInfo;                
                }

                if (source == null)
                {
                    // Set before throwing, so the flag is already true when the rest of the
                    // constructor is skipped.
                    IsCanceled = true;
                    throw new MessageException(ResourcesHelper.GetValue("_General_SelectTheDataSourceBeforeEditingTheColumns"))
                    {
                        ShowInnerExceptionMessage = false
                    };
                }

                Source = source;
                DataSourceName.Text = Source.Name;
                ViewModel = new EditTableGridColumnsDialogViewModel(model);
                ColumnsGrid.ItemsSource = ViewModel.Columns;
                SetSourceColumnsList();
                ToggleOkButton();
            });
        }

        /// <summary>
        /// Used when the binding string and list source are already known; the columns are rebuilt
        /// from the binding string instead of from a model.
        /// </summary>
        internal TableGridColumnsModelDialog(string bindingString, ListElementInfo source) : base(new TableGridInfo())
        {
            this.TryRun(() =>
            {
                InitializeComponent();

                Source = source;
                DataSourceName.Text = Source.Name;
                ViewModel = new EditTableGridColumnsDialogViewModel(bindingString);
                ColumnsGrid.ItemsSource = ViewModel.Columns;
                SetSourceColumnsList();
                ToggleOkButton();
            });
        }

        private void SetSourceColumnsList()
        {
            // Cleared first so that repeated calls do not list the source columns twice.
            DataSourceColumnsList.Items.Clear();
            foreach(var col in Source.Columns)
            {
                DataSourceColumnsList.Items.Add(col);
            }
        }

        protected override bool UpdateModel()
        {
            _model.Columns = GetColumnString();
            return true;
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            _model.Columns = GetColumnString();
            DialogResult = true;
        }

        public string GetColumnString()
        {
            // Each grid record's Data object is taken in grid order and serialized as one JSON
            // array.
            var records = ColumnsGrid.View.Records.Select(record => record.Data);
            return records != null ? JsonConvert.SerializeObject(records) : null;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void ToggleOkButton()
        {
            // Zero chosen columns disables OK, so an empty column list cannot be confirmed through
            // this button.
            OkButton.IsEnabled = ViewModel.Columns.Count > 0;                        
        }

        private void AddColumnToList(string columnName)
        {
            // New columns default to a TextBlock whose caption equals the source column name and
            // whose width is "*".
            var tableColumn = new TableGridColumn
            {
                ControlType = "TextBlock",
                DataElementName = columnName,
                Caption = columnName,
                Width = "*"
            };

            ViewModel.AddColumn(tableColumn);
            ToggleOkButton();
        }

        private void DeleteColumnFromList(string columnName)
        {

            // Only the first column with a matching name is removed; the break also stops
            // enumeration right after the collection changes.
            foreach(var column in ViewModel.Columns)
            {
                if(column.DataElementName == columnName)
                {
                    ViewModel.DeleteColumn(column);
                    break;
                }
            }
            ToggleOkButton();
        }


        /// <summary>
        /// Performs the toggle between adding and deleting a column of the list of available data source columns
        /// on click and updates model accordingly
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var listItem = sender as ListBoxItem;
            var dsColumn = listItem.Content as ListElementColumnInfo;

            // The selection state before the click decides the action: clicking an unselected
            // "Price" item adds a Price column, and clicking it again while selected removes the
            // first Price column.
            if (listItem.IsSelected)
            {
                DeleteColumnFromList(dsColumn.Name);
            }
            else
            {
                AddColumnToList(dsColumn.Name);
            }

        }

        private void DataSourceColumnsAddButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // The source column is read from the first item of the button's BindingGroup.
            var dsColumn = button.BindingGroup.Items[0] as ListElementColumnInfo;
            AddColumnToList(dsColumn.Name);
        }

        private void DataSourceColumnsRemoveButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var columnToDelete = button.DataContext as TableGridColumn;
            // Removes the exact row object bound to the clicked button, so duplicate columns with
            // the same name are removed one at a time.
            ViewModel.Columns.Remove(columnToDelete);
            ToggleOkButton();
        }

        private void DataSourceAllColumnsRemoveButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Columns.Clear();
            ToggleOkButton();
        }

    }
}
