/*
 * Edits a table-shaped variable through a private DataTable that the grid binds to. On load, the
 * element's columns and item rows are copied into the table. On OK, the dialog validates the name,
 * writes the access flags, renames changed columns across the project package, and then rebuilds
 * the element's columns and rows from the table. Column types are limited to double, bool and
 * string, mapped to the Number, Boolean and String element types in both directions. The table can
 * be reshaped through a column dialog, copied to the clipboard as tab-separated text, and filled
 * from such text, either keeping the current columns or replacing them with string columns named
 * from the first line. The paths that replace or reshape the table call Refresh so the grid
 * rebinds.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Clipboard = System.Windows.Clipboard;
using Color = System.Windows.Media.Color;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Localization;
using MessageBox = Obdenix.Designer.Helpers.MessageBoxHelper;

namespace Obdenix.Designer
{
    public partial class EditListVariableDialog
    {
        /// <summary>
        /// Flag indicating whether the table is editable (cell content)
        /// </summary>
        internal bool Editing { get; }

        /// <summary>
        /// Information about the table variable to be edited
        /// </summary>
        internal ObdenixListElementInfo Element { get; private set; }

        /// <summary>
        /// Working copy of the variable's data. Each column carries its element default as
        /// DefaultValue and any constraint under the "Constraint" extended property, which is where
        /// the save step reads them back from.
        /// </summary>
        private DataTable _dataTable = new DataTable();

        internal EditListVariableDialog()
        {
            InitializeComponent();

            if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                ApiPanel.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// A non-null element switches to edit mode: the title changes to the edit text, and
        /// Editing is set, which later locks the name box and skips the duplicate-name check. The
        /// element is kept for OnLoaded to fill the form. With null, Element stays unset and
        /// OnLoaded creates a new one.
        /// </summary>
        internal EditListVariableDialog(ObdenixListElementInfo element) :
            this()
        {
            if (element != null)
            {
                LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "_General_EditVariable");
                Editing = true;
                Element = element;
            }
        }

        /// <summary>
        /// Member order must match the items of AccessComboBox, because the selected index is cast
        /// to this enum and back: 0 is no access, 1 is read, 2 is read and write.
        /// </summary>
        private enum Accessibility
        {
            NOTACCESSIBLE,
            READ,
            READWRITE,
        }

        #region Manipulate list variable data methods

        /// <summary>
        /// Hands the current table to the column dialog. On OK, the table that dialog returns
        /// replaces the working table and the grid is rebound; on cancel nothing is replaced here.
        /// </summary>
        private void OnEditTableButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                var columnDialog =
                    new AddListVariableColumnDialog(_dataTable)
                    {
                        Owner = this
                    };

                if (columnDialog.ShowDialog() == true)
                {

                    _dataTable = columnDialog.OriginalTable;

                    Refresh();
                }
            });
        }

        private void OnAddRowButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () => ListVariableItemsGrid.AddRow());
        }

        private void OnCopyTableButtonClick(object sender, RoutedEventArgs e)
        {
            // Without columns nothing is copied and the clipboard keeps its previous content.
            if (_dataTable.Columns.Count == 0)
            {
                return;
            }

            // Builds the layout the paste handler reads: a header line of column names, then one
            // line per row, with cells separated by tabs. DBNull cells append as empty text.
            var builder = new StringBuilder();

            for (var i = 0; i < _dataTable.Columns.Count; i++)
            {
                if (i > 0) builder.Append('\t');

                builder.Append(_dataTable.Columns[i].ColumnName);
            }

            builder.AppendLine();

            foreach (DataRow row in _dataTable.Rows)
            {
                for (var i = 0; i < _dataTable.Columns.Count; i++)
                {
                    if (i > 0) builder.Append('\t');

                    builder.Append(row[i]);
                }

                builder.AppendLine();
            }

            Clipboard.SetText(builder.ToString(), TextDataFormat.Text);
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Pushes a pending cell edit into the DataTable first; otherwise the value still
                // being typed would be missing from the saved rows.
                ListVariableItemsGrid.CommitEdit();

                if (ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out var cleanedDataSourceName) == false)
                {
                    MessageBox.Show(this, ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                    NameTextBox.Focus();
                    return;
                }

                // The cleaned name replaces the typed one and is the name that gets stored.
                NameTextBox.Text = cleanedDataSourceName;

                var dataInfo = MainWindow.Current.ViewModel.Package.Data;
                // The duplicate check runs only for new variables; in edit mode the name box is
                // disabled, so the name cannot change.
                if (!Editing && dataInfo.Elements[NameTextBox.Text] != null)
                {
                    MessageBox.Show(this, ResourcesHelper.GetValue("_General_TheObjectNameIsAlreadyInUse_"));
                    NameTextBox.Focus();
                    return;
                }

                if (Element != null)
                {
                    Element.Name = NameTextBox.Text;
                }

                // A table without columns is not saved and the dialog stays open.
                if (_dataTable.Columns.Count == 0)
                {
                    MessageBox.ShowError(this, ResourcesHelper.GetValue("EditListVariableDialog_NoColumnsHaveBeenAdded_DoYouWantToDiscardTheTable_"));
                    return;
                }

                if (Element != null)
                {
                    Element.Save = SaveCheckBox.IsChecked == true;

                    // If no item is selected the index is -1, no case matches, and CanRead and
                    // CanWrite keep their previous values.
                    var result = (Accessibility)AccessComboBox.SelectedIndex;
                    switch (result)
                    {
                        case Accessibility.NOTACCESSIBLE:
                            Element.CanRead = false;
                            Element.CanWrite = false;
                            break;
                        case Accessibility.READ:
                            Element.CanRead = true;
                            Element.CanWrite = false;
                            break;
                        case Accessibility.READWRITE:
                            Element.CanRead = true;
                            Element.CanWrite = true;
                            break;
                    }
                }

                // Columns must be saved before rows. The rename step inside SaveColumnsIntoElement
                // needs Element.Columns still holding the old names. SaveRowsIntoElement then
                // reads each cell's constraint from element.Columns by the same index as the table
                // column.
                SaveColumnsIntoElement();
                SaveRowsIntoElement();

                // Reached only when every step above succeeded. Any exception before it shows a
                // generic save error and leaves the dialog open.
                DialogResult = true;
            }
            catch (Exception)
            {
                MessageBox.Show(this, ResourcesHelper.GetValue("_General_AnErrorOccurredWhileSaving_"));
            }
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Propagates renames first, then rebuilds Element.Columns from the table columns. The old
        /// column list has to be read by the rename step before it is cleared here.
        /// </summary>
        private void SaveColumnsIntoElement()
        {
            var element = Element;

            UpdateColumnsUsageInObdenixProjectPackage();

            element.Columns.Clear();

            foreach (DataColumn col in _dataTable.Columns)
            {
                var elementInfo =
                    new ListElementColumnInfo()
                    {
                        Name = col.ColumnName,
                        ElementName = col.ColumnName
                    };

                // Any type other than double or bool is stored as String, the reverse of
                // AddColumnToDataTable's mapping.
                var dataType = 
                    (col.DataType == typeof(double))
                    ? DataElementInfoTypes.Number
                    : ((col.DataType == typeof(bool))
                    ? DataElementInfoTypes.Boolean
                    : DataElementInfoTypes.String);

                elementInfo.DataType = dataType;
                // For columns loaded from the element, this default was already coerced to the
                // column type; pasted columns carry an empty string.
                elementInfo.DefaultValue = col.DefaultValue;

                if (col.ExtendedProperties.ContainsKey("Constraint"))
                {
                    // The constraint comes back from the extended property set in
                    // AddColumnToDataTable; an entry of another type yields null.
                    elementInfo.Constraint = col.ExtendedProperties["Constraint"] as DataElementConstraint;
                }

                element.Columns.Add(elementInfo);
            }
        }

        /// <summary>
        /// Update all columns elsewhere using found oldName with newName at target project package
        /// </summary>
        private void UpdateColumnsUsageInObdenixProjectPackage()
        {
            // Matches columns by position. An old column whose name is gone is taken as renamed to
            // the table column at the same index, for example old [A,B] and new [A,C] update B to
            // C across the package, unless the column at that index is an existing one. If columns
            // were reordered, a different column can get the name, and names past the new column
            // count are not updated.
            var columnSource = (Element.Columns.Clone() as ListElementColumnInfoCollection).Cast<ListElementColumnInfo>().ToList();
            // The new names are read from the live table columns, while the old names come from a
            // clone of the element's current column list.
            var columnTarget = _dataTable.Columns.Cast<DataColumn>().ToList();

            // Each entry pairs an old column's index with its old name; the table column at that
            // index supplies the new name.
            var newNameIndexTuples = new List<(int Index, string oldValue)>();

            for (int i = 0; i < columnSource.Count; i++)
            {
                var oldName = columnSource[i].ElementName;

                // An old name still present in the table is not a rename.
                if (columnTarget.Any(nc => string.Equals(nc.ColumnName, oldName, StringComparison.Ordinal)))
                    continue;

                // A table column at this index that already existed is not a rename target.
                if (i < columnTarget.Count && columnSource.Any(oc => string.Equals(oc.ElementName, columnTarget[i].ColumnName, StringComparison.Ordinal)))
                    continue;

                newNameIndexTuples.Add((i, oldName));
            }

            foreach (var item in newNameIndexTuples)
            {
                // Old columns beyond the new column count have no partner at their index and are
                // skipped.
                if (item.Index >= 0 && item.Index < columnTarget.Count)
                    UpdatePackageColumnNameUsage(item.oldValue, columnTarget[item.Index].ColumnName);
            }
        }

        /// <summary>
        /// Update column naming information with target project package
        /// </summary>
        /// <param name="oldName">Original / Current name</param>
        /// <param name="newName">New / Changed name</param>
        private void UpdatePackageColumnNameUsage(string oldName, string newName)
        {
            // ObdenixListElementInfo
            ObdenixProject.Package.UpdateDataElementInListElements(oldName, newName);

            // ObdenixQueryElementInfo
            ObdenixProject.Package.UpdateDataElementInQueryListElements(oldName, newName);

            // ObdenixFlowInfo
            ObdenixProject.Package.UpdateDataElementInFlows(oldName, newName);

            // ObdenixScriptInfo
            ObdenixProject.Package.UpdateDataElementInScripts(oldName, newName, true, Element.Name);

            // ObdenixControlInfo
            ObdenixProject.Package.UpdateDataElementInControls(oldName, newName);
        }

        /// <summary>
        /// Rebuilds the element's rows from the table. The existing ObjectElementInfo at the same
        /// row index is reused when there is one, and its cells are updated by column name through
        /// AddOrUpdate. Rows beyond the old row count get a new object. Cells of columns no longer
        /// in the table are then dropped.
        /// </summary>
        private void SaveRowsIntoElement()
        {
            var element = Element;

            var existingObjInfos = element.Items;
            var newObjInfos = new ObjectElementInfoCollection();

            var rowCount = 0;

            foreach (DataRow dataRow in _dataTable.Rows)
            {
                var colCount = 0;
                var objInfo =
                    (rowCount < existingObjInfos.Count)
                    ? existingObjInfos[rowCount]
                    : new ObjectElementInfo();

                // ItemArray follows table column order, so colCount is also the index into
                // element.Columns, which SaveColumnsIntoElement filled just before.
                foreach (var cell in dataRow.ItemArray)
                {
                    if (_dataTable.Columns[colCount].DataType == typeof(double))
                    {
                        // The cell is turned into invariant text and parsed back. A DBNull cell
                        // gives empty text, fails to parse, and yields a number element built
                        // without a value.
                        if (double.TryParse(Convert.ToString(cell, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var value))
                            objInfo.AddOrUpdate(new ObdenixNumberElementInfo(_dataTable.Columns[colCount].ColumnName, value) { Constraint = element.Columns[colCount].Constraint });
                        else
                            objInfo.AddOrUpdate(new ObdenixNumberElementInfo(_dataTable.Columns[colCount].ColumnName) { Constraint = element.Columns[colCount].Constraint });
                    }
                    else if (_dataTable.Columns[colCount].DataType == typeof(bool))
                    {
                        // A DBNull cell is stored as false.
                        objInfo.AddOrUpdate(new ObdenixBooleanElementInfo(_dataTable.Columns[colCount].ColumnName, !(cell is DBNull) && (bool)cell) { Constraint = element.Columns[colCount].Constraint });
                    }
                    else if (_dataTable.Columns[colCount].DataType == typeof(string))
                    {
                        // Non-string cells, including DBNull, are stored as empty text.
                        objInfo.AddOrUpdate(new ObdenixStringElementInfo(_dataTable.Columns[colCount].ColumnName, cell as string ?? string.Empty) { Constraint = element.Columns[colCount].Constraint });
                    }

                    colCount++;
                }

                // Reused rows may still hold cells of columns that no longer exist in the table.
                RemoveCellsOfDroppedColumns(objInfo);
                newObjInfos.Add(objInfo);

                rowCount++;
            }

            // The new collection becomes the element's value, and the previous items collection is
            // then cleared.
            element.Value = newObjInfos;

            existingObjInfos.Clear();
        }

        /// <summary>
        /// Remove cells from elements not matching actual set of data table columns.
        /// 
        /// A removed column @ PB Table variables not providing dropped cells in their elements, necessary to remove them
        /// manually @ dataRow.ItemArray (scenario a dropped column should not remain in PB Table element)
        /// </summary>
        /// <param name="row">New created ObjectElementInfo to be preserved @ object info collection</param>
        private void RemoveCellsOfDroppedColumns(ObjectElementInfo row)
        {
            var valuesOfType = row.ValueOfType;

            // Walks backwards so that RemoveAt does not shift entries not yet visited. Example: a
            // reused row holding cells A, B and Old, while the table has only A and B, loses just
            // Old. A cell with a null name is always removed.
            for (var index = valuesOfType.Count - 1; index >= 0; index--)
            {
                var dataElementInfo = valuesOfType[index];
                var name = dataElementInfo.Name;

                if (name == null || !_dataTable.Columns.Contains(name))
                {
                    valuesOfType.RemoveAt(index);
                }
            }
        }

        #endregion

        #region Basic manipulating methods

        private static void Open(string fileName)
        {
            Process.Start(fileName);
        }

        /// <summary>
        /// Returns false and lists the characters to avoid, joined with " , ", when
        /// DataSourceHelper rejects the name; returns true otherwise.
        /// </summary>
        private bool ValidateColumnNameCharacters(string columnName)
        {
            if (DataSourceHelper.IsValidColumnName(columnName) == false)
            {
                var invalidColNameChars = string.Join(" , ", "./\\[]%- '".ToArray());
                MessageBox.Show(this, ResourcesHelper.GetValue("_General_PleaseAvoidSpecialCharacters_0_"), invalidColNameChars);
                return false;
            }

            return true;
        }

        #endregion

        #region Cosmetic helper methods
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // A new variable gets a fresh element, so the rest of the form setup can rely on
                // one.
                if (Element == null)
                {
                    Element = new ObdenixListElementInfo();
                }

                // The name box is locked in edit mode.
                NameTextBox.IsEnabled = !Editing;
                NameTextBox.Text = Element.Name;

                if (Element != null)
                {
                    SaveCheckBox.IsChecked = Element.Save;
                }

                // Maps the two flags onto the combo index. Write access without read falls into
                // NOTACCESSIBLE, since only read-only and read-write have their own entries.
                Accessibility result;
                if (Element.CanRead && Element.CanWrite)
                {
                    result = Accessibility.READWRITE;
                }
                else if (Element.CanRead && !Element.CanWrite)
                {
                    result = Accessibility.READ;
                }
                else
                {
                    result = Accessibility.NOTACCESSIBLE;
                }
                AccessComboBox.SelectedIndex = (int)result;

                // Fill columns collection
                _dataTable.TableNewRow += DataTableOnTableNewRow;

                // Columns go in first, so that each row's cells can be matched to a column by
                // name.
                var element = Element;

                foreach (var col in element.Columns)
                {
                    AddColumnToDataTable(col);
                }

                // Fill rows collection
                foreach (var row in element.Items)
                {
                    // Each item becomes a new table row. Only cells whose names match a table
                    // column are copied; the rest never reach the grid.
                    var newRow = _dataTable.Rows.Add();

                    foreach (var info in row.ValueOfType)
                    {
                        if (info.Name != null && _dataTable.Columns.Contains(info.Name))
                        {
                            var column = _dataTable.Columns[info.Name];
                            // A null value becomes DBNull; otherwise it is coerced to the column
                            // type, falling back to the column default. For example, "abc" in a
                            // Number column with default 0 becomes 0.
                            newRow[column] = (info.Value == null) ?
                                DBNull.Value :
                                CoerceDefaultValue(info.Value, column.DataType, column.DefaultValue);
                        }
                    }
                }

                Refresh();

                NameTextBox.Focus();
            });
        }

        /// <summary>
        /// For every column whose default is not DBNull, fills the null cells of a newly created
        /// row with that default.
        /// </summary>
        private void DataTableOnTableNewRow(object sender, DataTableNewRowEventArgs e)
        {
            foreach (DataColumn col in _dataTable.Columns)
            {
                if (e.Row.IsNull(col) && col.DefaultValue != DBNull.Value)
                {
                    e.Row[col] = col.DefaultValue;
                }
            }
        }

        private void Refresh()
        {
            // Clearing ItemsSource first forces the grid to rebind. Assigning the same table
            // instance again would raise no change, so reshaped columns would not show.
            ListVariableItemsGrid.ItemsSource = null;
            ListVariableItemsGrid.ItemsSource = _dataTable;
            ListVariableItemsGrid.Refresh();
        }

        private void AddColumnToDataTable(ListElementColumnInfo col)
        {
            // String is the fallback type, with an empty-string default. Number maps to double
            // with default 0, and Boolean to bool with default false.
            var type = typeof(string);
            var defaultValue = (object)string.Empty;

            switch (col.DataType)
            {
                case DataElementInfoTypes.Number:
                    type = typeof(double);
                    defaultValue = 0d;
                    break;
                case DataElementInfoTypes.Boolean:
                    type = typeof(bool);
                    defaultValue = false;
                    break;
            }

            // The element's own default replaces these when it converts to the column type.
            defaultValue = CoerceDefaultValue(col.DefaultValue, type, defaultValue);

            var newCol =
                new DataColumn()
                {
                    ColumnName = col.ElementName,
                    DefaultValue = defaultValue,
                    DataType = type,
                    Caption = col.ElementName,
                };

            if (col.Constraint != null)
            {
                // Removing first keeps Add from throwing on an existing key.
                newCol.ExtendedProperties.Remove(@"Constraint");
                newCol.ExtendedProperties.Add(@"Constraint", col.Constraint);
            }

            _dataTable.Columns.Add(newCol);
        }

        /// <summary>
        /// Turns a stored value into the target column type. Null gives the fallback, and a value
        /// already of the type is returned as is. Otherwise its text is parsed: a double is tried
        /// with the invariant culture and then the current culture, and a bool with bool.TryParse,
        /// each falling back on failure. Any other target gets the text. Examples: int 2 to double
        /// gives 2.0, "True" to bool gives true, "yes" to bool gives the fallback.
        /// </summary>
        private static object CoerceDefaultValue(object value, Type targetType, object fallback)
        {
            if (value == null)
            {
                return fallback;
            }

            if (targetType.IsInstanceOfType(value))
            {
                return value;
            }

            var s = value.ToString();
            
            if (targetType == typeof(double))
            {
                if (double.TryParse(s, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var d) ||
                    double.TryParse(s, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out d))
                {
                    return d;
                }
                return fallback;
            }

            if (targetType == typeof(bool))
            {
                if (!bool.TryParse(s, out var b))
                {
                    return fallback;
                }
                return b;
            }

            return s;
        }

        private static DataElementInfoTypes MapType(DataColumn col) =>
            (col.DataType == typeof(double))
                ? DataElementInfoTypes.Number
                : (col.DataType == typeof(bool))
                    ? DataElementInfoTypes.Boolean
                    : DataElementInfoTypes.String;

        #endregion

        #region Clipboard helper methods

        private void OnPasteVariableButtonClick(object sender, RoutedEventArgs e)
        {
            // Defines if table variable will be replaced from serialized clipboard information
            // beside having attached the attribute at caller button definition

            var inputButton = sender as MenuItem;
            // Only a MenuItem whose Tag is the text ReplaceTable turns on replace mode; any other
            // sender pastes into the existing columns.
            var replaceTable = inputButton?.Tag as string == @"ReplaceTable";

            WindowExtensions.TryRun(this, () =>
            {
                // Confirmation is asked only when the table already has columns, since pasting
                // clears all its rows.
                if ((_dataTable.Columns.Count > 0)
                    && !MessageBox.Confirm(this, ResourcesHelper.GetValue("EditListVariableDialog_DoYouWantToOverrideExistingData_"))
                )
                {
                    return;
                }

                // A failure without a message gets a generic error, and a failure with a message
                // shows that message. Success leaves the message empty, so nothing is shown.
                if (!TryPasteVariablesFromClipboard(out string errorMessage, replaceTable) 
                    && string.IsNullOrEmpty(errorMessage)
                )
                {
                    MessageBox.ShowError(this, ResourcesHelper.GetValue("EditListVariableDialog_CouldNotPasteVariablesFromClipboard_ErrorUnknown_"));
                    return;
                }

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    MessageBox.ShowError(this, errorMessage);
                }
            });
        }

        /// <summary>
        /// Fills the table from tab-separated clipboard text and rebinds the grid. It returns false
        /// with a message when the clipboard holds no text, when the header yields no names, or
        /// when an exception occurs.
        /// </summary>
        private bool TryPasteVariablesFromClipboard(out string message, bool replaceTable)
        {
            // Converts one pasted cell in append mode. Missing text becomes empty, an unparsable
            // number becomes 0 (parsed with the current culture), and anything but a literal true
            // becomes false. Column types other than these three get null.
            object ConvertOrDefault(string value, Type dataType)
            {
                if (dataType == typeof(string))
                {
                    return value ?? string.Empty;
                }

                if (dataType == typeof(double))
                {
                    return double.TryParse(value, out var dValue) ? dValue : 0d;
                }

                if (dataType == typeof(bool))
                {
                    return (bool.TryParse(value, out var bValue) && bValue);
                }

                return null;
            }

            message = string.Empty;

            if (!Clipboard.ContainsText())
            {
                message = ResourcesHelper.GetValue("_General_ClipboardEmpty_");
                return false;
            }
            
            try
            {
                // Carriage returns are dropped and the text is split on line feeds, so both CRLF
                // and LF endings work. A trailing newline leaves an empty last line, which the
                // loops skip.
                var lines = Clipboard.GetText().Replace("\r", "").Split('\n');

                // First line should be the column names containing a tab in the beginning
                var columnNames = lines[0].TrimStart('\t').Split('\t').ToList();

                columnNames = DataSourceHelper.ReplaceColumnNames(columnNames);

                if (columnNames?.Count == 0)
                {
                    message = ResourcesHelper.GetValue("_General_CouldNotInsert_ClipboardDidNotContainUsefulData_");
                    return false;
                }

                // Clear removes all rows but keeps the columns.
                _dataTable.Clear();

                if (replaceTable)
                {
                    // Replace mode rebuilds every column as a string column named from the header,
                    // with the type shown under the name in the caption.
                    _dataTable.Columns.Clear();

                    foreach (var columnName in columnNames)
                    {
                        var dataType = typeof(string);
                        const string defaultValue = "";

                        var column =
                            new DataColumn()
                            {
                                ColumnName = columnName,
                                DefaultValue = defaultValue,
                                DataType = dataType,
                                Caption = $"{columnName}\r\n({DataElementInfoTypes.String.ToString()})"
                            };

                        _dataTable.Columns.Add(column);
                    }

                    // indexer counts the rows actually added; skipped lines leave it behind i.
                    var indexer = 0;
                    // Data starts at the second line, since the first was the header.
                    for (var i = 1; i < lines.Length; i++)
                    {
                        // Bail if the current line is empty
                        if (lines[i].IsNullOrEmpty())
                        {
                            continue;
                        }

                        // Split into cells; a leading tab stands for an empty first cell, unless
                        // the line has a cell more than the table, as a copy with row headers gives
                        var cellValues = lines[i].Split('\t');
                        // For a 3-column table, "\tA\tB\tC" gives 4 cells and drops the empty
                        // first one, while "\tB\tC" keeps 3 cells with an empty first cell.
                        if (cellValues.Length > _dataTable.Columns.Count && cellValues[0].Length == 0)
                        {
                            cellValues = cellValues.Skip(1).ToArray();
                        }

                        // Bail if cell values are unuseful
                        if (cellValues == null || cellValues.Length == 0)
                        {
                            continue;
                        }

                        _dataTable.Rows.Add();
                        for (int j = 0; j < _dataTable.Columns.Count; j++)
                        {
                            // Missing trailing cells become empty text, and extra cells are
                            // ignored.
                            var value = cellValues.Length > j ? cellValues[j] : string.Empty;
                            
                            _dataTable.Rows[indexer][j] = value;
                        }

                        indexer++;
                    }
                }
                else
                {
                    var indexer = 0;
                    // In this mode the header is used only for the column-name check. The loop
                    // starts at index 0, so the first line is also added as a row, converted to
                    // the existing column types.
                    for (int i = 0; i < lines.Length; i++)
                    {
                        // Bail if the current line is empty
                        if (lines[i].IsNullOrEmpty())
                        {
                            continue;
                        }

                        // Split into cells; a leading tab stands for an empty first cell, unless
                        // the line has a cell more than the table, as a copy with row headers gives
                        var cellValues = lines[i].Split('\t');
                        if (cellValues.Length > _dataTable.Columns.Count && cellValues[0].Length == 0)
                        {
                            cellValues = cellValues.Skip(1).ToArray();
                        }

                        // Bail if cell values are unuseful
                        if (cellValues == null || cellValues.Length == 0)
                        {
                            continue;
                        }

                        _dataTable.Rows.Add();
                        for (int j = 0; j < _dataTable.Columns.Count; j++)
                        {
                            // A missing cell passes null, which ConvertOrDefault turns into empty
                            // text, 0 or false depending on the column type.
                            var value = cellValues.Length > j ? cellValues[j] : null;
                            _dataTable.Rows[indexer][j] = ConvertOrDefault(value, _dataTable.Columns[j].DataType);
                        }

                        indexer++;
                    }
                }

                Refresh();

                return true;
            }
            catch (Exception ex)
            {
                // Any exception is reported with its own message appended.
                message = ResourcesHelper.GetValue("_General_CouldNotPasteData_") + "\r\n" + ex.Message;
                return false;
            }
        }
        #endregion

        #region API Panel helper methods

        private void CopyApiLink(object sender, MouseButtonEventArgs e)
        {
            // Copies an API address whose name query parameter is the current name box text; the
            // host part is placeholder text.
            WindowExtensions.TryRun(this, () => Clipboard.SetText("https://[Obdenix Box IP]:40405/api/data?name=" + NameTextBox.Text));
        }

        #endregion

    }
}
