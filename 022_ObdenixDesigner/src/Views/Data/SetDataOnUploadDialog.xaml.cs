/*
 * Asks, per target box, for the values of package variables marked to be set on upload and for
 * edge devices on package edge list entries that have none assigned. The constructor reads the
 * package, builds one shared set of label-and-input panels and creates one BoxSpecificDataMapping
 * per box. On load the dialog fetches each box's stored values and edge assignments, then selects
 * the first box. Switching boxes saves the form into the mapping of the box being left and loads
 * the new one, so the mappings, not the controls, hold per-box state. Edge drop-downs build their
 * choices only when opened. OK saves the visible box, validates every mapping and closes only when
 * all pass.
 */
using Obdenix.Common;
using Obdenix.Common.Data;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Edge;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data.PBEdge;
using Obdenix.Designer.Helpers;
using Syncfusion.Data.Extensions;
using Syncfusion.Windows.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Label = Obdenix.Designer.Controls.Label;

namespace Obdenix.Designer.Views.Data;

public partial class SetDataOnUploadDialog : ObdenixWindow
{
    /// <summary>
    /// Border brush taken from the first control that is validated, and put back on controls that
    /// pass after having been marked red.
    /// </summary>
    private Brush? _defaultBorderBrush;

    /// <summary>
    /// One panel per upload-set variable, each holding a Label whose Tag is the raw variable name,
    /// plus one input control; the same panels serve every box.
    /// </summary>
    private List<StackPanel> _variableStackPanels;

    /// <summary>
    /// Edge assignment panels grouped by the name of the edge list element they belong to; each
    /// group also carries the edge type that filters its drop-down choices.
    /// </summary>
    private Dictionary<string, EdgeDatasourceStackPanelCollection> _obdenixEdgeStackPanels;

    /// <summary>
    /// Edge devices offered in every edge drop-down: devices already assigned in the package plus
    /// those from user data.
    /// </summary>
    private ObdenixEdgeDeviceCollection _selectableEdge;
    
    /// <summary>
    /// Per box, the devices found in that box's stored edge mappings; they are offered only while
    /// that box is selected.
    /// </summary>
    private Dictionary<ObdenixDevice, ObdenixEdgeDeviceCollection>? _boxStoredEdge;

    private PackageInfo _package;

    /// <summary>
    /// False when the package has neither upload-set variables nor edge entries without a device;
    /// the constructor then builds no mappings.
    /// </summary>
    public bool IsDataAvailable { get; }

    /// <summary>
    /// One entry per box, or a single entry with a null box when no boxes were given; this list is
    /// what the device list box shows.
    /// </summary>
    public List<BoxSpecificDataMapping> BoxDataMapping { get; }

    public SetDataOnUploadDialog(IEnumerable<ObdenixDevice> obdenixBoxes, PackageInfo package)
    {
        // Must run first, because loading the package adds input panels to containers defined in
        // the XAML.
        InitializeComponent();

        BoxDataMapping = [];
        _boxStoredEdge = [];
        _selectableEdge = [];
        _variableStackPanels = [];
        _obdenixEdgeStackPanels = [];

        _package = package;

        // Both loaders also build the form controls as a side effect, so panel order follows the
        // package element order.
        List<IUploadDefinedVariable> definedVariables = LoadVariablesFromPackage();
        Dictionary<string, ObdenixEdgeMappingInfoObjectCollection> definedEdge = LoadEdgeFromPackage();

        IsDataAvailable = definedVariables.Any() || definedEdge.Any();

        if (!IsDataAvailable)
        {
            return;
        }

        // A null or empty box list still yields one mapping with a null box, shown as "Preview",
        // so values can be entered without a device.
        if (obdenixBoxes is not null && obdenixBoxes.Any())
        {
            foreach (ObdenixDevice box in obdenixBoxes)
            {
                BoxDataMapping.Add(new(box, definedVariables, definedEdge));
            }
        }
        else
        {
            BoxDataMapping.Add(new(null, definedVariables, definedEdge));
        }
    }

    private async void OnLoaded(object sender, RoutedEventArgs args)
    {
        await this.TryRunAsync(async () =>
        {
            DevicesListBox.ItemsSource = BoxDataMapping;

            // Devices from user data join those the package contributed in LoadEdgeFromPackage.
            foreach (ObdenixEdgeDevice device in ObdenixEdgeDeviceCollection.CreateFromUserData())
            {
                _selectableEdge.AddOrIgnore(device);
            }

            // Both fetches finish before a box is selected: setting SelectedIndex below raises the
            // selection change that copies the fetched values into the form.
            await FetchVariableValuesFromBoxesAsync().ConfigureAwait(true);

            await FetchEdgeFromBoxesAsync().ConfigureAwait(true);

            // Each section is hidden when it has no panels; the separator shows only when both
            // sections do.
            VariablesStackPanel.Visibility = _variableStackPanels.Any() ? Visibility.Visible : Visibility.Collapsed;
            EdgeStackPanel.Visibility = _obdenixEdgeStackPanels.Any() ? Visibility.Visible : Visibility.Collapsed;
            VariablesEdgeSeparator.Visibility = _variableStackPanels.Any() && _obdenixEdgeStackPanels.Any()
                ? Visibility.Visible
                : Visibility.Collapsed;

            if (DevicesListBox.Items.Count > 0)
            {
                DevicesListBox.SelectedIndex = 0;
            }
        });
    }

    private void OnOkButtonClick(object sender, RoutedEventArgs args)
    {
        this.TryRun(() =>
        {
            bool areAllInputsValid = true;

            // save current box params
            if (DevicesListBox.SelectedItem is BoxSpecificDataMapping selected)
            {
                // Without this write-back, edits to the selected box made since the last switch
                // would be missing from its mapping when it is validated.
                if (!SaveFormEntries(selected.Box))
                {
                    areAllInputsValid = false;
                }
            }

            // make sure that ALL boxes have valid params
            foreach (BoxSpecificDataMapping bvvm in BoxDataMapping)
            {
                // Every mapping is validated without stopping early so each one's IsValid flag is
                // updated; this checks parsed values against constraints, apart from the control
                // checks in SaveFormEntries.
                if (!bvvm.Validate())
                {
                    areAllInputsValid = false;
                }
            }

            if (areAllInputsValid)
            {
                // Setting DialogResult closes the dialog; if any check failed it stays open with
                // the invalid inputs marked.
                DialogResult = true;
            }
        });
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs args)
    {
        this.TryRun(() =>
        {
            DialogResult = false;
        });
    }

    private void OnDevicesListBoxSelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        this.TryRun(() =>
        {
            // If the form entries of the box being left are invalid, the event is marked handled.
            // The selection still changes and the new box is loaded, while the entered values
            // remain in the old box's mapping, where OK validates them.
            if (args.RemovedItems.Count > 0
                    && args.RemovedItems[0] is BoxSpecificDataMapping removed
                    && !SaveFormEntries(removed.Box))
            {
                args.Handled = true;
            }

            // When no box becomes selected, all panels are disabled and emptied so the previous
            // box's values are not left editable.
            if (args.AddedItems.Count > 0 && args.AddedItems[0] is BoxSpecificDataMapping added)
            {
                LoadFormEntries(added.Box);
            }
            else
            {
                _variableStackPanels.ForEach(s =>
                {
                    s.IsEnabled = false;
                    SetVariableValue(s, null);
                });

                // Fold flattens the panel lists of every edge group into one list.
                _obdenixEdgeStackPanels.Values.Fold((list, stackPanelCollection) =>
                {
                    list.AddRange(stackPanelCollection.StackPanels);

                    return list;
                }, new List<StackPanel>()).ForEach(s =>
                {
                    s.IsEnabled = false;

                    ComboBox cb = s.GetChild<ComboBox>();

                    cb.ItemsSource = null;
                    cb.SelectedIndex = -1;
                });
            }
        });
    }

    /// <summary>
    /// Keeps spin steps on the tick grid: a value that is a multiple of Step is accepted, and a
    /// change of exactly one Step from an off-grid value is replaced by the nearest grid point in
    /// that direction. Example with MinValue 0 and Step 0.5: going up from 1.2 to 1.7 gives N =
    /// Ceiling(2.4) = 3, so the value becomes 1.5 and the 1.7 is cancelled; going down from 1.2
    /// gives Floor(2.4) = 2 and 1.0. Other typed values pass through and are checked on save.
    /// </summary>
    private void OnInputDoubleTextBoxValueChanging(object sender, ValueChangingEventArgs args)
    {
        this.TryRun(() =>
        {
            if (sender is DoubleTextBox box)
            {
                double min = box.MinValue;
                double tickSize = box.Step;
                // A zero or negative Step means no tick constraint, so every change is accepted.
                if (tickSize <= 0)
                {
                    return;
                }

                object oldValue = args.OldValue;
                object newValue = args.NewValue;

                if (oldValue is double old && newValue is double @new)
                {
                    if (@new % tickSize == 0)
                    { // all good, value is valid
                        return;
                    }
                    else if (old - tickSize == @new || old + tickSize == @new)
                    { // handle scrolling using keyboard or scrollbar
                        const int LESS = -1, EQUAL = 0, MORE = 1;
                        int relative = old < @new
                            ? MORE
                            : (old == @new) ? EQUAL : LESS;

                        int N = relative switch
                        {
                            LESS => (int)Math.Floor(old / tickSize),
                            MORE => (int)Math.Ceiling(old / tickSize),
                            _ => -1
                        };

                        double oldTick = min + tickSize * N;
                        // N is -1 for an unchanged value and negative for negative old values; in
                        // those cases nothing is corrected.
                        if (N >= 0 && @new != oldTick)
                        {
                            box.Value = min + tickSize * N;
                            args.Cancel = true;
                        }
                    }
                }
            }
        });
    }

    /// <summary>
    /// Copies the stored values of the given box's mapping into the shared form controls and
    /// enables them; a null box matches the "Preview" mapping.
    /// </summary>
    private void LoadFormEntries(ObdenixDevice? selectedBox)
    {
        BoxSpecificDataMapping? mapping = BoxDataMapping.FirstOrDefault(
                    vvm => vvm.Box?.Equals(selectedBox) ?? selectedBox is null);

        if (mapping is null)
        {
            MessageBoxHelper.ShowError(this, "Internal error: Loading Data not possible. Could not find mapping entries for selected box.");

            return;
        }

        // load variables
        foreach (StackPanel s in _variableStackPanels)
        {
            s.IsEnabled = true;

            string? varName = s.GetChild<Label>().Tag as string;
            // Matched by name ignoring case, using the raw name kept in the label's Tag rather
            // than the displayed text with its type suffix.
            IUploadDefinedVariable? variable = mapping.VariablesMappingDict.FirstOrDefault(p => p.Key.Name.Equals(varName, StringComparison.InvariantCultureIgnoreCase)).Key;
            if (variable is null)
            {
                // Stops at the first unmatched variable, leaving the remaining panels and all edge
                // panels as they were.
                MessageBoxHelper.ShowError(this, $"Internal error: Could not load value for {varName}.");

                return;
            }

            SetVariableValue(s, mapping.VariablesMappingDict[variable]);
        }

        // load obdenix edge devices
        foreach (KeyValuePair<string, EdgeDatasourceStackPanelCollection> edgeDataCollection in _obdenixEdgeStackPanels)
        {
            string edgeDataName = edgeDataCollection.Key;
            foreach (StackPanel s in edgeDataCollection.Value.StackPanels)
            {
                s.IsEnabled = true;

                ComboBox cb = s.GetChild<ComboBox>();

                string label = s.GetChild<Label>().Text;

                // Entries are found by element name and then by the label text, which is the
                // mapping entry name set in LoadEdgeFromPackage.
                ObdenixEdgeMappingInfoObject mapping1 = mapping.EdgeMappingDict[edgeDataName][label];

                if (mapping1 is not null && mapping1.Device is not null)
                {
                    // Only the assigned device is put into the combo box so it can be shown; the
                    // full choice list is built when the drop-down opens.
                    Dictionary<string, ObdenixEdgeDevice> fedEdge = [];
                    fedEdge.Add(ParseVisibleEdgeName(mapping1.Device), mapping1.Device);

                    cb.ItemsSource = fedEdge;
                    cb.SelectedIndex = 0;
                }
                else
                {
                    cb.ItemsSource = null;
                    cb.SelectedIndex = -1;
                }
            }
        }
    }

    /// <summary>
    /// Writes the form controls into the given box's mapping and returns whether all variable
    /// inputs passed the control checks; edge selections are stored without checks.
    /// </summary>
    private bool SaveFormEntries(ObdenixDevice? selectedBox)
    {
        BoxSpecificDataMapping? mapping = BoxDataMapping.FirstOrDefault(
                    vvm => vvm.Box?.Equals(selectedBox) ?? selectedBox is null);

        if (mapping is null)
        {
            MessageBoxHelper.ShowError(this, "Internal error: Saving Data not possible. Could not find mapping entries for selected box.");

            return false;
        }

        bool isValid = true;

        // save variables
        foreach (StackPanel s in _variableStackPanels)
        {
            string? varName = s.GetChild<Label>().Tag as string;

            // &= keeps going after a failure so every invalid control gets its red border, and the
            // value is stored even when invalid so it survives a box switch.
            isValid &= ValidateVariableInputStackPanel(s, out string? varValue);

            IUploadDefinedVariable? variable = mapping.VariablesMappingDict.FirstOrDefault(p => p.Key.Name.Equals(varName, StringComparison.InvariantCultureIgnoreCase)).Key;
            if (variable is null)
            {
                MessageBoxHelper.ShowError(this, $"Internal error: Could not find mapping entry for variable '{varName}'.");

                return false;
            }

            mapping.VariablesMappingDict[variable] = varValue;
        }

        // save obdenix edge devices
        foreach (KeyValuePair<string, EdgeDatasourceStackPanelCollection> edge in _obdenixEdgeStackPanels)
        {
            string edgeDataName = edge.Key;
            ObdenixEdgeType edgeType = edge.Value.EdgeType;
            
            foreach (StackPanel s in edge.Value.StackPanels)
            {
                string label = s.GetChild<Label>().Text;

                ComboBox cb = s.GetChild<ComboBox>();

                // The blank choice carries a null device, so selecting it clears the assignment.
                ObdenixEdgeDevice? selectedEdge = cb.SelectedItem is KeyValuePair<string, ObdenixEdgeDevice> item
                    ? item.Value
                    : null;

                mapping.EdgeMappingDict[edgeDataName][label].Device = selectedEdge;
            }
        }

        return isValid;
    }

    /// <summary>
    /// Builds a label and one input control for a variable and adds the panel both to the variables
    /// section and to _variableStackPanels.
    /// </summary>
    private void AddVariablesInput(IUploadDefinedVariable variable)
    {
        StackPanel mainStackPanel = new StackPanel()
        {
            Margin = new Thickness(0,0,10,0)
        };

        Label varDescription = new()
        {
            Text = ParseVariableDisplayName(variable),
            Tag = variable.Name
        };
        mainStackPanel.Children.Add(varDescription);

        DataElementConstraint? constraint = (variable as IPersistableElement)?.Constraint;

        FrameworkElement input = null;
        // Booleans are tested before the constraint, so they get a CheckBox whatever their
        // constraint; a string constraint with a fixed value array gets a ComboBox, while one
        // holding a regular expression falls through to a plain TextBox and is matched only in
        // Validate.
        if (variable is ObdenixBooleanElementInfo)
        {
            input = new CheckBox();
        }
        else if (constraint is NumberElementConstraint numConstraint)
        {
            DoubleTextBox numberInput = new()
            {
                MinValueOnExceedMinDigit = true,
                MinimumNumberDecimalDigits = 0,
                MaximumNumberDecimalDigits = 50,
            };
            if (numConstraint.Min != null)
            {
                numberInput.MinValue = (double)numConstraint.Min;
            }
            if (numConstraint.Max != null)
            {
                numberInput.MaxValue = (double)numConstraint.Max;
            }
            if (numConstraint.TickSize != null)
            {
                numberInput.ScrollInterval = (double)numConstraint.TickSize;
                // Step is what both the ValueChanging handler and the step check in
                // ValidateVariableInputStackPanel read; without a TickSize it is left unset here.
                numberInput.Step = (double)numConstraint.TickSize;
            }

            numberInput.ValueChanging += OnInputDoubleTextBoxValueChanging;

            input = numberInput;
        }
        else if (constraint is StringElementConstraint stringConstraint && stringConstraint.Values is string[] selectableValues)
        {
            ComboBox cb = new();

            foreach(string selectableValue in selectableValues)
            {
                cb.Items.Add(selectableValue);
            }

            input = cb;
        }
        else
        {
            input = new TextBox();
        }

        mainStackPanel.Children.Add(input);

        VariablesContainer.Children.Add(mainStackPanel);

        _variableStackPanels.Add(mainStackPanel);
    }

    /// <summary>
    /// Display text is the name plus a type suffix, such as "Speed (Number)".
    /// </summary>
    private string ParseVariableDisplayName(IUploadDefinedVariable variable)
    {
        string typeDescription = variable switch
        {
            ObdenixStringElementInfo => " (String)",
            ObdenixNumberElementInfo => " (Number)",
            ObdenixBooleanElementInfo => " (Boolean)",
        };

        return variable.Name + typeDescription;
    }

    /// <summary>
    /// A null value empties the control: no text, no number, or an indeterminate CheckBox. Numbers
    /// and booleans are parsed back from the strings the validator produced.
    /// </summary>
    private void SetVariableValue(StackPanel varStackPanel, string? value)
    {
        if (varStackPanel.GetChild<ComboBox>() is ComboBox comboBox)
        {
            comboBox.Text = value ?? string.Empty;
        }
        else if (varStackPanel.GetChild<DoubleTextBox>() is DoubleTextBox textBox)
        {
            textBox.Value = value is null ? null : double.Parse(value);
        }
        else if (varStackPanel.GetChild<CheckBox>() is CheckBox checkBox)
        {
            checkBox.IsChecked = value is null ? null : bool.Parse(value);
        }
        else if (varStackPanel.GetChild<TextBox>() is TextBox tb)
        {
            tb.Text = value ?? string.Empty;
        }
    }

    /// <summary>
    /// Checks the single input of a panel, returns its value as a string, and marks the control red
    /// when invalid.
    /// </summary>
    public bool ValidateVariableInputStackPanel(StackPanel stackPanel, out string? value)
    {
        bool isValidInput = true;

        Control? relevantElement = null;

        if (stackPanel.GetChild<ComboBox>() is ComboBox comboBox)
        {
            isValidInput = comboBox.SelectedIndex != -1;
            value = (comboBox.SelectedItem as string) ?? comboBox.SelectedItem?.ToString() ?? string.Empty;

            relevantElement = comboBox;
        }
        else if (stackPanel.GetChild<DoubleTextBox>() is DoubleTextBox numberBox)
        {
            // A null Value fails both comparisons, so an empty number box is invalid. For the step
            // check, with MinValue 1 and Step 0.5, the value 2.5 gives 1.5 % 0.5 = 0 and passes,
            // while 2.2 leaves 0.2 and fails.
            isValidInput = numberBox.Value >= numberBox.MinValue && numberBox.Value <= numberBox.MaxValue;
            // also check correct step
            isValidInput = isValidInput && (numberBox.Step == default(double)
                || (numberBox.Value - numberBox.MinValue) % numberBox.Step == default(double));

            // For a null Value this yields an empty string, which Validate rejects because it does
            // not parse.
            value = numberBox.Value.ToString();

            relevantElement = numberBox;
        }
        else if (stackPanel.GetChild<CheckBox>() is CheckBox checkBox)
        {
            isValidInput = checkBox.IsChecked is not null;

            // Gives "True" or "False", which bool.TryParse in Validate accepts.
            value = checkBox.IsChecked?.ToString();

            relevantElement = checkBox;
        }
        else if(stackPanel.GetChild<TextBox>() is TextBox textBox)
        {
            // Any text, including empty, passes here; constraint checks happen in Validate.
            isValidInput = !(textBox.Text is null);

            value = textBox.Text;

            relevantElement = textBox;
        }
        else
        {
            isValidInput = false;

            value = null;
        }

        _defaultBorderBrush ??= relevantElement.BorderBrush;

        if (isValidInput && relevantElement is not null)
        {
            relevantElement.BorderBrush = _defaultBorderBrush;
        }
        else if (relevantElement is not null)
        {
            relevantElement.BorderBrush = Brushes.Red;
        }

        return isValidInput;
    }

    /// <summary>
    /// For each box and variable, asks the box for the value currently stored for this package; a
    /// non-empty answer replaces the package default in that box's mapping.
    /// </summary>
    private async Task FetchVariableValuesFromBoxesAsync()
    {
        var t = await TaskRunner.RunAsync(this, "Fetching variables data from boxes..", async (progreses, ct) =>
            {
                foreach (BoxSpecificDataMapping mapping in BoxDataMapping)
                {
                    for (int i = 0; i < mapping.VariablesMappingDict.Count; i++)
                    {
                        // A failure for one variable is swallowed, so it keeps its package value
                        // and the remaining variables are still fetched.
                        try
                        {
                            IUploadDefinedVariable variable = mapping.VariablesMappingDict.Keys.ElementAt(i);

                            string value = await DeviceHelper.GetVariableValueAsync(mapping.Box, _package.Manifest.ID, variable.Name, ct).ConfigureAwait(false);

                            if (!string.IsNullOrEmpty(value))
                            {
                                mapping.VariablesMappingDict[variable] = value;
                            }
                        }
                        catch { }
                    }
                }
            });

        t.Handle();
    }

    /// <summary>
    /// Returns the package elements marked to be set on upload, in package order, and creates one
    /// input panel for each.
    /// </summary>
    private List<IUploadDefinedVariable> LoadVariablesFromPackage()
    {
        List<IUploadDefinedVariable> variables = [];

        DataInfo? data = _package?.Data;
        if (data is null)
        {
            return variables;
        }

        variables.AddRange(data.Elements.Where(e => e is IUploadDefinedVariable v && v.SetValueOnUpload).Cast<IUploadDefinedVariable>());

        foreach (IUploadDefinedVariable variable in variables)
        {
            AddVariablesInput(variable);
        }

        return variables;
    }

    /// <summary>
    /// For each edge list element, entries that already have a named device are not asked about;
    /// their device is only added to the choices. Every other entry gets a null-device slot in the
    /// returned map under the element name and a labelled ComboBox panel in a three-column grid
    /// headed by that name.
    /// </summary>
    private Dictionary<string, ObdenixEdgeMappingInfoObjectCollection> LoadEdgeFromPackage()
    {
        Dictionary<string, ObdenixEdgeMappingInfoObjectCollection> edgeMap = [];
        
        if (_package?.Data == null)
        {
            return edgeMap;
        }

        foreach (DataElementInfo dei in _package.Data.Elements)
        {
            if (dei is EdgeListElementInfo eei)
            {
                UniformGrid? container = null;
                foreach (ObdenixEdgeMappingInfoObject edge in eei.DevicesMapping)
                {
                    // A port marks a simulated device and yields "Simulated <identifier>:<port>";
                    // otherwise the device name is used.
                    string? visibleEdgeName = edge.Device?.Port is int prt
                        ? $"Simulated {edge.Device.Identifier}:{prt}"
                        : edge.Device?.Name;
                    if (edge.Device is not null && !string.IsNullOrEmpty(visibleEdgeName))
                    {
                        _selectableEdge.AddOrIgnore(edge.Device);
                    }
                    else
                    {
                        if (!edgeMap.ContainsKey(dei.Name))
                        {
                            edgeMap.Add(dei.Name, new() { EdgeType = eei.EdgeType });
                        }

                        if (!_obdenixEdgeStackPanels.ContainsKey(dei.Name))
                        {
                            // The heading and grid are created the first time an element name
                            // needs a panel.
                            container = new() { Columns = 3 };

                            ObdenixEdgeContainer.Children.Add(new TextBlock { Text = dei.Name });
                            ObdenixEdgeContainer.Children.Add(container);

                            _obdenixEdgeStackPanels.Add(dei.Name, new(eei.EdgeType));
                        }

                        edgeMap[dei.Name].Add(new(edge.Name, null));

                        StackPanel mainStackPanel =
                            new StackPanel()
                            {
                                Margin = new Thickness(0, 0, 10, 0)
                            };

                        Label varDescription = new()
                        {
                            Text = edge.Name,
                        };
                        mainStackPanel.Children.Add(varDescription);

                        // DisplayMemberPath shows the dictionary key of each choice, and the Tag
                        // carries the element name so the drop-down handler can find its group and
                        // edge type.
                        ComboBox cb = new()
                        {
                            DisplayMemberPath = "Key",
                            Tag = dei.Name
                        };

                        cb.DropDownOpened += OnObdenixEdgeComboBoxDropDownOpened;

                        mainStackPanel.Children.Add(cb);

                        _obdenixEdgeStackPanels[dei.Name].StackPanels.Add(mainStackPanel);

                        container.Children.Add(mainStackPanel);
                    }
                }
            }
        }

        return edgeMap;
    }
    
    /// <summary>
    /// Rebuilds the choices each time the drop-down opens: the current selection with a blank entry
    /// before it, then devices of the group's edge type from the shared list, then those stored on
    /// the selected box, skipping repeated names. Devices chosen in other combo boxes of the same
    /// group are removed, so a device already picked there is not offered again.
    /// </summary>
    private void OnObdenixEdgeComboBoxDropDownOpened(object sender, EventArgs args)
    {
        this.TryRun(() =>
        {
            if (sender is not ComboBox patchedComboBox) { return; }

            string edgeDataName = patchedComboBox.Tag as string;
            ObdenixEdgeType neededEdgeType = _obdenixEdgeStackPanels[edgeDataName].EdgeType;

            // A default edge type counts as undefined for the group.
            if (neededEdgeType == default)
            {
                throw new NullReferenceException("Internal error: edge type not defined.");
            }

            Dictionary<string, ObdenixEdgeDevice> selectables = [];

            // A single space is the key of the blank entry, which maps to no device.
            const string NoneKey = " ";

            if (patchedComboBox.SelectedItem is KeyValuePair<string, ObdenixEdgeDevice> selectedItem)
            {
                if (selectedItem.Value != null)
                {
                    selectables.Add(NoneKey, null);
                    selectables.Add(selectedItem.Key, selectedItem.Value);
                }
            }

            foreach (ObdenixEdgeDevice device in _selectableEdge)
            {
                string visibleName = ParseVisibleEdgeName(device);

                if (device.EdgeType == neededEdgeType && !selectables.ContainsKey(visibleName))
                {
                    selectables.Add(visibleName, device);
                }
            }

            BoxSpecificDataMapping? currentMappingMatrix = DevicesListBox.SelectedItem as BoxSpecificDataMapping;
            if (currentMappingMatrix is not null)
            {
                if (currentMappingMatrix.Box is not null && (_boxStoredEdge?.ContainsKey(currentMappingMatrix.Box) ?? false))
                {
                    foreach (ObdenixEdgeDevice device in _boxStoredEdge[currentMappingMatrix.Box])
                    {
                        string visibleName = ParseVisibleEdgeName(device);

                        if (device.EdgeType == neededEdgeType && !selectables.ContainsKey(visibleName))
                        {
                            selectables.Add(visibleName, device);
                        }
                    }
                }
            }

            foreach (StackPanel stackPanel in _obdenixEdgeStackPanels[edgeDataName].StackPanels)
            {
                ComboBox cBox = stackPanel.GetChild<ComboBox>();
                if (cBox.Equals(patchedComboBox)) { continue; }
                if (cBox.SelectedItem is KeyValuePair<string, ObdenixEdgeDevice> item
                        && !item.Key.Equals(NoneKey))
                {
                    selectables.Remove(ParseVisibleEdgeName(item.Value));
                }
            }

            if (selectables != null && selectables.Any())
            {
                patchedComboBox.ItemsSource = selectables;
            }
            else
            {
                // With nothing to choose, the drop-down is closed again.
                patchedComboBox.IsDropDownOpen = false;
            }
        });
    }
    
    /// <summary>
    /// Uses the name, or the IP address if there is none, and appends the edge ID unless the name
    /// already equals it. Example: name "Press" with ID "E7" gives "Press (E7)"; no name or address
    /// gives " (E7)"; a missing ID appends "(EdgeID missing)".
    /// </summary>
    private string ParseVisibleEdgeName(ObdenixEdgeDevice edge)
    {
        string namef = edge.Name ?? edge.IPAddress;
        if (string.IsNullOrEmpty(namef) || !namef.Equals(edge.EdgeId))
        {
            namef = $"{namef} ({edge.EdgeId ?? "EdgeID missing"})";
        }
        return namef;
    }
    
    /// <summary>
    /// For each box, reads the edge mappings stored on it for this package and copies each stored
    /// device onto the entry with the same element and entry name in that box's mapping; all stored
    /// devices are also recorded in _boxStoredEdge for the drop-downs.
    /// </summary>
    private async Task FetchEdgeFromBoxesAsync()
    {
        var t = await TaskRunner.RunAsync(this, "Fetching edge data from boxes..", async (progreses, ct) =>
        {
            foreach (BoxSpecificDataMapping mapping in BoxDataMapping)
            {
                Dictionary<string, ObdenixEdgeMappingInfoObjectCollection> storedEdge =
                    await DeviceHelper.GetStoredObdenixEdgeMappingAsync(mapping.Box, _package.Manifest.ID, ct).ConfigureAwait(false);

                if (storedEdge is not null && storedEdge.Any())
                {
                    for (int i = 0; i < mapping.EdgeMappingDict.Count; i++)
                    {
                        // Errors for one element are swallowed, leaving its entries unassigned
                        // while other elements are still copied.
                        try
                        {
                            KeyValuePair<string, ObdenixEdgeMappingInfoObjectCollection> edge = mapping.EdgeMappingDict.ElementAt(i);

                            if (storedEdge.ContainsKey(edge.Key))
                            {
                                ObdenixEdgeMappingInfoObjectCollection storedCollection = storedEdge[edge.Key];

                                for (int j = 0; j < edge.Value.Count; j++)
                                {
                                    ObdenixEdgeMappingInfoObject obdenixEdge = edge.Value.ElementAt(j);

                                    if (storedCollection.ContainsName(obdenixEdge.Name))
                                    {
                                        obdenixEdge.Device = storedCollection[obdenixEdge.Name].Device;
                                    }
                                }
                            }
                        }
                        catch {}
                    }

                    if (!_boxStoredEdge.ContainsKey(mapping.Box))
                    {
                        _boxStoredEdge.Add(mapping.Box, new());
                    }
                
                    foreach(ObdenixEdgeMappingInfoObjectCollection edges in storedEdge.Values)
                    {
                        foreach (ObdenixEdgeMappingInfoObject e in edges)
                        {
                            _boxStoredEdge[mapping.Box].Add(e.Device);
                        }
                    }
                }
            }
        });

        t.Handle();
    }

    /// <summary>
    /// Per-box state edited through the shared form: variable values as strings and that box's own
    /// copy of the edge entries.
    /// </summary>
    public class BoxSpecificDataMapping : InfoObject
    {
        private bool _isValid;

        public string DisplayName { get; private set; }

        public bool IsValid
        {
            get { return _isValid; }
            set { SetProperty(value, ref _isValid); }
        }

        public ObdenixDevice Box { get; }

        public Dictionary<IUploadDefinedVariable, string> VariablesMappingDict { get; }

        public Dictionary<string, ObdenixEdgeMappingInfoObjectCollection> EdgeMappingDict { get; }

        public BoxSpecificDataMapping(ObdenixDevice box, List<IUploadDefinedVariable> uploadDefinedVariables, Dictionary<string, ObdenixEdgeMappingInfoObjectCollection> uploadDefinedEdge)
        {
            Box = box;
            DisplayName = Box == null ? "Preview" : Box.Name;

            IsValid = true;

            VariablesMappingDict = [];
            foreach (IUploadDefinedVariable variable in uploadDefinedVariables)
            {
                // Starts from the package value, turned into a string so it can be edited and
                // parsed back in Validate.
                VariablesMappingDict.Add(variable, variable.Value is string s ? s : variable.Value.ToString());
            }
            
            EdgeMappingDict = [];
            foreach(KeyValuePair<string, ObdenixEdgeMappingInfoObjectCollection> collection in uploadDefinedEdge)
            {
                // Each box gets a clone, so assigning a device for one box leaves the others
                // unchanged.
                EdgeMappingDict.Add(collection.Key, collection.Value.Clone() as ObdenixEdgeMappingInfoObjectCollection);
            }
        }

        /// <summary>
        /// Checks only the variable values, stopping at the first that fails; a null value always
        /// fails. Booleans must parse as bool, and numbers must parse as double and satisfy their
        /// number constraint if one is set.
        /// </summary>
        public bool Validate()
        {
            foreach (KeyValuePair<IUploadDefinedVariable, string> variable in VariablesMappingDict)
            {
                bool row = variable.Value is not null && variable.Key switch
                {
                    ObdenixBooleanElementInfo boolean => bool.TryParse(variable.Value, out _),
                    ObdenixNumberElementInfo number => double.TryParse(variable.Value, out double numAsDouble)
                        && (number.Constraint is not NumberElementConstraint numberConstraint || numberConstraint.ValidateValue(numAsDouble)),
                    ObdenixStringElementInfo str => str.Constraint is not StringElementConstraint strConstraint // no constraint?
                        || (strConstraint.Values is string[] selectionValues ? selectionValues.Contains(variable.Value, StringComparison.InvariantCulture) // the value must be contained in the values or
                            : strConstraint.Values is string regularExpr && Regex.IsMatch(variable.Value, regularExpr)), // must match the regular expression
                };

                if (!row)
                {
                    IsValid = false;

                    return false;
                }
            }

            IsValid = true;

            return true;
        }
    }
    
    /// <summary>
    /// Panels of one edge list element together with the edge type its drop-downs filter on.
    /// </summary>
    public class EdgeDatasourceStackPanelCollection
    {
        public ObdenixEdgeType EdgeType { get; private set; }
        
        public List<StackPanel> StackPanels { get; private set; }
        
        public EdgeDatasourceStackPanelCollection(ObdenixEdgeType edgeType)
        {
            EdgeType = edgeType;
            
            StackPanels = [];
        }
    }
}
