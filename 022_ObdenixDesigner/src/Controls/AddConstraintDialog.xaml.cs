/*
 * Edits the constraint of one list column in a WPF dialog. Initialize keeps the result of Clone on
 * the passed column in InfoObject, shows the string or number panel for its data type, and fills
 * the inputs from any existing constraint. The OK handler builds a new regex, value-list or
 * numeric constraint from the inputs and writes it onto InfoObject. If a DataTable with a matching
 * column was passed, OK then checks the existing cell values against that constraint and asks for
 * confirmation before setting DialogResult to true.
 */
using Newtonsoft.Json.Linq;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.ExtensionKit;
using Syncfusion.Windows.Controls.Input;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Obdenix.Designer.Controls;

internal partial class AddConstraintDialog : ObservableWindow
{
    /// <summary>
    /// Set only by Initialize. The OK handler writes the chosen constraint here, and the Clear
    /// handler reads its current constraint type.
    /// </summary>
    public ListElementColumnInfo InfoObject { get; set; }

    /// <summary>
    /// Used only by the OK handler, and only when it is a DataTable with a column named
    /// InfoObject.Name. The existing values in that column are then checked against the new
    /// constraint.
    /// </summary>
    private object DataTableBehind { get; set; }

    /// <summary>
    /// Holds the rows for the value-list mode. The whole list is replaced when an existing
    /// constraint is loaded, so the setter raises a change notification for the bound view.
    /// </summary>
    private BindingList<StringConstraintRow> _constraintList = new();
    /// <summary>
    /// Regex or Values. Decides whether OK reads the pattern box or the row list for a string
    /// column.
    /// </summary>
    private StringConstraintType _selectedStringConstraintType;

    public BindingList<StringConstraintRow> ConstraintList
    {
        get => _constraintList;
        set => SetProperty(ref _constraintList, value);
    }

    public StringConstraintType SelectedStringConstraintType
    {
        get => _selectedStringConstraintType;
        set => SetProperty(ref _selectedStringConstraintType, value);
    }

    public AddConstraintDialog()
    {
        InitializeComponent();
    }

    public AddConstraintDialog(object columnValue) : this()
    {
        Initialize(columnValue);
    }

    public AddConstraintDialog(object columnValue, object dataTableBehind) : this()
    {
        Initialize(columnValue, dataTableBehind);
    }

    /// <summary>
    /// Does nothing when columnValue is not a ListElementColumnInfo. The layout is built from the
    /// passed element, while all later edits go to InfoObject.
    /// </summary>
    private void Initialize(
        object columnValue,    
        object dataTableBehind = null)
    {
        if (columnValue is not ListElementColumnInfo element)
            return;

        InfoObject = element.Clone() as ListElementColumnInfo;

        UpdateConstraintsLayout(element);

        DataTableBehind = dataTableBehind;
    }

    /// <summary>
    /// Shows the panel for the data type, then fills the inputs from the existing constraint.
    /// Boolean columns get neither panel.
    /// </summary>
    private void UpdateConstraintsLayout(ListElementColumnInfo info)
    {
        DataElementInfoTypes type = info.DataType;
        DataElementConstraint constraint = info.Constraint;

        switch (type)
        {
            case DataElementInfoTypes.String:
                StringConstraintGrid.Visibility = Visibility.Visible;
                NumberConstraintGrid.Visibility = Visibility.Hidden;
                break;
            case DataElementInfoTypes.Number:
                StringConstraintGrid.Visibility = Visibility.Hidden;
                NumberConstraintGrid.Visibility = Visibility.Visible;
                
                // A number column without a constraint starts at 0 to 100 with step 1. These
                // values pass the multiple-of-step check in OK, so confirming unchanged fields
                // succeeds.
                if (constraint == null)
                {
                    NumberMin.Text = "0";
                    NumberMax.Text = "100";
                    NumberTick.Text = "1";
                }
                break;
            case DataElementInfoTypes.Boolean:
                StringConstraintGrid.Visibility = Visibility.Hidden;
                NumberConstraintGrid.Visibility = Visibility.Hidden;
                break;
        }

        // Hidden by default and shown only when a value-list constraint was loaded.
        ClearButton.Visibility = Visibility.Hidden;

        if (constraint is null)
            return;

        switch (constraint)
        {
            case NumberElementConstraint numberConstraint:
                NumberMin.Text = numberConstraint.Min?.ToString() ?? string.Empty;
                NumberMax.Text = numberConstraint.Max?.ToString() ?? string.Empty;
                NumberTick.Text = numberConstraint.TickSize?.ToString() ?? string.Empty;
                break;
            case StringElementConstraint stringConstraint:
                // Values may hold a string[] or a JArray. Anything else leaves values null and is
                // treated as a regex pattern below.
                var jsonVal = stringConstraint.Values as object;

                string[] values = jsonVal switch
                {
                    string[] arr => arr,
                    JArray arr2 => arr2.ToObject<string[]>(),
                    _ => null
                };

                if (values is null)
                {
                    SelectedStringConstraintType = StringConstraintType.Regex;
                    RegexPatternBox.Text = stringConstraint.Values.ToString() ?? string.Empty;
                }
                else
                {
                    SelectedStringConstraintType = StringConstraintType.Values;
                    // Empty entries do not become rows; their presence only ticks the checkbox,
                    // and OK adds a single empty string back when it is ticked. For example, ["a",
                    // "", "b"] gives the rows a and b with the box checked.
                    var hasEmptyValue = values.Any(string.IsNullOrEmpty);

                    AllowEmptyValuesCheckBox.IsChecked = hasEmptyValue;
                    ConstraintList = new BindingList<StringConstraintRow>(
                        values
                            .Where(s => !string.IsNullOrEmpty(s))
                            .Select(s => new StringConstraintRow { Option = s })
                            .ToList()
                    );
                    ClearButton.Visibility = Visibility.Visible;
                }

                break;
        }
    }

    /// <summary>
    /// Removes the row bound to the clicked delete button through its DataContext.
    /// </summary>
    private void DeleteColumnNameButton_Click(
        object sender,
        RoutedEventArgs e) =>
        ConstraintList.Remove((StringConstraintRow)((Button)sender).DataContext);

    private void OnRegexTemplatesButtonClick(
        object sender,
        RoutedEventArgs e)
    {
        // The chosen template replaces the pattern text only when the picker is confirmed.
        SelectElementFromListDialog dialog = DialogHelper.GetRegexDialog(this);

        if (dialog.PopupDialog())
            RegexPatternBox.Text = dialog.ResultPayload.ToString();
    }

    /// <summary>
    /// Skips empty input and case-insensitive duplicates, so "Red" is rejected when "red" exists.
    /// The text box is cleared only after a successful add, so rejected text stays in it.
    /// </summary>
    private void OnAddNewStringConstraintClick(
        object sender,
        RoutedEventArgs e) =>
        this.TryRun(() =>
        {
            var newConstraint = StringValueConstraintTextBox.Text;

            if (newConstraint.IsNullOrEmpty())
                return;
                
            if (ConstraintList.Any(c =>
                    string.Equals(c.Option, newConstraint, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            ConstraintList.Add(new StringConstraintRow(newConstraint));
            StringValueConstraintTextBox.Clear();
        });

    private void OnClearValuesClick(
        object sender,
        RoutedEventArgs e) =>
        this.TryRun(() =>
        {
            // Chooses what to clear from the stored constraint's type, not from the data type, so
            // nothing is cleared when no constraint was stored. Cleared number fields later parse
            // to 0 in OK.
            switch (InfoObject.Constraint)
            {
                case NumberElementConstraint:
                    NumberMin.Clear();
                    NumberMax.Clear();
                    NumberTick.Clear();
                    break;
                case StringElementConstraint:
                    switch (SelectedStringConstraintType)
                    {
                        case StringConstraintType.Regex:
                            RegexPatternBox.Clear();
                            break;
                        case StringConstraintType.Values:
                            ConstraintList.Clear();
                            break;
                    }

                    break;
            }
        });

    private void Window_PreviewKeyDown(
        object sender,
        KeyEventArgs e)
    {
        // Enter in the new-value box adds the value. Anywhere else it confirms the dialog. Marking
        // the event handled stops the key from reaching the focused control.
        if (e.Key == Key.Enter)
        {
            if (Keyboard.FocusedElement is TextBox textBox && textBox.Name == nameof(StringValueConstraintTextBox))
            {
                StringValueConstraintButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
            else
            {
                OkButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }

            e.Handled = true;
        }
    }

    private void OnOKButtonClick(
        object sender,
        RoutedEventArgs e) =>
        this.TryRun(() =>
        {
            switch (InfoObject.DataType)
            {
                case DataElementInfoTypes.String:
                    // An empty pattern or an empty row list leaves this null, so OK removes any
                    // string constraint.
                    StringElementConstraint newStringConstraint = null;
                    switch (SelectedStringConstraintType)
                    {
                        case StringConstraintType.Regex:
                            if (RegexPatternBox.Text.IsNotNullOrEmpty())
                                newStringConstraint = new StringElementConstraint
                                {
                                    Values = RegexPatternBox.Text
                                };
                            break;
                        case StringConstraintType.Values:
                            if (ConstraintList.Any())
                            {
                                var values = ConstraintList.Select(r => r.Option).ToList();
                                // Adds the empty string at most once, and only when the box is
                                // ticked.
                                if (AllowEmptyValuesCheckBox.IsChecked.GetValueOrDefault() && !values.Contains(string.Empty))
                                {
                                    values.Add(string.Empty);
                                }
                                newStringConstraint = new StringElementConstraint
                                {
                                    Values = values.ToArray()
                                };
                            }
                            break;
                    }

                    InfoObject.Constraint = newStringConstraint;
                    break;
                case DataElementInfoTypes.Number:
                    // A failed parse sets the out value to 0, so an empty field becomes 0. These
                    // fields use the current culture, while the data check below parses cells with
                    // the invariant culture.
                    double.TryParse(NumberMin.Text, NumberStyles.Any, CultureInfo.CurrentCulture,
                        out double min);
                    double.TryParse(NumberMax.Text, NumberStyles.Any, CultureInfo.CurrentCulture,
                        out double max);
                    double.TryParse(NumberTick.Text, NumberStyles.Any, CultureInfo.CurrentCulture,
                        out double tick);

                    // On either error the handler returns before DialogResult is set, so the
                    // dialog stays open.
                    if (min > max)
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("AddConstraintDialog_MinValueIsLargerThenMaxValue"));
                        return;
                    }

                    // Both bounds must be whole multiples of the tick, and a tick of 0 always
                    // fails. For example, min 0.5, max 10 and tick 0.5 pass, but min 1 with tick
                    // 0.3 fails because 1 % 0.3 leaves 0.1.
                    if (!IsMultipleOfStep(min, tick) || !IsMultipleOfStep(max, tick))
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("AddConstraintDialog_MinMaxMustBeDivisible"));
                        return;
                    }

                    InfoObject.Constraint = new NumberElementConstraint
                    {
                        Min = min,
                        Max = max,
                        TickSize = tick
                    };
                    break;
            }

            DataTable dataTable = DataTableBehind as DataTable;

            // The check runs only when the column exists in the table. An empty table skips it.
            if (dataTable is not null && dataTable.Columns[InfoObject.Name] is not null)
            {
                var columnValues = dataTable
                    .AsEnumerable()
                    .Select(row => row[InfoObject.Name])
                    .ToList();

                if (columnValues.Any())
                {
                    bool violatesConstraint = false;

                    // DBNull cells are dropped, and every other cell is compared as its ToString
                    // text.
                    var stringValues = columnValues
                        .Where(v => v != DBNull.Value)
                        .Select(v => v.ToString())
                        .ToList();

                    if (InfoObject.Constraint is StringElementConstraint uiStrConstraint 
                        && uiStrConstraint.Values is string[] allowedValues)
                    {
                        // Any cell outside the list, compared case-insensitively, is a violation.
                        // An empty-string cell counts unless the empty string was added through
                        // the checkbox.
                        violatesConstraint = stringValues.Except(allowedValues, StringComparer.OrdinalIgnoreCase).Any();
                    }
                    else if (InfoObject.Constraint is StringElementConstraint uiRegexConstraint
                             && uiRegexConstraint.Values is string regexValue)
                    {
                        // Empty cells are ignored. Regex.IsMatch accepts a match anywhere in the
                        // cell unless the pattern is anchored.
                        violatesConstraint = !stringValues
                            .Where(s => !string.IsNullOrEmpty(s))
                            .All(s => Regex.IsMatch(s, regexValue));
                    }
                    else if (InfoObject.Constraint is NumberElementConstraint uiNumberConstraint)
                    {
                        // Whitespace cells are ignored, and a cell that does not parse as an
                        // invariant-culture number counts as a violation.
                        violatesConstraint = !columnValues
                            .Where(v => v != DBNull.Value)
                            .Select(v => v.ToString())
                            .Where(s => !string.IsNullOrWhiteSpace(s)) 
                            .All(s => 
                            {
                                if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double val))
                                    return false;

                                double? uiMin = uiNumberConstraint.Min;
                                double? uiMax = uiNumberConstraint.Max;
                                double? uiStep = uiNumberConstraint.TickSize;

                                // A comparison with a null bound is false, so a missing bound
                                // never rejects a value.
                                if (val < uiMin || val > uiMax)
                                    return false;

                                // A step of 0 accepts every value that is in range.
                                if (uiStep == 0)
                                    return true;

                                decimal valDec = Convert.ToDecimal(val);
                                decimal uiMinDec = Convert.ToDecimal((object)uiMin);
                                decimal uiStepDec = Convert.ToDecimal((object)uiStep);

                                // Steps are counted from min, not from zero. With min 1 and step
                                // 2, 5 passes while 4 fails.
                                return (valDec - uiMinDec) % uiStepDec == 0;
                            });

                    }

                    // Violations only warn. Confirming keeps the new constraint, and declining
                    // leaves the dialog open.
                    if (violatesConstraint &&
                        !MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("AddConstraintDialog_ColumnDataValuesAreNotAllowedByConstraintWarning")))
                    {
                        return;
                    }
                }
            }

            // Setting DialogResult closes the window, and the caller reads InfoObject.
            DialogResult = true;
        });

    /// <summary>
    /// Uses decimal so that binary fractions leave no stray remainder; 0.3 % 0.1 is exactly 0 in
    /// decimal. A step of 0 returns false, so a zero tick is rejected in OK.
    /// </summary>
    private bool IsMultipleOfStep(double value, double step)
    {
        if (step == 0)
            return false;

        decimal valDec = Convert.ToDecimal(value);
        decimal stepDec = Convert.ToDecimal(step);
        return valDec % stepDec == 0;
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e) => DialogResult = false;
}
