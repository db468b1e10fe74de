/*
 * Edits a change-type step that gives selected columns a new data type and a default value. On
 * load it builds one ColumnBinding per query column, with old and new type both set to the
 * column's current type. It then overlays the step's saved settings, which are kept in three
 * parallel sequences matched by position: column names, comma-separated type names and default
 * values. The grid shows these rows. Changing a row's type resets its default to a placeholder
 * that fits the new type. On OK only rows whose type really changed are validated and written back
 * in the same three-sequence form, which the next load reads again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Globalization;
using System;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Core;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using System.Linq;
using System.Collections.Generic;

namespace Obdenix.Designer
{
    internal partial class EditQueryAppliedStepChangeTypeDialog : AppliedStepDialog<QueryListElementAppliedStepChangeTypeInfo>
    {
        #region Event handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // With no columns there is nothing to edit, so the grid and OK are disabled and
                // focus goes to Cancel. ColumnBindings then stays null.
                if (Columns == null || Columns.Count == 0)
                {
                    ColumnsGrid.IsEnabled = false;
                    OkButton.IsEnabled = false;
                    CancelButton.Focus();

                    return;
                }

                ColumnBindings = new ObservableCollection<ColumnBinding>();

                foreach (ListElementColumnInfo c in Columns)
                {
                    ColumnBindings.Add(new ColumnBinding()
                    {
                        Name = c.Name,
                        OldColumnType = c.DataType,
                        NewColumnType = c.DataType,
                    });
                }

                // One index i walks all three saved sequences. A saved name with no matching
                // column is skipped, but i still advances, so later names keep their own type and
                // default. Example: names A,B and types "Number,Boolean" give A Number with the
                // first default and B Boolean with the second.
                if (!Model.ColumnNames.IsNullOrEmpty())
                {
                    string[] columnNames = Model.ColumnNamesList;
                    string[] columnDataTypes = Model.ColumnDataTypes.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    int i = 0;

                    foreach (string name in columnNames)
                    {
                        string value = Model.ColumnDefaultValues[i];
                        string dataType = columnDataTypes[i];

                        ColumnBinding column = ColumnBindings.FirstOrDefault(c => c.Name == name);

                        if (column != null)
                        {
                            column.ColumnDefaultValue = value;
                            // Enum.Parse reads back the enum names that OK writes with
                            // string.Join, such as "Number". A name outside the enum throws.
                            column.NewColumnType = (DataElementInfoTypes)Enum.Parse(typeof(DataElementInfoTypes), dataType);
                        }

                        ++i;
                    }
                }

                ColumnsGrid.ItemsSource = ColumnBindings;
            });
        }

        private void OnNewColumnDataTypesComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.TryRun(() =>
            {
                ComboBox comboBox = sender as ComboBox;
                ColumnBinding column = (e.Source as FrameworkElement).DataContext as ColumnBinding;

                // A reset happens while the user has the drop-down open, or when the row has no
                // default yet. A programmatic selection with the drop-down closed therefore keeps
                // a default value loaded from the model.
                if (comboBox.IsDropDownOpen || (column != null && column.ColumnDefaultValue.IsNullOrEmpty()))
                {
                    if (comboBox.SelectedIndex >= 0)
                    {
                        DataElementInfoTypes type = (DataElementInfoTypes)comboBox.SelectedItem;

                        // The placeholders "0" and "false" pass the Number and Boolean checks in
                        // the OK handler. Every other type, String among the offered ones, gets an
                        // empty default.
                        if (type == DataElementInfoTypes.Number)
                        {
                            column.ColumnDefaultValue = "0";
                        }
                        else if (type == DataElementInfoTypes.Boolean)
                        {
                            column.ColumnDefaultValue = "false";
                        }
                        else
                        {
                            column.ColumnDefaultValue = string.Empty;
                        }
                    }
                }
            });
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Rows whose new type equals the old one are dropped. If every row is unchanged,
                // an error is shown and the window stays open.
                List<ColumnBinding> columns = ColumnBindings.Where(a => a.OldColumnType != a.NewColumnType).ToList();
                
                if (columns.Count == 0)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepChangeTypeDialog_SelectANewDataTypeThatIsDifferentFromTheCurrentDataType_"));

                    return;
                }

                // validate column default values

                foreach (ColumnBinding column in columns)
                {
                    if (column.NewColumnType == DataElementInfoTypes.Number)
                    {
                        // The value is parsed with the invariant culture, so "1.5" passes
                        // regardless of the user's locale. "abc" fails and keeps the dialog open.
                        if (!double.TryParse(column.ColumnDefaultValue, NumberStyles.Any, CultureInfo.InvariantCulture, out double d))
                        {
                            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepChangeTypeDialog_DefaultValueIsAnInvalidNumberValue_"));

                            return;
                        }
                    }
                    else if (column.NewColumnType == DataElementInfoTypes.Boolean)
                    {
                        // bool.TryParse accepts "true" or "false" in any letter case. Values such
                        // as "1" or "yes" are rejected.
                        if (!bool.TryParse(column.ColumnDefaultValue, out bool b))
                        {
                            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepChangeTypeDialog_DefaultValueIsAnInvalidBoolean_"));

                            return;
                        }
                    }
                }

                // map column binding values to dialog model

                string columnNames = null;

                // columnNames starts as null, and concatenating onto null yields just the new
                // text. Columns A and B therefore produce "[A][B]".
                foreach (ColumnBinding c in columns)
                {
                    columnNames += $"[{c.Name}]";
                }

                Model.ColumnNames = columnNames;
                // For example, "Number,Boolean". All three model values follow the order of the
                // columns list, which keeps them aligned for the index-based read in OnLoaded.
                Model.ColumnDataTypes = string.Join(",", columns.Select(a => a.NewColumnType));
                Model.ColumnDefaultValues = columns.Select(a => a.ColumnDefaultValue).ToArray();

                // all inputs are valid -> close this window with a true result

                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // close this window with a false result

                DialogResult = false;
            });
        }

        #endregion // Event handlers

        #region Constructor

        public EditQueryAppliedStepChangeTypeDialog(QueryListElementAppliedStepChangeTypeInfo model, QueryListElementInfo query)
            : base(model, query)
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region Properties

        public ObservableCollection<ColumnBinding> ColumnBindings { get; set; }

        public DataElementInfoTypes[] ColumnDataTypesList { get; set; } = new DataElementInfoTypes[]
        {
            DataElementInfoTypes.String,
            DataElementInfoTypes.Number,
            DataElementInfoTypes.Boolean
        };

        #endregion // Properties

        #region Helper classes

        /// <summary>
        /// One grid row. OldColumnType keeps the column's current type while NewColumnType and
        /// ColumnDefaultValue are edited, and OK compares the two types to decide which rows are
        /// saved.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{Name}")]
        public class ColumnBinding : ViewModelBase
        {
            private string _name;
            private DataElementInfoTypes _oldColumnType;
            private DataElementInfoTypes _newColumnType;
            private string _columnDefaultValue;

            public string Name
            {
                get { return _name; }
                set { SetProperty(value, ref _name); }
            }

            public DataElementInfoTypes OldColumnType
            {
                get { return _oldColumnType; }
                set { SetProperty(value, ref _oldColumnType); }
            }

            public DataElementInfoTypes NewColumnType
            {
                get { return _newColumnType; }
                set { SetProperty(value, ref _newColumnType); }
            }

            public string ColumnDefaultValue
            {
                get { return _columnDefaultValue; }
                set { SetProperty(value, ref _columnDefaultValue); }
            }
        }

        #endregion // Helper classes
    }
}
