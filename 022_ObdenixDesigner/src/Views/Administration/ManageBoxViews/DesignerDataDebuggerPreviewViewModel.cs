/*
 * Turns a DataDebuggerPreviewCapture into bindable state. ApplyPreview rebuilds the two captured
 * grids as DataTables, maps the captured script parameters to editable inputs that start at
 * type-based defaults, copies the timing and row-count values, and wraps each error for display.
 * ClearPreview sends null down the same path, so every preview property becomes null. Each
 * property setter raises PropertyChanged on every assignment, even when the value has not changed,
 * so the view refreshes after each apply. BuildTable relies on ConvertValue to parse each cell,
 * and BuildParameters relies on DefaultValue for starting values; all four helpers are static and
 * share no state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Obdenix.Common.Logging;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.ViewModels.ManageBox;

namespace Obdenix.Designer.Views.Administration.ManageBoxViews
{
    // View model for the data debugger preview. XAML binds here via DataContext.
    public class DesignerDataDebuggerPreviewViewModel : INotifyPropertyChanged
    {
        private Obdenix.Controls.DataDebugger.DataDebuggerTreeViewNodeItem _selectedDataExplorerItem;
        private DataTable _gridDataTable;
        private DataTable _variablesGridDataTable;
        private string _scriptContent;
        private List<DesignerScriptParameterInput> _scriptParameters;
        private string _averageLoadTime;
        private string _lastLoadTime;
        private string _lastReloadTime;
        /// <summary>
        /// Nullable, so a cleared or missing preview shows no count at all rather than zero.
        /// </summary>
        private int? _rowsCount;
        private bool _isInAction;
        private IEnumerable _errors;

        #region Properties

        /// <summary>
        /// No method in this class assigns it, so callers set it and it keeps its value through
        /// ApplyPreview and ClearPreview.
        /// </summary>
        public bool IsInAction
        {
            get => _isInAction;
            set { _isInAction = value; OnPropertyChanged(nameof(IsInAction)); }
        }

        public Obdenix.Controls.DataDebugger.DataDebuggerTreeViewNodeItem SelectedDataExplorerItem
        {
            get => _selectedDataExplorerItem;
            set { _selectedDataExplorerItem = value; OnPropertyChanged(nameof(SelectedDataExplorerItem)); }
        }

        public DataTable GridDataTable
        {
            get => _gridDataTable;
            set { _gridDataTable = value; OnPropertyChanged(nameof(GridDataTable)); }
        }

        public DataTable VariablesGridDataTable
        {
            get => _variablesGridDataTable;
            set { _variablesGridDataTable = value; OnPropertyChanged(nameof(VariablesGridDataTable)); }
        }

        public string ScriptContent
        {
            get => _scriptContent;
            set { _scriptContent = value; OnPropertyChanged(nameof(ScriptContent)); }
        }

        public List<DesignerScriptParameterInput> ScriptParameters
        {
            get => _scriptParameters;
            set { _scriptParameters = value; OnPropertyChanged(nameof(ScriptParameters)); }
        }

        public string AverageLoadTime
        {
            get => _averageLoadTime;
            set { _averageLoadTime = value; OnPropertyChanged(nameof(AverageLoadTime)); }
        }

        public string LastLoadTime
        {
            get => _lastLoadTime;
            set { _lastLoadTime = value; OnPropertyChanged(nameof(LastLoadTime)); }
        }

        public string LastReloadTime
        {
            get => _lastReloadTime;
            set { _lastReloadTime = value; OnPropertyChanged(nameof(LastReloadTime)); }
        }

        public int? RowsCount
        {
            get => _rowsCount;
            set { _rowsCount = value; OnPropertyChanged(nameof(RowsCount)); }
        }

        public IEnumerable Errors
        {
            get => _errors;
            set { _errors = value; OnPropertyChanged(nameof(Errors)); }
        }

        #endregion

        #region Methods

        // Apply a DataDebuggerPreviewCapture to the bindable properties.
        public void ApplyPreview(DataDebuggerPreviewCapture preview)
        {
            // With a null preview, the ?. chain yields null for every member, so BuildTable and
            // BuildParameters receive null and return null, which empties the grids and inputs.
            GridDataTable = BuildTable(preview?.Grid);
            VariablesGridDataTable = BuildTable(preview?.VariablesGrid);

            ScriptContent = preview?.ScriptContent;
            // Parameter inputs start from type defaults, not from any value held in the capture.
            ScriptParameters = BuildParameters(preview?.ScriptParameters);

            AverageLoadTime = preview?.AverageLoadTime;
            LastLoadTime = preview?.LastLoadTime;
            LastReloadTime = preview?.LastReloadTime;
            RowsCount = preview?.RowsCount;

            // Wrap each error in a LogEntryViewModel for the errors panel.
            Errors = preview?.Errors?.Select(e => new LogEntryViewModel(e, LogSource.Other)).ToList();
        }

        // Clear the preview.
        public void ClearPreview()
        {
            // Behaves like applying an empty capture: every bound property except IsInAction and
            // SelectedDataExplorerItem is set to null and raises PropertyChanged.
            ApplyPreview(null);
        }

        // Convert a grid capture into a DataTable with one column per capture column,
        // typed by the column's type name (string when missing or unknown).
        // ConvertValue parses each cell with CultureInfo.InvariantCulture so culture-specific
        // separators (e.g. German "," for decimal) do not affect the result.
        private static DataTable BuildTable(DataDebuggerGridCapture grid)
        {
            // A missing grid gives a null table rather than an empty one.
            if (grid == null) return null;

            var table = new DataTable();

            foreach (var col in grid.Columns)
            {
                // Type.GetType returns null for names it cannot resolve, for example "Int32"
                // without its namespace, and those columns fall back to string so every cell still
                // fits.
                var type = string.IsNullOrEmpty(col.TypeName) ? null : Type.GetType(col.TypeName);
                if (type == null) type = typeof(string);
                // Column names must be unique, so a repeated name gets a numeric suffix.
                var name = col.Name;
                // Example: columns Id, Id, Id become Id, Id_2, Id_3. For the third column both Id
                // and Id_2 are taken, so n reaches 3. The suffix is always appended to the
                // original name, never to an earlier suffix. An empty name skips the loop and goes
                // to Add unchanged.
                for (var n = 2; !string.IsNullOrEmpty(name) && table.Columns.Contains(name); n++) name = col.Name + "_" + n;
                table.Columns.Add(name, type);
            }

            foreach (var row in grid.Rows)
            {
                // Values are sized to the table, not to the row: a shorter row pads its missing
                // cells with DBNull through a null raw value, and cells beyond the column count
                // are dropped.
                var values = new object[table.Columns.Count];
                for (var i = 0; i < table.Columns.Count; i++)
                {
                    var raw = i < row.Count ? row[i] : null;
                    // Converts to the column's actual DataType, which is string whenever the type
                    // name could not be resolved.
                    values[i] = ConvertValue(raw, table.Columns[i].DataType);
                }
                table.Rows.Add(values);
            }

            return table;
        }

        // Parse via InvariantCulture so decimal/date round-trip is culture-independent.
        private static object ConvertValue(string raw, Type targetType)
        {
            // Null and empty text both become DBNull, so an empty cell cannot be told apart from a
            // missing one.
            if (string.IsNullOrEmpty(raw)) return DBNull.Value;
            try
            {
                // Example: "3.5" into a Double column gives 3.5 whatever the UI culture, while
                // "abc" into an Int32 column throws here and is caught below. For a string column
                // the text passes through unchanged.
                return Convert.ChangeType(raw, targetType, CultureInfo.InvariantCulture);
            }
            catch
            {
                // A cell that fails to convert becomes empty instead of aborting the whole table.
                return DBNull.Value;
            }
        }

        // Build one DesignerScriptParameterInput per captured script parameter.
        // Default value: 0 for Number, false for Boolean, empty string for everything else.
        private static List<DesignerScriptParameterInput> BuildParameters(List<DataDebuggerScriptParamCapture> parameters)
        {
            // Null in gives null out; an empty list gives an empty list.
            if (parameters == null) return null;
            return parameters.Select(p =>
            {
                FunctionScriptParameterType type;
                // This Enum.TryParse overload is case-sensitive and also accepts numeric text; a
                // null, unknown or differently cased name falls back to String.
                if (!Enum.TryParse(p.ParameterType, out type))
                    type = FunctionScriptParameterType.String;

                return new DesignerScriptParameterInput
                {
                    ParameterName = p.ParameterName,
                    ParameterType = type,
                    Value = DefaultValue(type)
                };
            }).ToList();
        }

        // Default input value matching the parameter type.
        private static object DefaultValue(FunctionScriptParameterType type)
        {
            switch (type)
            {
                // A boxed Int32 zero, so a Number input starts as an int, not a double.
                case FunctionScriptParameterType.Number: return 0;
                case FunctionScriptParameterType.Boolean: return false;
                default: return string.Empty;
            }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Raised synchronously on the calling thread. Every setter passes nameof explicitly,
            // so CallerMemberName only supplies the name when the method is called with no
            // argument.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
