/*
 * Builds a dialog that asks for a value for each parameter of a function script and returns the
 * collected values. The constructor creates one input control per parameter that has a type other
 * than None: a text box, combo box, numeric box or check box, picked from the type and any
 * constraint. It places the inputs in a two-column grid and keeps each control in a name-keyed
 * map. The OK handler reads each control back through that map into ParameterValues, converting it
 * by the parameter's type, and then sets DialogResult so the caller can read the values.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Grid = System.Windows.Controls.Grid;
using Label = Obdenix.Designer.Controls.Label;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for EditFunctionScriptValidationParametersDialog.xaml
    /// </summary>
    public partial class EditFunctionScriptValidationParametersDialog : ObdenixWindow
    {
        /// <summary>
        /// Set by the constructor and read again by the OK handler, which walks the same parameter
        /// list that built the inputs.
        /// </summary>
        public FunctionScriptInfo FunctionScript { get; set; }
        /// <summary>
        /// Filled only by the OK handler, one entry per non-None parameter, so callers should read
        /// it after the dialog returns true.
        /// </summary>
        public Dictionary<string, object> ParameterValues { get; }
        /// <summary>
        /// Maps each parameter name to its input control; both the focus step and the OK handler
        /// look controls up here by name.
        /// </summary>
        private Dictionary<string, Control> ParameterInputs { get; }

        public EditFunctionScriptValidationParametersDialog(FunctionScriptInfo functionScript)
        {
            InitializeComponent();

            FunctionScript = ObjectExtensions.GetOrThrowIfNull(functionScript, nameof(functionScript));
            ParameterValues = new Dictionary<string, object>();
            ParameterInputs = new Dictionary<string, Control>();

            // Counts every parameter, None ones included, so the grid can get more rows than the
            // placed inputs need: five parameters give three rows.
            var rows = (int)Math.Ceiling(((double)functionScript.Parameters.Count) / 2);

            // Turns the row count into a comma-separated list of star entries: 3 gives "***", then
            // "*,*,*,", trimmed to "*,*,*".
            ParameterGrid.Rows = new string('*', rows).Replace("*", "*,").TrimEnd(',');

            // Counts only the inputs actually placed, so skipped parameters leave no gap in the
            // grid.
            var idx = 0;
            foreach (var parameter in functionScript.Parameters)
            {
                if (parameter.ParameterType == FunctionScriptParameterType.None)
                    continue;

                Control input = null;
                Label label = null;

                if (parameter.UseConstraint)
                {
                    if (parameter.ParameterType == FunctionScriptParameterType.String)
                    {
                        // A combo box is used only when the constraint lists at least one allowed
                        // value; otherwise free text is accepted.
                        if (parameter.Constraint is StringElementConstraint strElCon
                            && (string[])strElCon.Values != null
                            && ((string[])strElCon.Values).Length > 0)
                        {
                            input = new ComboBox()
                            {
                                ItemsSource = (string[])strElCon.Values,
                                SelectedIndex = 0,
                            };
                        }
                        else
                        {
                            input = new TextBox();
                        }
                    }
                    else if (parameter.ParameterType == FunctionScriptParameterType.Number)
                    {
                        var dtbNumberInput = new Syncfusion.Windows.Shared.DoubleTextBox();

                        if (parameter.Constraint is NumberElementConstraint nmbElCon)
                        {
                            var min = nmbElCon.Min;
                            // A max below min is treated as having no upper limit.
                            var max = nmbElCon.Max < nmbElCon.Min ? double.PositiveInfinity : nmbElCon.Max;
                            // A positive TickSize is used as given; otherwise the step is 1 for an
                            // open range, 0 when max equals min, and a tenth of the range
                            // otherwise: min 0 and max 50 give 5.
                            var tickSize = !(nmbElCon.TickSize <= 0) ? nmbElCon.TickSize : nmbElCon.Max < nmbElCon.Min ? 1 : nmbElCon.Max == nmbElCon.Min ? 0 : (nmbElCon.Max - nmbElCon.Min) / 10;

                            dtbNumberInput.MinValue = (double)min;
                            dtbNumberInput.MaxValue = (double)max;
                            // With the null option, a cleared box shows min.
                            dtbNumberInput.UseNullOption = true;
                            dtbNumberInput.NullValue = min;
                            dtbNumberInput.ScrollInterval = (double)tickSize;
                            dtbNumberInput.MinValidation = Syncfusion.Windows.Shared.MinValidation.OnLostFocus;
                            dtbNumberInput.MaxValidation = Syncfusion.Windows.Shared.MaxValidation.OnLostFocus;
                            dtbNumberInput.PasteMode = Syncfusion.Windows.Shared.PasteMode.Advanced;
                            // The displayed precision follows the step, so a fractional step such
                            // as 0.25 is not rounded away.
                            dtbNumberInput.NumberDecimalDigits = NumberHelper.GetDecimalDigits((double)tickSize);

                            // Snapping runs when focus leaves the box, in step with the
                            // OnLostFocus min and max validation set above.
                            dtbNumberInput.LostFocus += (s, e) =>
                            {
                                if ((double)tickSize > 0)
                                {
                                    // An empty box is treated as min before snapping.
                                    var original = dtbNumberInput.Value ?? (double)min;
                                    // Snaps to the nearest multiple of the step counted from min:
                                    // step 5, min 3 and value 12 give 13.
                                    var nearest = (double)min + Math.Round((original - (double)min) / (double)tickSize) * (double)tickSize;
                                    if (original != nearest)
                                    {
                                        dtbNumberInput.Value = nearest;
                                    }
                                }
                                else
                                {
                                    // A zero step only arises when max equals min, so the single
                                    // allowed value is forced.
                                    dtbNumberInput.Value = (double)min;
                                }
                            };
                        }

                        // With no number constraint, the box gets no range, step or snapping.
                        input = dtbNumberInput;
                    }
                    else if (parameter.ParameterType == FunctionScriptParameterType.Boolean)
                    {
                        input = new CheckBox();
                    }
                }
                else
                {
                    // Without a constraint, numbers are shown with zero decimal digits.
                    input = parameter.ParameterType switch
                    {
                        FunctionScriptParameterType.String => new TextBox(),
                        FunctionScriptParameterType.Number => new Syncfusion.Windows.Shared.DoubleTextBox() { NumberDecimalDigits = 0 },
                        FunctionScriptParameterType.Boolean => new CheckBox(),
                    };
                }

                // Input stays null when a constrained parameter has a type other than String,
                // Number or Boolean, and no panel is added.
                if (input != null)
                {
                    // Dictionary.Add throws on a repeated parameter name, so names must be unique.
                    ParameterInputs.Add(parameter.ParameterName, input);
                    // The automation id includes the parameter name, so each input can be found by
                    // name.
                    AutomationProperties.SetAutomationId(input, $"EditFunctionScriptValidationParameters_Input_{parameter.ParameterName}");

                    var panel = new StackPanel();
                    panel.Children.Add(new Label
                    {
                        Text = $"{parameter.ParameterName} ({parameter.ParameterType})",
                    });
                    panel.Children.Add(input);

                    if (label != null)
                    {
                        label.Style = (Style)Resources["SmallLabelStyle"];
                        panel.Children.Add(label);
                    }

                    // Fills the grid left to right: idx 3 goes to row 1, column 1.
                    var row = (int)Math.Floor((double)idx / 2);
                    var col = idx % 2;
                    // Right-column panels get a gap on their left, and left-column panels get a
                    // gap below.
                    if (col == 1)
                    {
                        panel.Margin = new Thickness(5, 0, 0, 0);
                    }
                    else
                    {
                        panel.Margin = new Thickness(0, 0, 0, 5);
                    }

                    Grid.SetRow(panel, row);
                    Grid.SetColumn(panel, col);

                    ParameterGrid.Children.Add(panel);

                    idx++;
                }
            }

            if (ParameterInputs.Count > 0)
            {
                // Focuses the input of the first declared parameter that has one.
                foreach (var parameter in functionScript.Parameters)
                {
                    // Walks the declared order rather than the map, so focus follows the parameter
                    // list.
                    if (ParameterInputs.TryGetValue(parameter.ParameterName, out var firstInput))
                    {
                        firstInput.Focus();
                        break;
                    }
                }
            }
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                foreach (var parameter in FunctionScript.Parameters)
                {
                    // Parameters of type None have no input and are skipped.
                    if (parameter.ParameterType == FunctionScriptParameterType.None)
                        continue;

                    // Looks the control up by name; the same skip of None keeps this in step with
                    // how the constructor built the map.
                    var control = ParameterInputs[parameter.ParameterName];

                    if (parameter.ParameterType == FunctionScriptParameterType.String)
                    {
                        if (control is TextBox textBoxInput)
                        {
                            // The sentinel is matched without regard to case, so "__NIL__" also
                            // yields null.
                            if (textBoxInput.Text.ToLowerInvariant() == "__nil__")
                            {
                                ParameterValues.Add(parameter.ParameterName, null);
                            }
                            else
                            {
                                ParameterValues.Add(parameter.ParameterName, textBoxInput.Text);
                            }
                        }
                        else if (control is ComboBox comboBoxInput)
                        {
                            // SelectedValue holds the chosen string; with no selection, an empty
                            // string is stored.
                            ParameterValues.Add(parameter.ParameterName, comboBoxInput.SelectedValue ?? string.Empty);
                        }
                        else
                        {
                            ParameterValues.Add(parameter.ParameterName, string.Empty);
                        }
                    }
                    else if (parameter.ParameterType == FunctionScriptParameterType.Boolean)
                    {
                        if (control is CheckBox checkBoxInput)
                        {
                            ParameterValues.Add(parameter.ParameterName, checkBoxInput.IsChecked ?? false);
                        }
                        else
                        {
                            ParameterValues.Add(parameter.ParameterName, false);
                        }
                    }
                    else if (parameter.ParameterType == FunctionScriptParameterType.Number)
                    {
                        if (control is Syncfusion.Windows.Shared.DoubleTextBox integerInput)
                        {
                            // An empty number box yields 0.
                            ParameterValues.Add(parameter.ParameterName, integerInput.Value ?? 0);
                        }
                        else
                        {
                            ParameterValues.Add(parameter.ParameterName, 0.0);
                        }
                    }
                }

                // Setting DialogResult closes a window shown with ShowDialog, and the caller sees
                // true.
                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // A false result tells the caller to ignore ParameterValues.
            DialogResult = false;
        }
    }
}
