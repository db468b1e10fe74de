/*
 * Lets the user define the columns of a list variable's DataTable (name, element type, default
 * value, constraint) and applies those edits to a copy of a given table. Columns holds one
 * ListElementColumnInfo per column and OriginalTable holds the table copy. Adding and removing a
 * column touch both at the same index, so entry i in Columns must describe
 * OriginalTable.Columns[i]. Changing a type in the editor adjusts that column's default value and
 * fills empty cells at once. Renames, conversion of stored cells and constraints are written into
 * OriginalTable only when OK passes validation, after which the caller can read Columns and
 * OriginalTable.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;


namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for AddListVariableColumnDialog.xaml
    /// </summary>
    internal partial class AddListVariableColumnDialog : ObservableWindow
    {
        /// <summary>
        /// Editor rows, one per table column; position i must stay aligned with
        /// OriginalTable.Columns[i] because every handler below pairs them by index.
        /// </summary>
        private ObservableCollection<ListElementColumnInfo> _columns = new ObservableCollection<ListElementColumnInfo>();
        /// <summary>
        /// Working table that receives the edits; the table constructor replaces it with a copy of
        /// the input.
        /// </summary>
        private DataTable _originalTable = new DataTable();

        public AddListVariableColumnDialog()
        {
            InitializeComponent();
            
            // The drop callback receives source and target indexes. Dropping past the last item
            // gives a target equal to Columns.Count (e.g. 3 with three columns), which SetOrdinal
            // would reject, so it is pulled back to 2. Only the DataTable column is moved here.
            DraggableListHelper.SetItemsDropped(this.ColumnsListView, (items, from, to) => {
                DataColumn dataColumn = OriginalTable.Columns[from];
                if (to >= Columns.Count) {
                    to--;
                }
                dataColumn.SetOrdinal(to);
            });
        }

        public AddListVariableColumnDialog(DataTable table) : this() {
            // Copying leaves the caller's table unchanged; every edit goes into OriginalTable.
            OriginalTable = table.Copy();

            // An empty table starts with one blank column so the list has a row to edit.
            if (table.Columns.Count == 0) {
                AddColumn();
            }
            else {
                Columns.Clear();
                foreach (DataColumn column in table.Columns) {
                    // double maps to Number, bool to Boolean and any other type to String, the
                    // reverse of GetTypeForColumn.
                    DataElementInfoTypes dataType = DataElementInfoTypes.String;
                    if (column.DataType == typeof(double)) {
                        dataType = DataElementInfoTypes.Number;
                    }
                    else if (column.DataType == typeof(bool)) {
                        dataType = DataElementInfoTypes.Boolean;
                    }

                    var newInfo = (new ListElementColumnInfo { Name = column.ColumnName, ElementName = column.ColumnName, DataType = dataType, DefaultValue = null });
                    newInfo.DefaultValue = column.DefaultValue;

                    // Constraints travel in the column's ExtendedProperties under "Constraint";
                    // the as-cast yields null if the stored object has another type.
                    if (column.ExtendedProperties.Contains("Constraint")) {
                        newInfo.Constraint = column.ExtendedProperties["Constraint"] as DataElementConstraint;
                    }

                    Columns.Add(newInfo);
                }
            }
        }

        #region Properties
        public ObservableCollection<ListElementColumnInfo> Columns
        {
            get => _columns;
            set => SetProperty(ref _columns, value);
        }

        public DataTable OriginalTable {
            get => _originalTable;
            set => SetProperty(ref _originalTable, value);
        }
        #endregion

        #region Private

        /// <summary>
        /// Number gives double, Boolean gives bool, and any other value gives string.
        /// </summary>
        System.Type GetTypeForColumn(DataElementInfoTypes dataType) {
            var type = typeof(string);

            switch (dataType) {
                case DataElementInfoTypes.Number:
                    type = typeof(double);
                    break;
                case DataElementInfoTypes.Boolean:
                    type = typeof(bool);
                    break;
            }
            return type;
        }

        private void OnAddColumnButtonClick(object sender, RoutedEventArgs e)
        {
            AddColumn();
        }

        private void AddColumn() {
            var newColumnInfo = new ListElementColumnInfo();
            Columns.Add(newColumnInfo);
            // The unnamed DataColumn gets a generated name from the collection, which OK replaces
            // with the user's name; adding to both collections keeps their lengths equal.
            OriginalTable.Columns.Add(new DataColumn());


            // move focus to the new column name textbox
            ColumnsListView.Dispatcher.BeginInvoke(() => {
                // Runs deferred at Input priority so the ListView can first create a container for
                // the new item. If none exists yet, ContainerFromItem returns null and focus is
                // left where it was.
                var newItem = Columns.LastOrDefault();
                ColumnsListView.ScrollIntoView(newItem);

                var container = ColumnsListView.ItemContainerGenerator.ContainerFromItem(newItem) as ListViewItem;
                if (container != null) {
                    var textBox = container.GetChildOfBaseType<ValidNameTextBox>();
                    if (textBox != null) {
                        // Puts the caret after any existing text before focusing.
                        textBox.CaretIndex = textBox.Text.Length;
                        textBox.Focus();
                        Keyboard.Focus(textBox);
                    }
                }
            }, System.Windows.Threading.DispatcherPriority.Input);
        }

        private void NameTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                // Enter on a non-empty name appends another column so names can be typed one after
                // another. On an empty name nothing is added, but the key is still marked handled
                // so it goes no further.
                if ((sender as TextBox).Text.IsNotNullOrEmpty()) {
                    AddColumn();
                }
                e.Handled = true;
            }
        }

        private void DefaultValue_OnPreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                if (sender is FrameworkElement element) {
                    // Enter in a default value field only moves focus to the next element.
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                e.Handled = true;
            }
        }

        private void OnDataTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                var cb = sender as ComboBox;
                if (cb == null) {
                    return;
                }

                var data = cb.DataContext as ListElementColumnInfo;
                if (data == null) {
                    return;
                }

                // we are in a valid combo box event
                var removedItem = e.RemovedItems.Count > 0 ? (EnumerationMember)e.RemovedItems[0] : null;
                var addedItem = e.AddedItems.Count > 0 ? (EnumerationMember)e.AddedItems[0] : null;

                // Both lists are non-empty only on a real change from one type to another; a first
                // selection has no removed item, so the default is left alone.
                if (addedItem != null && removedItem != null) {
                    if (data.DefaultValue != null) {
                        if (addedItem.Value is DataElementInfoTypes dt && dt == DataElementInfoTypes.Number) {
                            if (removedItem.Value is DataElementInfoTypes t && t == DataElementInfoTypes.Boolean) {
                                string sDefaultValue = data.DefaultValue.ToString();
                                // Boolean to Number: a default of "True" becomes 1.0 and anything
                                // else 0.0. Other changes to Number keep the old default as it
                                // was.
                                data.DefaultValue = string.Equals(sDefaultValue, "True") ? 1.0 : 0.0;
                            }
                        } else if (addedItem.Value is DataElementInfoTypes && (DataElementInfoTypes)addedItem.Value == DataElementInfoTypes.Boolean) {
                            // Any type to Boolean: "1" or "True" becomes true, anything else
                            // false, so 2.0 becomes false.
                            data.DefaultValue = string.Equals(data.DefaultValue.ToString(), "1") || string.Equals(data.DefaultValue.ToString(), "True");
                        }
                    }
                }

                // fill empty cells with the default value of their column type
                foreach (DataRow row in OriginalTable.Rows) {
                    // Columns[i] relies on index alignment. Number cells get 0.0, Boolean cells
                    // false and String cells null from GetDefaultValueForType, and a column info
                    // with no default takes the same value.
                    for (int i = 0; i < row.ItemArray.Length; i++) {
                        if (row.IsNull(i)) {
                            var defaultValueForType = GetDefaultValueForType(GetTypeForColumn(Columns[i].DataType));
                            row[i] = defaultValueForType;

                            if (Columns[i].DefaultValue == null) {
                                Columns[i].DefaultValue = defaultValueForType;
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Depth-first search: each child is tested before its own descendants, the first match
        /// wins, and null means no descendant of type T exists.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T correctlyTyped)
                {
                    return correctlyTyped;
                }

                var result = FindVisualChild<T>(child);
                if (result != null)
                    return result;
            }
            return null;
        }

        private void OnRemoveColumnButtonClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null) {
                return;
            }

            var data = button.DataContext as ListElementColumnInfo;
            if (data == null) {
                return;
            }

            // Nothing is removed unless the user confirms.
            if (!MessageBoxHelper.Confirm(this,
                ResourcesHelper.GetValue("EditListVariableDialog_AreYouSureYouWantToDeleteThisColumn_"), MessageBoxButton.YesNo))
            {
                return;
            }

            // IndexOf runs before Columns.Remove, and removing the same index from the table keeps
            // the two collections aligned.
            var i = Columns.IndexOf(data);
            OriginalTable.Columns.RemoveAt(i);
            Columns.Remove(data);
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each check stops at the first failure and shows a message, leaving the dialog
                // open and OriginalTable untouched.
                if (Columns.Count == 0) {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("AddListVariableColumnDialog_ColumnShouldBeDefined"));
                    return;
                }

                if (Columns.Any(x => string.IsNullOrWhiteSpace(x.Name))) {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("AddListVariableColumnDialog_EmptyColumnNamesError"));
                    return;
                }

                // Names are grouped with the default string comparison, so "Price" and "price" do
                // not count as duplicates. Blank keys are excluded, though the previous check
                // already rejects them.
                if (Columns.GroupBy(x => x.Name).Any(g => !string.IsNullOrWhiteSpace(g.Key) && g.Count() > 1)) {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("AddListVariableColumnDialog_DuplicateColumnNamesError"));
                    return;
                }

                if (Columns.Any(column => !DataSourceHelper.IsValidColumnName(column.Name))) {
                    // This only builds the character list shown to the user; the actual test is
                    // DataSourceHelper.IsValidColumnName.
                    string invalidCharactersToDisplay = string.Join(" , ", "./\\[]%- '".ToArray());

                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_PleaseAvoidSpecialCharacters_0_"), invalidCharactersToDisplay);
                    return;
                }

                // One slot per column, left null where stored cells need no conversion.
                object[][] convertedItemArrays = new object[Columns.Count][];

                // Every conversion is checked before anything changes, so declining the loss
                // prompt leaves OriginalTable as it was.
                for (int i = 0; i < Math.Min(Columns.Count, OriginalTable.Columns.Count); ++i)
                {
                    if (!ValidateColumnDataConversion(OriginalTable.Columns[i], Columns[i].DataType,
                        out convertedItemArrays[i]))
                        return;
                }

                // avoid collisions when renaming multiple columns in the old schema to new names
                for (int i = 0; i < Math.Min(Columns.Count, OriginalTable.Columns.Count); ++i)
                {
                    // For example, swapping names A and B would throw on the first rename, because
                    // column 1 would still be named B; clearing all old names first avoids that.
                    OriginalTable.Columns[i].ColumnName = $"-pbColumnPlaceholder{i}";
                }

                for (int i = 0; i < Columns.Count; ++i)
                {
                    var columnInfo = Columns[i];
                    columnInfo.ElementName = columnInfo.Name;

                    // overwrite old columns
                    var dataColumn = OriginalTable.Columns[i];

                    if (dataColumn.ColumnName != columnInfo.Name)
                    {
                        dataColumn.ColumnName = columnInfo.Name;
                    }

                    var convertedItemArray = convertedItemArrays[i];

                    // The default is converted to the new type, and if that fails it is replaced
                    // with the type's zero value; for example, "abc" under Number becomes 0.0.
                    if (columnInfo.DefaultValue != null)
                    {
                        if (TryConvert(columnInfo.DefaultValue, columnInfo.DataType, out var convertedDefaultValue))
                        {
                            columnInfo.DefaultValue = convertedDefaultValue;
                        }
                        else
                        {
                            columnInfo.DefaultValue = GetDefaultValueForType(GetTypeForColumn(columnInfo.DataType));
                        }
                    }

                    // DataColumn.DataType cannot be changed once the column holds data, so the
                    // column is replaced. Add appends at the end and SetOrdinal restores the old
                    // position.
                    if (convertedItemArray != null)
                    {
                        var ordinal = dataColumn.Ordinal;
                        var newDataColumn = new DataColumn()
                        {
                            ColumnName = columnInfo.Name,
                            DefaultValue = columnInfo.DefaultValue,
                            DataType = GetTypeForColumn(columnInfo.DataType),
                            Caption = columnInfo.Name
                        };

                        OriginalTable.Columns.Remove(dataColumn);
                        OriginalTable.Columns.Add(newDataColumn);
                        newDataColumn.SetOrdinal(ordinal);
                        dataColumn = newDataColumn;

                        // Removing the old column discarded its data, which is why the values were
                        // captured earlier. ItemArray returns a copy, so each row's array is
                        // edited and assigned back.
                        for (int row = 0; row < OriginalTable.Rows.Count; ++row)
                        {
                            var itemArray = OriginalTable.Rows[row].ItemArray;
                            itemArray[ordinal] = convertedItemArray[row];
                            OriginalTable.Rows[row].ItemArray = itemArray;
                        }
                    }
                    else
                    {
                        // This path is reached only when the stored type already matches or the
                        // table has no rows, where assigning DataType is allowed.
                        dataColumn.DataType = GetTypeForColumn(columnInfo.DataType);
                        dataColumn.DefaultValue = columnInfo.DefaultValue;
                        dataColumn.Caption = columnInfo.Name;
                    }

                    // The constraint is removed before being re-added so a cleared constraint does
                    // not linger and Add does not hit an existing key.
                    OriginalTable.Columns[i].ExtendedProperties.Remove("Constraint");
                    if (columnInfo.Constraint != null) {
                        OriginalTable.Columns[i].ExtendedProperties.Add("Constraint",columnInfo.Constraint);
                    }


                    // With no default value, null cells in this column take the DataColumn's own
                    // DefaultValue.
                    if (columnInfo.DefaultValue == null) {
                        foreach (DataRow row in OriginalTable.Rows) {
                            if (row.IsNull(dataColumn)) {
                                row[dataColumn] = dataColumn.DefaultValue;
                            }
                        }
                    }
                }


                foreach (var columnInfo in Columns)
                {
                    columnInfo.ElementName = columnInfo.Name;
                }

                // Setting DialogResult closes the dialog, and the caller can then read the
                // results.
                DialogResult = true;
            }
            catch (Exception)
            {
                // Any exception during validation or applying the edits shows a generic message;
                // DialogResult stays unset, so the dialog remains open.
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_AnErrorOccurredWhileSaving_"));
            }
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Value types give their zero instance (0.0 for double, false for bool); string, a
        /// reference type, gives null.
        /// </summary>
        private object GetDefaultValueForType(Type type)
        {
            if (!type.IsValueType) {
                return null;
            }

            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// Converts every stored cell of one column to the chosen type. It returns false only when
        /// some cell fails and the user declines to continue.
        /// </summary>
        private bool ValidateColumnDataConversion(DataColumn dataColumn, DataElementInfoTypes dataType,
            out object[] convertedItemArray)
        {
            Type actualType;
            switch (dataType)
            {
                case DataElementInfoTypes.Number:
                    actualType = typeof(double);
                    break;
                case DataElementInfoTypes.Boolean:
                    actualType = typeof(bool);
                    break;
                default:
                    actualType = typeof(string);
                    break;
            }

            // No conversion is needed when the stored type already matches or there are no rows;
            // the null array tells OK to change the column in place.
            if (dataColumn.DataType == actualType || OriginalTable.Rows.Count == 0) {
                convertedItemArray = null;
                return true;
            }


            convertedItemArray = new object[OriginalTable.Rows.Count];

            var index = dataColumn.Ordinal;
            var convertedWithoutErrors = true;

            for (var i = 0; i < OriginalTable.Rows.Count; ++i)
            {
                var value = OriginalTable.Rows[i].ItemArray[index];
                // The &= does not short-circuit, so every cell is converted even after a failure,
                // and failed cells hold the fallback 0.0 or false.
                convertedWithoutErrors &= TryConvert(value, dataType, out var convertedValue);
                convertedItemArray[i] = convertedValue;
            }

            // When any cell failed, the user's answer decides; declining makes OK return without
            // changes.
            return convertedWithoutErrors || MessageBoxHelper.Confirm(this,
                       ResourcesHelper.GetValue(
                           "EditListVariableDialog_NotAllCellsCanBeConvertedWithoutLoosingInformation_ContinueC"));
        }

        /// <summary>
        /// Returns whether the value converts without losing information, and always supplies a
        /// value. For example, "12.5" to Number gives 12.5 and true, while "yes" to Boolean gives
        /// false and reports failure.
        /// </summary>
        private bool TryConvert(object value, DataElementInfoTypes newType, out object convertedValue)
        {
            if (value is bool booleanValue)
            {
                switch (newType) {
                    case DataElementInfoTypes.Number:
                        // A bool goes to Number directly. Any other target falls through to the
                        // string path, where a bool becomes "True" or "False" and parses back.
                        convertedValue = booleanValue ? 1.0 : 0.0;
                        return true;
                };
            }
            else if (value is double doubleValue)
            {
                switch (newType)
                {
                    case DataElementInfoTypes.Boolean:
                        // Any non-zero number becomes true, but only 0 and 1 count as success, so
                        // 2.5 gives true and reports failure.
                        convertedValue = !doubleValue.Equals(0);
                        return doubleValue.Equals(0) || doubleValue.Equals(1);
                }
            }
            
            var conversionSuccessful = true;
            // Remaining values go through ToString: a DBNull cell gives an empty string, which
            // fails both parses. double.TryParse uses the current culture, and a String target
            // always succeeds.
            var stringValue = value.ToString();

            switch (newType)
            {
                case DataElementInfoTypes.Number:
                    conversionSuccessful = double.TryParse(stringValue, out var convertedNumber);
                    convertedValue = conversionSuccessful ? convertedNumber : 0.0;
                    break;
                case DataElementInfoTypes.Boolean:
                    conversionSuccessful = bool.TryParse(stringValue, out var convertedBoolean);
                    convertedValue = conversionSuccessful ? convertedBoolean : false;
                    break;
                default:
                    convertedValue = stringValue;
                    break;
            }

            return conversionSuccessful;
        }

        #endregion Private
    }
}
