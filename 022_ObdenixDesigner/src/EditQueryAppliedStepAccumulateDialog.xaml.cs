/*
 * Edits an accumulate step, which derives a cumulative column from a numeric source column. On
 * load it lists the query's Number-typed columns, preselects the model's stored target or the
 * first one, and fills the reference-column combo box from all column names. Choosing a source
 * column proposes a new column name that does not clash with an existing column. OK validates that
 * name, then copies source, new name, reference flag and reference column into the model and
 * closes with DialogResult true; Cancel closes without touching the model.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;

namespace Obdenix.Designer
{
    [ExcludeFromCodeCoverage]
    [AvoidLocalization]
    partial class EditQueryAppliedStepAccumulateDialog : AppliedStepDialog<QueryListElementAppliedStepAccumulateInfo>, INotifyPropertyChanged
    {
        public string NewColumnName { get; set; }
        public ObservableCollection<ListElementColumnInfo> ColumnBindings { get; set; }

        private ListElementColumnInfo _selectedColumn;
        /// <summary>
        /// Filled in OnLoaded and read again by ValidateColumnName.
        /// </summary>
        private ListElementColumnInfo[] _columnsOfTypeNumber;
        /// <summary>
        /// Setting this also rewrites the name text box through UpdateNewColumnName, so the
        /// selection made in OnLoaded fills in the name as well.
        /// </summary>
        public ListElementColumnInfo SelectedColumn
        {
            get { return _selectedColumn; }
            set
            {
                _selectedColumn = value;
                OnPropertyChanged("SelectedColumn");
                UpdateNewColumnName(value);
            }
        }

        public EditQueryAppliedStepAccumulateDialog(QueryListElementAppliedStepAccumulateInfo model,
            QueryListElementInfo query) : base(model, query)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Matches case-insensitively against every column of the query by lowercasing both sides.
        /// </summary>
        bool ColumnNameAlreadyExist(string columnName)
        {
            return Columns.Where(x => x.Name.ToLower().Equals(columnName.ToLower())).Any();
        }

        /// <summary>
        /// Example: for source column Sales it tries Sales_Cumulated, then Sales_Cumulated1,
        /// Sales_Cumulated2 and so on up to Sales_Cumulated1000, returning the first name not in
        /// use; if all of them are taken it returns a fixed fallback name.
        /// </summary>
        string GenerateUniqueColumnName(string columName)
        {
            var generatedName = $"{columName}_Cumulated";
            if (!ColumnNameAlreadyExist(generatedName))
                return generatedName;

            var maxAttempts = 1000;
            for (var i = 0; i < maxAttempts; i++)
            {
                var uniqueColumnName = $"{generatedName}{i + 1}";
                if (!ColumnNameAlreadyExist(uniqueColumnName))
                    return uniqueColumnName;
            }

            return "Cummulated_ColumnName";
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                _columnsOfTypeNumber = Columns
                    .Where(c => c.DataType == DataElementInfoTypes.Number)
                    .ToArray();

                // With no numeric columns there is nothing to accumulate, so the inputs and OK are
                // disabled and only Cancel stays usable, with focus on it.
                if (_columnsOfTypeNumber == null || _columnsOfTypeNumber.Length == 0)
                {
                    ColumnsListBox.IsEnabled = false;
                    ColumnNameTextBox.IsEnabled = false;
                    OkButton.IsEnabled = false;
                    CancelButton.Focus();
                    return;
                }

                ColumnBindings = new ObservableCollection<ListElementColumnInfo>();
                foreach (var column in _columnsOfTypeNumber)
                    ColumnBindings.Add(column);

                // An existing step reselects its saved source column by exact name; a new step
                // takes the first numeric column, which exists because the list was checked to be
                // non-empty above.
                if (!Model.TargetColumnName.IsNullOrEmpty())
                {
                    SelectedColumn = ColumnBindings.FirstOrDefault(c => c.Name == Model.TargetColumnName);
                }
                else
                {
                    var firstMatchingBinding = ColumnBindings.First();
                    if (firstMatchingBinding != null)
                    {
                        SelectedColumn = firstMatchingBinding;
                    }
                }

                ColumnsListBox.ItemsSource = ColumnBindings;
                var columnNames = Columns
                    .Select(c => c.Name)
                    .ToArray();

                ReferenceColumnComboBox.ItemsSource = columnNames;
                // An unset reference column defaults to the first column name.
                ReferenceColumnComboBox.SelectedItem = Model.ReferenceColumnName.IsNullOrEmpty() 
                    ? columnNames.FirstOrDefault() 
                    : Model.ReferenceColumnName;

                // If the stored name is not among the current columns nothing is selected, so the
                // first entry is chosen instead.
                if (ReferenceColumnComboBox.SelectedIndex < 0)
                    ReferenceColumnComboBox.SelectedIndex = 0;

                UseReferenceColumnCheckBox.IsChecked = Model.UseReferenceColumn;

                ColumnsListBox.Focus();
            });
        }

        /// <summary>
        /// A new step shows the generated unique name; once the step has a saved target column, the
        /// saved accumulated column name is shown instead, whichever column is picked.
        /// </summary>
        void UpdateNewColumnName(ListElementColumnInfo column)
        {
            var newColumnName = GenerateUniqueColumnName(column.Name);
            ColumnNameTextBox.Text = Model.TargetColumnName.IsNullOrEmpty() ? newColumnName : Model.AccumulatedColumnName;
        }

        /// <summary>
        /// Shows a message and returns false at the first failed check: a blank name, a name equal
        /// (case-sensitive) to an existing column, or one rejected by
        /// DataSourceHelper.IsValidColumnName.
        /// </summary>
        bool ValidateColumnName(string columnName)
        {
            if (columnName.IsNullOrWhiteSpace())
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_DefineColumnName_"));
                return false;
            }

            var isNameUnique = Columns
                .Where(c => c.Name == columnName)
                .FirstOrDefault() == null;

            if (_columnsOfTypeNumber.Length == 0 || !isNameUnique)
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_ThisColumnNameIsAlreadyInUse") + ": " + columnName, new[] { ResourcesHelper.GetValue("_General_InvalidName_") });
                return false;
            }

            if (!DataSourceHelper.IsValidColumnName(columnName))
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_InvalidName_"));
                return false;
            }

            return true;
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (!ValidateColumnName(ColumnNameTextBox.Text))
                    return;

                // The model is written only after validation passes, so a rejected name leaves the
                // step unchanged.
                Model.TargetColumnName = SelectedColumn.Name;
                Model.AccumulatedColumnName = ColumnNameTextBox.Text;
                Model.UseReferenceColumn = UseReferenceColumnCheckBox.IsChecked.GetValueOrDefault();
                Model.ReferenceColumnName = ReferenceColumnComboBox.SelectedItem as string;

                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                DialogResult = false;
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
