/*
 * Lets the user create a new scalar data element (string, number or boolean) or edit an existing
 * one: its value, an optional constraint, the Save and read/write flags, the set-on-upload flag,
 * and an optional link to an MQTT variable listed by a hub. The constructor picks create or edit
 * mode, and OnLoaded fills the controls from that choice. Changes to the type, the constraint type
 * or the constraint rows all run through UpdateSingleValueControlVisibility, which decides whether
 * the value is typed into a text box or picked from the allowed values. OnOkButtonClick validates
 * the input, builds or updates Element, writes its constraint, flags, hub link and value, and asks
 * ValidateValueAgainstConstraint before it sets DialogResult. Hub variables come from
 * GetObdenixHubVariablesAsync, which reads the hub settings on the UI thread, issues an HTTP GET
 * and turns each raw JSON constraint into a typed object that UpdateConstrainsFromHubVariable can
 * copy into the form.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using Newtonsoft.Json;
using Obdenix.Common.Data;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Common.Network.Http;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.DataClients.MQTT.HubVariables;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.RestClient;
using Obdenix.Designer.ViewModels;
using Obdenix.Localization;

namespace Obdenix.Designer.Controls
{
    public partial class EditSingleVariableDialog : ObdenixWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// The Save choice to restore when set-on-upload is unchecked. It is captured from the
        /// element in OnLoaded and is otherwise updated only by SetSaveCheckBoxValue while the
        /// checkbox Tag is "User".
        /// </summary>
        bool _saveCheckBoxValue;
        /// <summary>
        /// The accessibility index to restore when set-on-upload is unchecked, using the mapping in
        /// SetAccessibility. The selection handler updates it only while the drop-down is open, so
        /// a programmatic change does not overwrite the user's choice.
        /// </summary>
        int _accessibilityComboBoxValue;

        #region Properties

        /// <summary>
        /// Set to true only by the element constructor and fixed after that. It decides whether
        /// OnLoaded fills the controls from Element, whether OK mutates Element or creates a new
        /// one, and how GetSelectedDataType finds the type.
        /// </summary>
        private bool Editing { get; }

        /// <summary>
        /// In edit mode this is the element passed in, and OK changes it in place. In create mode
        /// it stays null until OK builds a new element, so the caller should read it after a true
        /// DialogResult.
        /// </summary>
        internal DataElementInfo Element { get; private set; }

        private ConstraintSingleVariableType _selectedConstraintType;

        /// <summary>
        /// Holds the allowed values for a string constraint. UpdateSingleValueControlVisibility
        /// uses this list as the items of the value combo box.
        /// </summary>
        private BindingList<StringConstraintRow> _constraintList;

        /// <summary>
        /// The setter raises PropertyChanged, so bindings follow when OnLoaded or
        /// UpdateConstrainsFromHubVariable swap in a new list instead of clearing the old one.
        /// </summary>
        public BindingList<StringConstraintRow> ConstraintList
        {
            get => _constraintList;
            set
            {
                _constraintList = value;
                OnPropertyChanged(nameof(ConstraintList));
            }
        }

        /// <summary>
        /// LoadObdenixHubVariablesAsync fills this with every variable the hub returns, of all data
        /// types. The hub combo box gets only the subset that matches the selected type.
        /// </summary>
        public ObservableCollection<MqttVariable> ObdenixHubVariables { get; set; }
        private MqttVariable _selectedObdenixHubVariable;

        /// <summary>
        /// Assigning a variable copies its last value and its constraints into the form. It also
        /// disables constraint editing while a variable is linked and re-enables it when the value
        /// is set to null.
        /// </summary>
        public MqttVariable SelectedObdenixHubVariable
        {
            get => _selectedObdenixHubVariable;
            set
            {
                _selectedObdenixHubVariable = value;
                OnPropertyChanged(nameof(SelectedObdenixHubVariable));
                UpdateValueFromSelectedHubVariable();
            }
        }

        /// <summary>
        /// Besides notifying, the setter makes Predefined true for any type other than None. It
        /// then recomputes whether the value is shown as a text box or as a combo box of allowed
        /// values.
        /// </summary>
        public ConstraintSingleVariableType SelectedConstraintType
        {
            get => _selectedConstraintType;
            set
            {
                _selectedConstraintType = value;
                OnPropertyChanged(nameof(SelectedConstraintType));
                Predefined = value != ConstraintSingleVariableType.None;
                UpdateSingleValueControlVisibility();
            }
        }

        private bool _predefined;
        /// <summary>
        /// Decides whether OK stores a constraint on the element at all. The setter enables
        /// SingleValueGrid whatever value it receives.
        /// </summary>
        public bool Predefined
        {
            get => _predefined;
            set
            {
                _predefined = value;
                SingleValueGrid.IsEnabled = true;
                OnPropertyChanged(nameof(Predefined));
            }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// The parameterless constructor is create mode, so Editing stays false. DataContext is the
        /// window itself, so the XAML binds to the properties above.
        /// </summary>
        internal EditSingleVariableDialog()
        {
            InitializeComponent();
            DataContext = this;

            // For data-only packages, the second entry of the options list is removed and the
            // properties section is hidden.
            if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            {
                OptionsListBox.Items.RemoveAt(1);
                PropertiesSection.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Edit mode. It chains to the parameterless constructor first, so the package-type
        /// trimming applies here too.
        /// </summary>
        internal EditSingleVariableDialog(DataElementInfo element)
            : this()
        {
            // A null element is rejected here. Edit mode relies on Element throughout OnLoaded and
            // OnOkButtonClick.
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element), ResourcesHelper.GetValue("_General_ElementMustNotBeNull_UseTheZeroArgumentConstructorInstead_"));
            }

            LocalizationManager.SetResourceValue(LocalizationManager.Property(this, Window.TitleProperty), "_General_EditVariable");

            Editing = true;
            Element = element;
        }

        #endregion Constructor

        #region Event Handler

        /// <summary>
        /// Fills the form once the window is loaded. In edit mode it copies name, flags, type,
        /// value and constraint from Element; in create mode it offers the selectable types. Both
        /// paths end on the first options page with focus in the name box.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e) => this.TryRun(() =>
        {
            if (Editing)
            {
                NameTextBox.Text = Element.Name;
                NameTextBox.IsEnabled = false;

                // Only IPersistableElement elements have their flags, value and constraint loaded.
                // Any other element gets only its name.
                if (Element is IPersistableElement persistableElement)
                {
                    SaveCheckBox.IsChecked = _saveCheckBoxValue = persistableElement.Save;

                    // Maps the flags to a combo index: 1 when readable but not writable, 2 when
                    // readable and writable, and 0 otherwise. For example CanRead=true and
                    // CanWrite=false gives 1, because the second test fails. A writable but
                    // unreadable element also ends up at 0.
                    int accessibilityIndex = 0;

                    if (persistableElement.CanRead && !persistableElement.CanWrite)
                    {
                        accessibilityIndex = 1;
                    }

                    if (persistableElement.CanRead && persistableElement.CanWrite)
                    {
                        accessibilityIndex = 2;
                    }

                    // Also stored in _accessibilityComboBoxValue, so LoadSetOnUploadUi can return
                    // to this index when set-on-upload is switched off.
                    AccessibilityComboBox.SelectedIndex = _accessibilityComboBoxValue = accessibilityIndex;

                    // The type cannot change while editing. The combo box holds only the element's
                    // own type name and is disabled; OnOkButtonClick parses that string back into
                    // the enum.
                    SingleComboBox.ItemsSource = new[] { Element.ToTypeName() };
                    SingleComboBox.IsEnabled = false;
                    SingleComboBox.SelectedIndex = 0;

                    // Seeds Predefined from whether a constraint exists. Assigning
                    // SelectedConstraintType below sets Predefined again from the constraint type.
                    Predefined = persistableElement.Constraint != null;

                    switch (Element)
                    {
                        case ObdenixStringElementInfo _:
                            SetValueFieldVisibility(DataElementInfoTypes.String);
                            SingleValueTextBox.Text = Element.GetValueAsFormattedString(CultureInfo.InvariantCulture);
                            SingleValueTextBox.Focus();

                            ConstraintList = new BindingList<StringConstraintRow>();

                            // A string constraint's Values holds either one regex string or an
                            // array of allowed values, and the pattern match chooses the branch. A
                            // null constraint matches neither branch, so no constraint type is set
                            // here.
                            if (((StringElementConstraint)persistableElement.Constraint)?.Values is string regex)
                            {
                                SelectedConstraintType = ConstraintSingleVariableType.Regex;
                                RegexPatternBox.Text = regex ?? string.Empty;

                            }
                            else if (((StringElementConstraint)persistableElement.Constraint)?.Values is string[] constraintValues)
                            {
                                // An empty entry in the stored array is not shown as a row; it
                                // ticks AllowEmptyValuesCheckBox instead. This mirrors OK, which
                                // adds string.Empty when the box is ticked. For example {"A", "",
                                // "B"} gives rows A and B with the box ticked.
                                foreach (var option in constraintValues)
                                {
                                    if (option.IsNullOrEmpty())
                                    {
                                        AllowEmptyValuesCheckBox.IsChecked = true;
                                    }
                                    else
                                    {
                                        ConstraintList.Add(new StringConstraintRow(option));
                                    }
                                }
                                // The constraint type is set after the rows exist. That way
                                // UpdateSingleValueControlVisibility sees a non-empty list and
                                // shows the combo box, and the current value can then be selected
                                // in it.
                                SelectedConstraintType = ConstraintSingleVariableType.Values;
                                var value = Element.GetValueAsFormattedString(CultureInfo.InvariantCulture);
                                SingleValueConstraintComboBox.SelectedValue = value;
                            }

                            break;
                        case ObdenixNumberElementInfo _:
                            SetValueFieldVisibility(DataElementInfoTypes.Number);
                            SingleValueTextBox.Text = Element.GetValueAsFormattedString(CultureInfo.InvariantCulture);
                            SingleValueTextBox.Focus();

                            // Min, Max and TickSize are written with the current culture, and OK
                            // reads them back with double.TryParse, which also uses the current
                            // culture. Number constraints use the Values constraint type as well.
                            if (persistableElement.Constraint is NumberElementConstraint numberConstraint)
                            {
                                NumberDataMin.Text = numberConstraint.Min.ToString();
                                NumberDataMax.Text = numberConstraint.Max.ToString();
                                NumberDataTickSize.Text = numberConstraint.TickSize.ToString();
                                SelectedConstraintType = ConstraintSingleVariableType.Values;
                            }

                            break;
                        case ObdenixBooleanElementInfo booleanElementInfo:
                            SetValueFieldVisibility(DataElementInfoTypes.Boolean);
                            SingleValueBoolean.IsChecked = booleanElementInfo.ValueOfType;
                            break;
                    }

                    // A linked element triggers a hub load that tries to preselect its stored
                    // topic once the list arrives.
                    if (persistableElement.ShareWithObdenixHubMqtt)
                    {
                        LoadObdenixHubVariablesAsync(persistableElement.HubMqttTopic);
                    }

                    // The Save and accessibility values were captured above, so LoadSetOnUploadUi
                    // can restore them when set-on-upload is unchecked again.
                    if (Element is IUploadDefinedVariable uploadDefinedVariable)
                    {
                        SetValueOnUploadCheckBox.IsChecked = uploadDefinedVariable.SetValueOnUpload;
                    }
                }
            }
            else
            {
                // Create mode starts with an empty row list. Every enum value except Time is
                // offered, and index 0 selects the first of them.
                ConstraintList = new BindingList<StringConstraintRow>();

                var definedTypes = (DataElementInfoTypes[])Enum.GetValues(typeof(DataElementInfoTypes));

                SingleComboBox.ItemsSource = definedTypes.Where(i => i != DataElementInfoTypes.Time);
                SingleComboBox.SelectedIndex = 0;
                NameTextBox.Focus();
            }

            // Selecting the first options entry runs OptionsListBox_OnSelectionChanged, which
            // shows its block.
            OptionsListBox.SelectedIndex = 0;
            NameTextBox.Focus();
        });

        /// <summary>
        /// Switches between the General, Advanced and hub blocks by the Tag of the selected item.
        /// The hub page loads variables when the list is missing or empty; otherwise it re-applies
        /// the selected variable's value and constraints.
        /// </summary>
        private void OptionsListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (OptionsListBox.SelectedItem == null) return;

            switch ((OptionsListBox.SelectedItem as ListBoxItem)?.Tag.ToString())
            {
                case "General":
                    AdvancedOptionsBlock.Visibility = Visibility.Collapsed;
                    GeneralOptionsBlock.Visibility = Visibility.Visible;
                    ObdenixHubOptionsBlock.Visibility = Visibility.Collapsed;
                    break;
                case "Advanced":
                    GeneralOptionsBlock.Visibility = Visibility.Collapsed;
                    AdvancedOptionsBlock.Visibility = Visibility.Visible;
                    ObdenixHubOptionsBlock.Visibility = Visibility.Collapsed;
                    break;
                case "ObdenixHub":
                    GeneralOptionsBlock.Visibility = Visibility.Collapsed;
                    AdvancedOptionsBlock.Visibility = Visibility.Collapsed;
                    ObdenixHubOptionsBlock.Visibility = Visibility.Visible;
                    if (ObdenixHubVariables == null || ObdenixHubVariables.Count == 0)
                    {
                        LoadObdenixHubVariablesAsync();
                        break;
                    }
                    UpdateValueFromSelectedHubVariable();
                    break;
            }
        }

        /// <summary>
        /// Puts on the clipboard an API URL template that ends with the current name text as a
        /// query parameter. The host part is left as a placeholder for the user to fill in.
        /// </summary>
        private void CopyApiLink(object sender, MouseButtonEventArgs e) => this.TryRun(() =>
        {
            Clipboard.SetText($"https://[Obdenix Box IP]:40405/api/data?name={NameTextBox.Text}");
        });

        /// <summary>
        /// Runs when the type changes in create mode. It clears the hub list, which was filtered
        /// for the old type, shows the editors for the new type, normalises the value text and
        /// resets every constraint input.
        /// </summary>
        private void SingleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) => this.TryRun(() =>
        {
            // With the list emptied, the next visit to the hub page goes through the Count == 0
            // branch and reloads the variables for the new type.
            if (ObdenixHubVariables != null && ObdenixHubVariables.Count > 0)
            {
                ObdenixHubVariables.Clear();
            }

            if (SingleComboBox.SelectedItem is DataElementInfoTypes iSelectedItem)
            {
                switch (iSelectedItem)
                {
                    case DataElementInfoTypes.Number:
                        SingleValueTextBox.Visibility = Visibility.Visible;
                        SingleValueBoolean.Visibility = Visibility.Collapsed;
                        StringVariableConstrainsPanel.Visibility = Visibility.Collapsed;
                        NumberDataTypePanel.Visibility = Visibility.Visible;
                        NumberConstraintSingleVariableTypeOptionsPanel.Visibility = Visibility.Visible;
                        StringConstraintSingleVariableTypeOptionsPanel.Visibility = Visibility.Collapsed;
                        // Keeps the text only if it parses as a double in the current culture;
                        // otherwise it becomes "0". For example "abc" becomes "0" and "12" stays
                        // "12".
                        SingleValueTextBox.Text = double.TryParse(SingleValueTextBox.Text, out _) ? SingleValueTextBox.Text : "0";
                        break;
                    case DataElementInfoTypes.String:
                        SingleValueTextBox.Visibility = Visibility.Visible;
                        SingleValueBoolean.Visibility = Visibility.Collapsed;
                        StringVariableConstrainsPanel.Visibility = Visibility.Visible;
                        NumberDataTypePanel.Visibility = Visibility.Collapsed;
                        NumberConstraintSingleVariableTypeOptionsPanel.Visibility = Visibility.Collapsed;
                        StringConstraintSingleVariableTypeOptionsPanel.Visibility = Visibility.Visible;

                        // Drops the "0" default left over from the number type, so a new string
                        // starts empty.
                        SingleValueTextBox.Text = SingleValueTextBox.Text.Equals("0", StringComparison.InvariantCulture)
                            ? string.Empty
                            : SingleValueTextBox.Text;
                        break;

                    case DataElementInfoTypes.Boolean:
                        SingleValueTextBox.Visibility = Visibility.Collapsed;
                        SingleValueBoolean.Visibility = Visibility.Visible;
                        StringVariableConstrainsPanel.Visibility = Visibility.Collapsed;
                        NumberDataTypePanel.Visibility = Visibility.Collapsed;
                        NumberConstraintSingleVariableTypeOptionsPanel.Visibility = Visibility.Collapsed;
                        StringConstraintSingleVariableTypeOptionsPanel.Visibility = Visibility.Collapsed;
                        SingleValueGrid.IsEnabled = true;
                        break;
                }
            }

            // Resets every constraint input. Assigning None also turns Predefined off through the
            // SelectedConstraintType setter.
            ConstraintList?.Clear();
            RegexPatternBox.Text = string.Empty;
            AllowEmptyValuesCheckBox.IsChecked = false;
            NumberDataMin.Text = string.Empty;
            NumberDataMax.Text = string.Empty;
            NumberDataTickSize.Text = string.Empty;
            SelectedConstraintType = ConstraintSingleVariableType.None;
            UpdateSingleValueControlVisibility();
        });

        /// <summary>
        /// Parses a raw string as the selected type and calls the matching callback. Numbers use
        /// the invariant culture with NumberStyles.Any, so "1.5" gives 1.5 whatever the UI culture.
        /// A value that does not parse, such as "yes" for a boolean, calls nothing, and any
        /// callback may be null.
        /// </summary>
        private void UpdateValueBasedOnDataType(
        Action<string> stringAction,
        Action<double> numberAction,
        Action<bool> boolAction,
        string value)
        {
            switch (GetSelectedDataType())
            {
                case DataElementInfoTypes.String:
                    stringAction?.Invoke(value);
                    break;
                case DataElementInfoTypes.Number:
                    if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var numberResult))
                    {
                        numberAction?.Invoke(numberResult);
                    }
                    break;
                case DataElementInfoTypes.Boolean:
                    if (bool.TryParse(value, out var boolResult))
                    {
                        boolAction?.Invoke(boolResult);
                    }
                    break;
            }
        }

        /// <summary>
        /// Copies the linked hub variable's last value into the editor and then its constraints,
        /// but only when that last value is non-empty. Enabling of the constraint section is
        /// updated in every case.
        /// </summary>
        private void UpdateValueFromSelectedHubVariable()
        {
            if (SelectedObdenixHubVariable != null && !string.IsNullOrEmpty(SelectedObdenixHubVariable.LastValue))
            {
                UpdateValueBasedOnDataType(
                    s => SingleValueTextBox.Text = s,
                    n => SingleValueTextBox.Text = n.ToString(CultureInfo.InvariantCulture),
                    b => SingleValueBoolean.IsChecked = b,
                    SelectedObdenixHubVariable.LastValue
                );
                UpdateConstrainsFromHubVariable();
            }
            EnableDisableConstraintsSection();
        }


        /// <summary>
        /// Constraint editing is locked while a hub variable is linked and unlocked when none is
        /// selected.
        /// </summary>
        private void EnableDisableConstraintsSection()
        {
            if (SelectedObdenixHubVariable == null)
            {
                StringConstraintSingleVariableTypeOptionsPanel.IsEnabled = true;
                NumberConstraintSingleVariableTypeOptionsPanel.IsEnabled = true;
                ConstraintsMainSection.IsEnabled = true;
            }
            else
            {
                StringConstraintSingleVariableTypeOptionsPanel.IsEnabled = false;
                NumberConstraintSingleVariableTypeOptionsPanel.IsEnabled = false;
                ConstraintsMainSection.IsEnabled = false;
            }
        }
        /// <summary>
        /// Copies the typed constraint produced by GetObdenixHubVariablesAsync into the form. The
        /// type checks are independent. A null constraint clears every field, and a constraint of
        /// any other type matches no branch and leaves the fields unchanged.
        /// </summary>
        private void UpdateConstrainsFromHubVariable()
        {
            
            // Allowed values from the hub become rows. An empty value ticks
            // AllowEmptyValuesCheckBox instead, the same rule OnLoaded applies.
            if (SelectedObdenixHubVariable.Constraint is List<MqttStringConstraint> stringConstraints)
            {
                SelectedConstraintType = ConstraintSingleVariableType.Values;
                ConstraintList = new BindingList<StringConstraintRow>();
                foreach (var constraint in stringConstraints)
                    {
                        if (constraint.Value.IsNullOrEmpty())
                        {
                            AllowEmptyValuesCheckBox.IsChecked = true;
                        }
                        else
                        {
                            ConstraintList.Add(new StringConstraintRow(constraint.Value));
                        }
                    }
            }

            
            // A regex constraint selects the Regex type and copies its pattern into the pattern
            // box.
            if (SelectedObdenixHubVariable.Constraint is MqttStringRegexConstraint regexConstraint)
            {
                SelectedConstraintType = ConstraintSingleVariableType.Regex;
                RegexPatternBox.Text = regexConstraint.Regex;
            }

            // The hub's number limits are already strings and go straight into the text fields. OK
            // parses them later.
            if (SelectedObdenixHubVariable.Constraint is MqttNumberConstraint numberConstraint)
            {
                SelectedConstraintType = ConstraintSingleVariableType.Values;
                NumberDataMin.Text = numberConstraint.MinValue;
                NumberDataMax.Text = numberConstraint.MaxValue;
                NumberDataTickSize.Text = numberConstraint.TickSize;
            }

            if (SelectedObdenixHubVariable.Constraint == null)
            {
                SelectedConstraintType = ConstraintSingleVariableType.None;
                ConstraintList?.Clear();
                RegexPatternBox.Text = string.Empty;
                NumberDataMin.Text = string.Empty;
                NumberDataMax.Text = string.Empty;
                NumberDataTickSize.Text = string.Empty;
            }
        }

       
        /// <summary>
        /// Reads the editor as the selected type. For strings it uses GetStringValue; text that
        /// does not parse as a number gives 0 (invariant culture); an indeterminate checkbox gives
        /// false.
        /// </summary>
        private object GetCurrentValue()
        {
            switch (GetSelectedDataType())
            {
                case DataElementInfoTypes.String:
                    return GetStringValue();
                case DataElementInfoTypes.Number:
                    return double.TryParse(SingleValueTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out double d) ? d : 0d;
                case DataElementInfoTypes.Boolean:
                    return SingleValueBoolean.IsChecked ?? false;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Booleans are lower-cased, so true becomes "true", matching the hub's spelling. Other
        /// values use their default ToString.
        /// </summary>
        private string GetCurrentValueAsString()
        {
            var value = GetCurrentValue();

            if (GetSelectedDataType() == DataElementInfoTypes.Boolean)
            {
                return value.ToString().ToLower();
            }
            return value.ToString();
        }
        /// <summary>
        /// Removing all rows makes UpdateSingleValueControlVisibility fall back to the free-text
        /// value box.
        /// </summary>
        private void OnClearValuesClick(object sender, RoutedEventArgs e) => this.TryRun(() =>
        {
            ConstraintList.Clear();
            UpdateSingleValueControlVisibility();
        });

        /// <summary>
        /// Empty input is ignored. Duplicates are compared without case, so an existing "Red"
        /// blocks "red". The input box is cleared only after a row is actually added.
        /// </summary>
        private void OnAddNewStringConstraintClick(object sender, RoutedEventArgs e) => this.TryRun(() =>
        {
            var newConstraint = StringValueConstraintTextBox.Text;
            if (newConstraint.IsNullOrEmpty()) return;

            if (ConstraintList.Any(c => string.Equals(c.Option, newConstraint, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            ConstraintList.Add(new StringConstraintRow(newConstraint));
            StringValueConstraintTextBox.Clear();
            UpdateSingleValueControlVisibility();
        });

        /// <summary>
        /// Enter in the allowed-value input clicks its add button; Enter anywhere else clicks OK.
        /// Marking the event handled keeps the key from reaching the focused control.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (Keyboard.FocusedElement is TextBox focusedTextBox && focusedTextBox.Name == nameof(StringValueConstraintTextBox))
                {
                    StringValueConstraintButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                else
                {
                    OkButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Validates the name and value, builds or updates Element with its constraint, flags, hub
        /// link and value, and then asks ValidateValueAgainstConstraint. Each failed check shows a
        /// message, focuses the offending field and leaves the dialog open.
        /// </summary>
        private void OnOkButtonClick(object sender, RoutedEventArgs e) => this.TryRun(() =>
        {
            string valName;
            // The cleaned name is written back into the text box, and the code below uses the
            // box's text for the element's name.
            if (!ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out valName))
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                NameTextBox.Focus();
                return;
            }
            NameTextBox.Text = valName;
            var data = MainWindow.Current.ViewModel.Package.Data;

            // Uniqueness is checked only in create mode. In edit mode the name box is disabled and
            // the name is kept.
            if (!Editing && data.Elements[NameTextBox.Text] != null)
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheObjectNameIsAlreadyInUse_"));
                NameTextBox.Focus();
                return;
            }

            // For strings the value may come from the allowed-values combo box, so GetStringValue
            // is used instead of the text box.
            var selectedValue = SingleComboBox.SelectedValue;
            var enteredValue = selectedValue is DataElementInfoTypes && (DataElementInfoTypes)selectedValue == DataElementInfoTypes.String
                ? GetStringValue()
                : SingleValueTextBox.Text;

            // An empty value for a number becomes "0". An empty value for Time stops with a
            // message. An empty string is allowed. The comparison with the string "Boolean" covers
            // a selected value that is a string rather than the enum.
            if (enteredValue.IsNullOrEmpty()
                && !(selectedValue is DataElementInfoTypes && (DataElementInfoTypes)selectedValue == DataElementInfoTypes.Boolean)
                && SingleComboBox.SelectedValue != (object)"Boolean")
            {
                if (selectedValue is DataElementInfoTypes && (DataElementInfoTypes)selectedValue == DataElementInfoTypes.Number)
                {
                    SingleValueTextBox.Text = "0";
                }
                else if (selectedValue is DataElementInfoTypes && (DataElementInfoTypes)selectedValue == DataElementInfoTypes.Time)
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditSingleVariableDialog_YouNeedToDefineAValueForTheScalarDataType_"));
                    SingleValueTextBox.Focus();
                    return;
                }
            }

            // In edit mode the combo box holds a type-name string, and in create mode an enum
            // value. Both become an enum here.
            var selectedTypeAsString = SingleComboBox.SelectedItem as string;
            var elementType = selectedTypeAsString != null ?
                (DataElementInfoTypes)Enum.Parse(typeof(DataElementInfoTypes), selectedTypeAsString)
                : (DataElementInfoTypes)SingleComboBox.SelectedItem;

            switch (elementType)
            {
                case DataElementInfoTypes.String:
                    var strValue = GetStringValue();

                    // A fresh string constraint is attached to the element below in every string
                    // case. The Predefined branch further down may replace it or remove it.
                    var newConstraint = new StringElementConstraint();

                    if (SelectedConstraintType == ConstraintSingleVariableType.Values)
                    {
                        // Stores the rows, plus string.Empty when empty values are allowed. For
                        // example rows A and B with the box ticked store {"A", "B", ""}.
                        var constraintValues = ConstraintList.Select(x => x.Option).ToList();

                        if (AllowEmptyValuesCheckBox.IsChecked?? false)
                        {
                            constraintValues.Add(string.Empty);
                        }

                        newConstraint.Values = constraintValues.ToArray();
                    }

                    // The pattern is required, and the default value must match it. Regex.IsMatch
                    // finds a match anywhere unless the pattern is anchored, so "\d" accepts "a1".
                    if (SelectedConstraintType == ConstraintSingleVariableType.Regex)
                    {
                        if (RegexPatternBox.Text.IsNullOrWhiteSpace())
                        {
                            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditSingleVariableDialog_TheRegexIsRequired"));
                            RegexPatternBox.Focus();
                            return;
                        }

                        if (!Regex.IsMatch(strValue, RegexPatternBox.Text))
                        {
                            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditSingleVariableDialog_TheDefaultValueDoesMeetTheConstraint"));
                            SingleValueTextBox.Focus();
                            return;
                        }

                        newConstraint.Values = RegexPatternBox.Text;
                    }

                    // Editing changes the existing element's value. Creating builds a new element
                    // with the cleaned name.
                    if (Editing)
                    {
                        Element.Value = strValue;
                    }
                    else
                    {
                        Element = new ObdenixStringElementInfo(NameTextBox.Text, strValue);
                    }
                    ((IPersistableElement)Element).Constraint = newConstraint;
                    break;
                case DataElementInfoTypes.Number:
                    // A value that is not a number stops the OK with a message instead of saving.
                    if (!SingleValueTextBox.Text.TryConvertToDouble(out var numberValue))
                    {
                        MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditSingleVariableDialog_TheValueForTheScalarObjectIsNotOfTypeDouble_"));
                        SingleValueTextBox.Focus();
                        return;
                    }

                    // Limit text that is empty or does not parse becomes 0 through TryParse. An
                    // empty Max therefore means a maximum of 0, and a default value of 5 is
                    // rejected.
                    if (SelectedConstraintType == ConstraintSingleVariableType.Values)
                    {
                        double.TryParse(NumberDataMin.Text, out double min);
                        double.TryParse(NumberDataMax.Text, out double max);
                        double.TryParse(NumberDataTickSize.Text, out double tickSize);

                        if (numberValue < min || numberValue > max)
                        {
                            MessageBoxHelper.ShowError(
                                this, ResourcesHelper.GetValue("EditSingleVariableDialog_TheDefaultValueDoesMeetTheConstraint"));
                            SingleValueTextBox.Focus();
                            return;
                        }

                        // The step check runs in decimal so that decimal fractions divide exactly.
                        // With Min 0, TickSize 0.1 and value 0.3, 0.3m % 0.1m is 0 and passes,
                        // whereas double arithmetic leaves a remainder. A TickSize of 0 or less
                        // skips the check.
                        if (tickSize > 0)
                        {
                            var decimalValue = Convert.ToDecimal(numberValue);
                            var decimalMin = Convert.ToDecimal(min);
                            var decimalTickSize = Convert.ToDecimal(tickSize);

                            if ((decimalValue - decimalMin) % decimalTickSize != 0)
                            {
                                MessageBoxHelper.ShowError(
                                    this, ResourcesHelper.GetValue("EditSingleVariableDialog_TheDefaultValueDoesMeetTheConstraint"));
                                SingleValueTextBox.Focus();
                                return;
                            }
                        }
                    }

                    if (Editing)
                    {
                        Element.Value = numberValue;
                    }
                    else
                    {
                        Element = new ObdenixNumberElementInfo(NameTextBox.Text, numberValue);
                    }
                    break;
                case DataElementInfoTypes.Boolean:
                    // An indeterminate checkbox is stored as false.
                    var boolValue = SingleValueBoolean.IsChecked.HasValue && SingleValueBoolean.IsChecked.Value;
                    if (Editing)
                    {
                        Element.Value = boolValue;
                    }
                    else
                    {
                        Element = new ObdenixBooleanElementInfo(NameTextBox.Text, boolValue);
                    }
                    break;
                default:
                    // An unhandled type shows a message formatted with the type and leaves the
                    // dialog open.
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditSingleVariableDialog_UnknownDataTypeFound_0_"), elementType);
                    return;
            }

            // Copies the accessibility combo box into CanRead and CanWrite. The set-on-upload step
            // below can override them.
            SetAccessibility();

            if (Element is IPersistableElement p)
            {
                // The hub link is cleared first and set again only when the linked variable's type
                // string matches the element: "string", "number" or "bool". A type mismatch leaves
                // the element unlinked.
                p.Save = SaveCheckBox.IsChecked?? false;
                p.ShareWithObdenixHubMqtt = false;
                p.HubMqttTopic = null;
                if (SelectedObdenixHubVariable != null)
                {
                    if ((SelectedObdenixHubVariable.DataType == "string" && Element is ObdenixStringElementInfo) ||
                            (SelectedObdenixHubVariable.DataType == "number" && Element is ObdenixNumberElementInfo) ||
                            (SelectedObdenixHubVariable.DataType == "bool" && Element is ObdenixBooleanElementInfo))
                        {
                            p.ShareWithObdenixHubMqtt = true;
                            p.HubMqttTopic = SelectedObdenixHubVariable?.Topic ?? string.Empty;
                        }
                    
                }

                // When Predefined is set, this block rewrites the constraint built above. For
                // strings: None removes it, Values stores the rows (or removes the constraint when
                // there are no rows, even if empty values are allowed), and any other type stores
                // the regex text.
                if (Predefined)
                {
                    switch (Element)
                    {
                        case ObdenixStringElementInfo _:
                            if (SelectedConstraintType == ConstraintSingleVariableType.None)
                            {
                                p.Constraint = null;
                            }
                            else if (SelectedConstraintType == ConstraintSingleVariableType.Values)
                            {
                                if (p.Constraint == null)
                                {
                                    p.Constraint = new StringElementConstraint();
                                    ConstraintList = new BindingList<StringConstraintRow>();
                                }
                                var currentConstraintList = ConstraintList;
                                // With no rows, the constraint is removed even if
                                // AllowEmptyValuesCheckBox is ticked.
                                if (currentConstraintList.Count > 0)
                                {
                                    var constraintValues = currentConstraintList.Select(x => x.Option).ToList();
                                    if (AllowEmptyValuesCheckBox.IsChecked ?? false)
                                    {
                                        constraintValues.Add(string.Empty);
                                    }
                                    ((StringElementConstraint)p.Constraint).Values = constraintValues.ToArray();
                                }
                                else
                                {
                                    p.Constraint = null;
                                }
                            }
                            else
                            {
                                ((StringElementConstraint)p.Constraint).Values = RegexPatternBox.Text;
                            }
                            break;
                        case ObdenixNumberElementInfo _:
                            // For numbers: None removes the constraint. Otherwise a constraint is
                            // created if missing and gets the three limits, where unparseable text
                            // becomes 0.
                            if (SelectedConstraintType == ConstraintSingleVariableType.None)
                            {
                                p.Constraint = null;
                            }
                            else
                            {
                                if (p.Constraint == null)
                                {
                                    p.Constraint = new NumberElementConstraint();
                                }

                                if (p.Constraint is NumberElementConstraint xConstraint)
                                {
                                    xConstraint.Min = double.TryParse(NumberDataMin.Text, out var min) ? min : default;
                                    xConstraint.Max = double.TryParse(NumberDataMax.Text, out var max) ? max : default;
                                    xConstraint.TickSize = double.TryParse(NumberDataTickSize.Text, out var ticksize) ? ticksize : default;
                                }
                            }
                            break;
                    }
                }
                else
                {
                    // Without Predefined, the element keeps no constraint at all.
                    p.Constraint = null;
                }
                // Hub
                
                if (SelectedObdenixHubVariable != null && !string.IsNullOrEmpty(SelectedObdenixHubVariable.LastValue))
                {
                    // When a hub variable with a last value is linked, that value wins over the
                    // editor, parsed as the selected type. If it does not parse, the value set
                    // earlier stays.
                    UpdateValueBasedOnDataType(
                        s => Element.Value = s,
                        n => Element.Value = n,
                        b => Element.Value = b,
                        SelectedObdenixHubVariable.LastValue
                    );
                }
                else
                {
                    // Otherwise the editor value, typed by GetCurrentValue, becomes the element's
                    // value.
                    Element.Value = GetCurrentValue();
                }
            }
            
            // Set-on-upload forces read, write and Save on. This overrides the accessibility and
            // Save choices applied above.
            if (Element is IUploadDefinedVariable uploadElement)
            {
                uploadElement.SetValueOnUpload = SetValueOnUploadCheckBox.IsChecked ?? false;

                if (SetValueOnUploadCheckBox.IsChecked ?? false)
                {
                    if (Element is IPersistableElement persistable)
                    {
                        persistable.CanRead = true;
                        persistable.CanWrite = true;
                        persistable.Save = true;
                    }
                }
            }

            // A constraint violation only raises a confirmation. Declining keeps the dialog open,
            // even though Element has already been changed.
            if (!ValidateValueAgainstConstraint())
            {
                return;
            }

            DialogResult = true;
        });

        /// <summary>
        /// Returns true when there is no constraint or the value satisfies it. Otherwise it returns
        /// the user's answer to a confirmation, so true means the value may be kept anyway.
        /// </summary>
        private bool ValidateValueAgainstConstraint()
        {
            if (!(Element is IPersistableElement p) || p.Constraint == null)
            {
                return true;
            }

            // The value is compared as a string, and a null value counts as the empty string.
            var currentValue = Element.Value?.ToString() ?? string.Empty;

            switch (p.Constraint)
            {
                case StringElementConstraint strConstraint:
                    switch (strConstraint.Values)
                    {
                        // Allowed values match without case, so {"On", "Off"} accepts "on".
                        case string[] values:
                            if (values.Any(v => string.Equals(v, currentValue, StringComparison.OrdinalIgnoreCase)))
                            {
                                break;
                            }
                            return MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("EditSingleVariableDialog_ValueDoesNotMeetConstraintWarning"));

                        // An empty regex string matches neither case and passes. Regex.IsMatch
                        // finds a match anywhere unless the pattern is anchored.
                        case string regex when regex.IsNotNullOrEmpty():
                            if (Regex.IsMatch(currentValue, regex))
                            {
                                break;
                            }
                            return MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("EditSingleVariableDialog_ValueDoesNotMeetConstraintWarning"));
                    }
                    break;
                    // Checked only when the value is a double. A missing Min or Max bound becomes
                    // double.MinValue or double.MaxValue. The step is measured from Min, and a
                    // missing Min counts as 0. For example Min 1, TickSize 0.5 and value 2.25
                    // leave a remainder of 0.25, which raises the confirmation.
                    case NumberElementConstraint numConstraint:
                    if (Element.Value is double d)
                    {
                        if (d < (numConstraint.Min ?? double.MinValue) ||
                            d > (numConstraint.Max ?? double.MaxValue) ||
                            (numConstraint.TickSize > 0 && (Convert.ToDecimal(d) - Convert.ToDecimal(numConstraint.Min)) % Convert.ToDecimal(numConstraint.TickSize) != 0))
                        {
                            return MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("EditSingleVariableDialog_ValueDoesNotMeetConstraintWarning"));
                        }
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Cancelling only sets DialogResult to false and leaves Element as it was.
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e) => DialogResult = false;

        /// <summary>
        /// Shows the same editors per type as SingleComboBox_SelectionChanged but resets nothing.
        /// OnLoaded uses it in edit mode, where the loaded values must survive.
        /// </summary>
        private void SetValueFieldVisibility(DataElementInfoTypes type)
        {
            switch (type)
            {
                case DataElementInfoTypes.Number:
                    SingleValueTextBox.Visibility = Visibility.Visible;
                    SingleValueBoolean.Visibility = Visibility.Collapsed;
                    StringVariableConstrainsPanel.Visibility = Visibility.Collapsed;
                    NumberDataTypePanel.Visibility = Visibility.Visible;
                    NumberConstraintSingleVariableTypeOptionsPanel.Visibility = Visibility.Visible;
                    StringConstraintSingleVariableTypeOptionsPanel.Visibility = Visibility.Collapsed;
                    break;
                case DataElementInfoTypes.String:
                    SingleValueTextBox.Visibility = Visibility.Visible;
                    SingleValueBoolean.Visibility = Visibility.Collapsed;
                    StringVariableConstrainsPanel.Visibility = Visibility.Visible;
                    NumberDataTypePanel.Visibility = Visibility.Collapsed;
                    NumberConstraintSingleVariableTypeOptionsPanel.Visibility = Visibility.Collapsed;
                    StringConstraintSingleVariableTypeOptionsPanel.Visibility = Visibility.Visible;
                    break;
                case DataElementInfoTypes.Boolean:
                    SingleValueTextBox.Visibility = Visibility.Collapsed;
                    SingleValueBoolean.Visibility = Visibility.Visible;
                    StringVariableConstrainsPanel.Visibility = Visibility.Collapsed;
                    NumberDataTypePanel.Visibility = Visibility.Collapsed;
                    NumberConstraintSingleVariableTypeOptionsPanel.Visibility = Visibility.Collapsed;
                    StringConstraintSingleVariableTypeOptionsPanel.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Takes the value from the allowed-values combo box when it is visible, with no selection
        /// giving "", and from the text box otherwise.
        /// </summary>
        private string GetStringValue()
        {
            return SingleValueConstraintComboBox.Visibility == Visibility.Visible ?
                (SingleValueConstraintComboBox.SelectedValue as string ?? string.Empty)
                : SingleValueTextBox.Text;
        }

        #endregion Event Handler

        /// <summary>
        /// Shows the allowed-values combo box only for a string with the Values constraint type and
        /// at least one row, and selects the first row when nothing is selected. Otherwise it hides
        /// the combo box and shows the text box, except for booleans. With no type selected it does
        /// nothing.
        /// </summary>
        private void UpdateSingleValueControlVisibility()
        {
            if (SingleComboBox.SelectedItem == null)
            {
                return;
            }

            var dataType = GetSelectedDataType();

            if (_selectedConstraintType == ConstraintSingleVariableType.Values && dataType == DataElementInfoTypes.String && ConstraintList?.Count > 0)
            {
                SingleValueTextBox.Visibility = Visibility.Collapsed;
                SingleValueConstraintComboBox.ItemsSource = ConstraintList;
                SingleValueConstraintComboBox.Visibility = Visibility.Visible;
                if (SingleValueConstraintComboBox.SelectedValue == null)
                {
                    SingleValueConstraintComboBox.SelectedIndex = 0;
                }
            }
            else
            {
                SingleValueConstraintComboBox.Visibility = Visibility.Collapsed;
                if (dataType != DataElementInfoTypes.Boolean)
                {
                    SingleValueTextBox.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Each row's delete button has its row as DataContext, so that row is removed. The value
        /// editor is then recomputed, because the list may now be empty.
        /// </summary>
        private void DeleteColumnNameButton_Click(object sender, RoutedEventArgs e)
        {
            ConstraintList.Remove((StringConstraintRow)((Button)sender).DataContext);
            UpdateSingleValueControlVisibility();
        }

        /// <summary>
        /// Opens the link through ProcessHelper and marks the event handled so the window does not
        /// try to navigate.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        /// <summary>
        /// Index 0 clears both flags, 1 sets read only, and 2 sets read and write. Any other index,
        /// such as -1, leaves the flags unchanged.
        /// </summary>
        private void SetAccessibility()
        {
            if (Element is IPersistableElement p)
            {
                switch (AccessibilityComboBox.SelectedIndex)
                {
                    case 0:
                        p.CanRead = false;
                        p.CanWrite = false;
                        break;
                    case 1:
                        p.CanRead = true;
                        p.CanWrite = false;
                        break;
                    case 2:
                        p.CanRead = true;
                        p.CanWrite = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Records the index only while the drop-down is open, so programmatic changes from
        /// OnLoaded or LoadSetOnUploadUi are not remembered as user choices. It applies the change
        /// at once only in create mode after an earlier OK has built Element; OK applies it in
        /// every case.
        /// </summary>
        private void AccessibilityComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e) => this.TryRun(() =>
        {
            if (sender is ComboBox cb && cb.IsDropDownOpen)
            {
                _accessibilityComboBoxValue = cb.SelectedIndex;
            }
          
            if (Element == null || Editing)
            {
                return;
            }

            SetAccessibility();
        });

        /// <summary>
        /// Checking set-on-upload locks the Save and accessibility controls to their forced values.
        /// </summary>
        private void OnSetValueOnUploadCheckBoxChecked(object sender, RoutedEventArgs args) => this.TryRun(() => LoadSetOnUploadUi(true));

        /// <summary>
        /// Unchecking restores the Save and accessibility values remembered from the user.
        /// </summary>
        private void OnSetValueOnUploadCheckBoxUnchecked(object sender, RoutedEventArgs args) => this.TryRun(() => LoadSetOnUploadUi(false));

        /// <summary>
        /// Tag is set to "Code" around the programmatic changes so SetSaveCheckBoxValue does not
        /// record them as the user's choice, and it returns to "User" afterwards. When set, Save is
        /// ticked and read-write selected, both controls disabled; when cleared, the remembered
        /// values return.
        /// </summary>
        private void LoadSetOnUploadUi(bool setValueOnUpload)
        {
            SaveCheckBox.IsEnabled = !setValueOnUpload;
            AccessibilityComboBox.IsEnabled = !setValueOnUpload;
            SaveCheckBox.Tag = "Code";
            if (setValueOnUpload)
            {
                SaveCheckBox.IsChecked = setValueOnUpload;
                AccessibilityComboBox.SelectedItem = ReadWriteComboBoxItem;
            }
            else
            {
                SaveCheckBox.IsChecked = _saveCheckBoxValue;
                AccessibilityComboBox.SelectedIndex = _accessibilityComboBoxValue;
            }
            SaveCheckBox.Tag = "User";
        }

        private void SaveCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SetSaveCheckBoxValue(sender);
        }

        private void SaveCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            SetSaveCheckBoxValue(sender);
        }

        /// <summary>
        /// Records the checkbox state only when Tag is "User", then always resets Tag to "User" for
        /// the next change.
        /// </summary>
        private void SetSaveCheckBoxValue(object sender)
        {
            var clickedCheckbox = sender as CheckBox;

            if (clickedCheckbox.Tag.ToString() == "User") 
            {
                _saveCheckBoxValue = (bool)clickedCheckbox.IsChecked;
            }

            clickedCheckbox.Tag = "User";
        }

        /// <summary>
        /// Fetches the hub variables under TaskRunner with a progress message. It reads the
        /// selected type on the UI thread, stores the full list and then, on the UI thread, fills
        /// the combo box with the variables of that type. In edit mode a stored topic is selected,
        /// otherwise topicToSelect, otherwise nothing. A MessageException is shown as an error.
        /// </summary>
        private async void LoadObdenixHubVariablesAsync(string topicToSelect = null)
        {
            try
            {
                (await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("EditSingleVariableDialog_LoadingHubVariables"),
                    async (progress, cancellationToken) =>
                    {
                        // Control access goes through the Dispatcher, which keeps it on the UI
                        // thread.
                        var currentDataType = await Dispatcher.InvokeAsync(() => GetSelectedDataTypeString());
                        var obdenixHubVariables = await GetObdenixHubVariablesAsync(cancellationToken);

                        ObdenixHubVariables = new ObservableCollection<MqttVariable>(obdenixHubVariables);
                        await Dispatcher.InvokeAsync(() =>
                        {
                            // The type string from GetSelectedDataTypeString ("string", "number"
                            // or "bool") is compared with each variable's DataType.
                            var variablesForSelectedType = ObdenixHubVariables.Where(x => x.DataType == currentDataType).ToList();

                            // The selection is cleared before the items are swapped, so no stale
                            // variable stays selected.
                            ObdenixHubVariableComboBox.SelectedIndex = -1;
                            ObdenixHubVariableComboBox.ItemsSource = variablesForSelectedType;

                            // When editing an element that already has a topic, that topic wins
                            // over topicToSelect. If it is not in the filtered list, the selection
                            // becomes null.
                            if (Editing)
                            {
                                var element = Element;
                                if (element is IPersistableElement iPersistableElement && !string.IsNullOrEmpty(iPersistableElement.HubMqttTopic))
                                {
                                    SetSelectedObdenixHubVariable(variablesForSelectedType
                                        .FirstOrDefault(x => x.Topic == iPersistableElement.HubMqttTopic));
                                    return;
                                }
                            }

                            if (!string.IsNullOrEmpty(topicToSelect))
                            {
                                SetSelectedObdenixHubVariable(variablesForSelectedType
                                    .FirstOrDefault(x => x.Topic == topicToSelect));
                            }
                            else
                            {
                                // With nothing to select, the selection is cleared. That also
                                // re-enables the constraint section through the property setter.
                                SetSelectedObdenixHubVariable(null);
                                ObdenixHubVariableComboBox.SelectedIndex = -1;
                            }
                        });
                    })).Handle();
            }
            catch (MessageException ex)
            {
                MessageBoxHelper.ShowError(this, ex.Message);
            }
        }

        /// <summary>
        /// Goes through the property, so selecting a variable always applies its value and
        /// constraints.
        /// </summary>
        private void SetSelectedObdenixHubVariable(MqttVariable mqttVariable)
        {
            SelectedObdenixHubVariable = mqttVariable;
        }
        /// <summary>
        /// In edit mode the type comes from the element's runtime class, and an unexpected class
        /// throws. In create mode the combo box item is cast to the enum.
        /// </summary>
        private DataElementInfoTypes GetSelectedDataType()
        {
            var typeToLook = Editing
               ? Element switch
               {
                   ObdenixStringElementInfo _ => DataElementInfoTypes.String,
                   ObdenixNumberElementInfo _ => DataElementInfoTypes.Number,
                   ObdenixBooleanElementInfo _ => DataElementInfoTypes.Boolean,
                   _ => throw new Exception("Unknown data type")
               }
               : (DataElementInfoTypes)SingleComboBox.SelectedItem;
            return typeToLook;
        }
        /// <summary>
        /// Boolean becomes "bool" and the other types their lower-case names, for example Number
        /// becomes "number", matching the hub's DataType strings.
        /// </summary>
        private string GetSelectedDataTypeString()
        {
            var selectedType = GetSelectedDataType();
            return selectedType == DataElementInfoTypes.Boolean ? "bool" : selectedType.ToString().ToLower();
        }

        /// <summary>
        /// Static. It reads the hub URL and user group key on the UI thread and throws
        /// MessageException when either is missing. It sends a GET with a UserGroupKey header; 401
        /// throws UnauthorizedRequestException, 404 throws MessageException, and other responses
        /// are read as JSON. It then converts the constraints and throws if the response lists
        /// errors.
        /// </summary>
        public static async Task<MqttVariable[]> GetObdenixHubVariablesAsync(CancellationToken cancellationToken)
        {
            string packageGroupKey = null;
            string packageHubUrl = null;

            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var summaryObdenixHubInfo = MainWindow.Current.ViewModel.ObdenixHubInfo;
                var packageObdenixHubInfo = MainWindow.Current.ViewModel.Package.ObdenixHubInfo;

                if (packageObdenixHubInfo == null ||
                    (string.IsNullOrEmpty(packageObdenixHubInfo.HubUrl) || string.IsNullOrEmpty(packageObdenixHubInfo.UserGroupKey)))
                {
                    throw new MessageException(ResourcesHelper.GetValue("EditSingleVariableDialog_ObdenixHubNotSpecified"));
                }

                // The key and URL are taken from the PackageObdenixHubInfo of a view model built
                // from the summary and package hub info.
                var dialog = new EditObdenixHubInfoDialogViewModel(
                    summaryObdenixHubInfo,
                    packageObdenixHubInfo);

                packageGroupKey = dialog.PackageObdenixHubInfo.UserGroupKey;
                packageHubUrl = dialog.PackageObdenixHubInfo.HubUrl;
            });


            // Trailing slashes are trimmed from the base URL, so a base ending in '/' does not
            // produce a double slash before the API path.
            var url = packageHubUrl.TrimEnd('/') + $"/api/MqttVariablesManager/MqttVariables";
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Add("UserGroupKey", packageGroupKey);
            // With ConfigureAwait(false) the code after these awaits may run off the UI thread.
            // The constraint conversion below is dispatched back to the UI thread explicitly.
            using var response = await Common.Network.Http.HttpClientSingleton.Instance.SendProxyAwareAsync(request, cancellationToken).ConfigureAwait(false);
            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized: throw new UnauthorizedRequestException();
                case HttpStatusCode.NotFound: throw new MessageException(ResourcesHelper.GetValue("ObdenixHUBHelper_ErrorOnGettingObdenixHubLists"));
            }
            var responseObjectString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var responseObject = JsonConvert.DeserializeObject<MqttVariablesResponse>(responseObjectString);

            // Adapt constraints - if constraint is string[] or regex, etc...
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // A string variable's raw constraint is first read as a JSON array of allowed
                // values. When it is a JSON object, that read throws JsonSerializationException
                // and it is read as a regex constraint instead. Number constraints become
                // MqttNumberConstraint. Constraints of other types and null constraints are left
                // as they are.
                foreach (var mqttVariable in responseObject.Data.MqttVariables)
                {
                    if (mqttVariable.Constraint != null)
                    {
                        if (mqttVariable.DataType == "string")
                        {
                            try
                            {
                                var mqttStringConstraint = JsonConvert.DeserializeObject<List<MqttStringConstraint>>(mqttVariable.Constraint.ToString());
                                mqttVariable.Constraint = mqttStringConstraint;
                            }
                            catch (JsonSerializationException)
                            {
                                var mqttStringRegexConstraint = JsonConvert.DeserializeObject<MqttStringRegexConstraint>(mqttVariable.Constraint.ToString());
                                mqttVariable.Constraint = mqttStringRegexConstraint;
                            }
                        }
                        else if (mqttVariable.DataType == "number")
                        {
                            var mqttNumberConstraint = JsonConvert.DeserializeObject<MqttNumberConstraint>(mqttVariable.Constraint.ToString());
                            mqttVariable.Constraint = mqttNumberConstraint;
                        }
                    }
                }
            });

            // Errors are checked only after the conversion. They are joined with ", ", and
            // Trim(',') strips only leading and trailing commas.
            if (responseObject.Errors.Count > 0)
            {
                throw new Exception(string.Join(", ", responseObject.Errors).Trim(','));
            }

            return responseObject.Data.MqttVariables.ToArray();
        }
        private void AddObdenixHubVariableButton_Click(object sender, RoutedEventArgs e)
        {
            AddObdenixHubVariable();
        }

        /// <summary>
        /// Opens the dialog that creates a new hub variable, passing the type string, a constraint
        /// and the current value as a string. After a successful add it reloads the variables with
        /// the new topic to select.
        /// </summary>
        private void AddObdenixHubVariable() => this.TryRun(() =>
        {
            var currentDataType = GetSelectedDataType();
            DataElementConstraint constraint = null;

            // Without Predefined, no constraint is passed. When Element is persistable, its stored
            // constraint is passed rather than unsaved edits in the form. The form is read only
            // when there is no such element: string rows without the empty-value entry, or number
            // limits where unparseable text becomes 0.
            if (Predefined)
            {
                // Constraint is already defined so we don't have to collect it again.
                if (Element is IPersistableElement constraintElement)
                {
                    constraint = constraintElement.Constraint;
                }
                else if (currentDataType == DataElementInfoTypes.String)
                {
                    constraint = new StringElementConstraint()
                    {
                        Values = ConstraintList.Select(x => x.Option).ToArray()
                    };
                }
                else if (currentDataType == DataElementInfoTypes.Number)
                {
                    constraint = new NumberElementConstraint();
                    ((NumberElementConstraint)constraint).Min = double.TryParse(NumberDataMin.Text, out var min) ? min : default;
                    ((NumberElementConstraint)constraint).Max = double.TryParse(NumberDataMax.Text, out var max) ? max : default;
                    ((NumberElementConstraint)constraint).TickSize = double.TryParse(NumberDataTickSize.Text, out var ticksize) ? ticksize : default;
                }
            }

            // The value is passed in its string form; booleans are lower-cased by
            // GetCurrentValueAsString.
            var dataType = GetSelectedDataTypeString();
            var val = GetCurrentValueAsString();

            var dialog = new AddObdenixHubVariableDialog(dataType, constraint,val)
            {
                Owner = this
            };

            var dialogResult = dialog.ShowDialog();

            if (dialogResult.GetValueOrDefault())
            {
                // The reload is passed the new topic so the async load can select it once the list
                // arrives.
                LoadObdenixHubVariablesAsync(dialog.Topic);
                var newlyAdded = ObdenixHubVariables.FirstOrDefault(x => x.Topic == dialog.Topic);
                SetSelectedObdenixHubVariable(newlyAdded);
            }
        });
        /// <summary>
        /// Raised by OnPropertyChanged for the bindable properties, because the window is its own
        /// DataContext.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Unlinking clears the selected variable, which re-enables the constraint section. It also
        /// resets the constraint type to None, which turns Predefined off.
        /// </summary>
        private void OnDeleteObdenixHubVariableClick(object sender, RoutedEventArgs e)
        {
            SetSelectedObdenixHubVariable(null);
            SelectedConstraintType = ConstraintSingleVariableType.None;
        }

        /// <summary>
        /// Shows the regex templates list. Confirming replaces the pattern with the chosen entry,
        /// and cancelling leaves the pattern unchanged.
        /// </summary>
        private void OnRegexTemplatesButtonClick(object sender, RoutedEventArgs e)
        {
            SelectElementFromListDialog regexDialog = DialogHelper.GetRegexDialog(Window.GetWindow(this));

            if (regexDialog.PopupDialog())
            {
                RegexPatternBox.Text = regexDialog.ResultPayload.ToString();
            }
        }
    }
}
