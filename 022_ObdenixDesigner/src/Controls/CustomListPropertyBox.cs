/*
 * Edits one custom list property value through one of five template parts: text, password, number,
 * check box or selection list. UpdateData picks the part from the definition's type and from
 * IsReadOnly, and fills it from Data.Property.Value. Once the control has loaded, editable changes
 * in any part are written back through GetValue, which reads whichever part is visible.
 * InitializeTemplate must have fetched the parts before UpdateData, UpdateIsReadOnly or GetValue
 * run, and UpdateVisual applies Data and then IsReadOnly. Later changes to either property reapply
 * them only after the template has been applied.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.ExtensionKit;

namespace Obdenix.Designer.Controls
{
    public class CustomListPropertyBox : TemplateControl
    {
        public CustomListPropertyData Data
        {
            get { return (CustomListPropertyData)GetValue(DefinitionProperty); }
            set { SetValue(DefinitionProperty, value); }
        }
        public static readonly DependencyProperty DefinitionProperty = DependencyProperty.Register("Data", typeof(CustomListPropertyData), typeof(CustomListPropertyBox), new PropertyMetadata(null, OnDataPropertyChanged));

        private static void OnDataPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CustomListPropertyBox)d).OnDataChanged((CustomListPropertyData)e.OldValue, (CustomListPropertyData)e.NewValue);
        }

        protected virtual void OnDataChanged(CustomListPropertyData oldValue, CustomListPropertyData newValue)
        {
            // Before the template is applied the parts may not exist, so nothing is done here.
            // UpdateVisual applies the current Data later.
            if (TemplateApplied)
            {
                UpdateData(newValue);
            }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(CustomListPropertyBox), new PropertyMetadata(false, OnIsReadOnlyPropertyChanged));

        private static void OnIsReadOnlyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CustomListPropertyBox)d).OnIsReadOnlyChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        protected virtual void OnIsReadOnlyChanged(bool oldValue, bool newValue)
        {
            if (TemplateApplied)
            {
                UpdateIsReadOnly(newValue);
                // Data is reapplied because read-only mode lays out values differently. For
                // example, strings always use a truncated TextBox and numbers never use the list.
                UpdateData(this.Data);
            }
        }

        protected TextBox TextBox { get; set; }

        protected PasswordBox PasswordBox { get; set; }

        protected ValidNumberTextBox NumberBox { get; set; }

        protected CheckBox BooleanBox { get; set; }

        protected ComboBox ValueListBox { get; set; }

        public CustomListPropertyBox()
        {
            DefaultStyleKey = typeof(CustomListPropertyBox);

            // needed to avoid triggering value updates while setting the value when control initializes/loads
            // this means that users need to focus at least once on the control
            this.Loaded += (s, e) => { _loaded = true; };
        }

        private bool _loaded;

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            // Parts are looked up by these exact names. Later methods use them without null
            // checks, so the template must provide all five.
            TextBox = GetTemplateChild(nameof(TextBox)) as TextBox;
            PasswordBox = GetTemplateChild(nameof(PasswordBox)) as PasswordBox;
            NumberBox = GetTemplateChild(nameof(NumberBox)) as ValidNumberTextBox;
            BooleanBox = GetTemplateChild(nameof(BooleanBox)) as CheckBox;
            ValueListBox = GetTemplateChild(nameof(ValueListBox)) as ComboBox;

            Action<object> updateValueAction = sender =>
            {
                if (_loaded && !IsReadOnly)
                {
                    // While editable, any change in any part control writes the value of the
                    // control that is currently visible, as chosen by GetValue.
                    this.Data.Property.Value = GetValue();
                }
            };

            // Every edit event funnels into the same guarded write.
            TextBox.TextChanged += (s, e) => updateValueAction(s);
            PasswordBox.PasswordChanged += (s, e) => updateValueAction(s);
            NumberBox.TextChanged += (s, e) => updateValueAction(s);
            BooleanBox.Checked += (s, e) => updateValueAction(s);
            BooleanBox.Unchecked += (s, e) => updateValueAction(s);
            ValueListBox.SelectionChanged += (s, e) => updateValueAction(s);
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            UpdateData(this.Data);
            UpdateIsReadOnly(this.IsReadOnly);
        }

        /// <summary>
        /// Picks the part from the type definition: string (or none), number, boolean, or anything
        /// else. It then fills that part and hides the others that the branch controls.
        /// </summary>
        protected virtual void UpdateData(CustomListPropertyData data)
        {
            if (data == null)
                return;

            data.ThrowIfNull(nameof(data));

            var value = data.Property.Value;
            var definition = data.Definition;
            var type = definition.TypeDefinition;

            // A missing type definition is handled as a string. The string settings come from the
            // string type definition when there is one, and from the property definition
            // otherwise.
            if (type == null ||
                type is CustomListPropertyStringTypeDefinition)
            {
                NumberBox.Visibility = Visibility.Collapsed;
                BooleanBox.Visibility = Visibility.Collapsed;

                var stringTypeDefinition = type as CustomListPropertyStringTypeDefinition;
                var masked = stringTypeDefinition?.Masked ?? definition.Masked;
                var multiLine = stringTypeDefinition?.MultiLine ?? definition.MultiLine;
                var selectiveValues = (stringTypeDefinition != null ? stringTypeDefinition.SelectableValues : definition.SelectableValues) ??
                                      Array.Empty<string>();

                // In read-only mode a string is always shown as a single-line summary in the
                // TextBox, even when selectable values or masking apply.
                if (IsReadOnly)
                {
                    TextBox.Visibility = Visibility.Visible;
                    PasswordBox.Visibility = Visibility.Collapsed;
                    ValueListBox.Visibility = Visibility.Collapsed;

                    string text;
                    if (masked)
                    {
                        // Masked values show five asterisks whatever their real length.
                        text = new string('*', 5);
                    }
                    else
                    {
                        text = value?.ToString() ?? string.Empty;
                    }

                    // elpipse everything after the first line
                    if (text.Length > 0)
                    {
                        var stringBuilder = new StringBuilder();
                        for (int i = 0; i < text.Length; i++)
                        {
                            var currentChar = text[i];
                            if (currentChar == '\r' || currentChar == '\n')
                            {
                                break;
                            }

                            stringBuilder.Append(text[i]);
                        }

                        text = stringBuilder.ToString();
                    }

                    // Example: a 40-character first line becomes its first 27 characters plus
                    // "...", which is 30 characters in all.
                    if (text.Length > 30)
                    {
                        text = text.Substring(0, 27) + "...";
                    }

                    TextBox.Text = text;
                }
                else
                {
                    // Selectable values take precedence over masking and multi-line settings when
                    // editing.
                    if (selectiveValues.Length > 0)
                    {
                        TextBox.Visibility = Visibility.Collapsed;
                        PasswordBox.Visibility = Visibility.Collapsed;
                        ValueListBox.Visibility = Visibility.Visible;
                        ValueListBox.ItemsSource = selectiveValues;

                        // The match ignores case, and SelectedItem is given the matching choice;
                        // when no entry matches, the first choice is selected.
                        if (selectiveValues.Contains(value, StringComparison.CurrentCultureIgnoreCase))
                        {
                            ValueListBox.SelectedItem = Array.Find(selectiveValues, v => string.Equals(v, value?.ToString(), StringComparison.CurrentCultureIgnoreCase));
                        }
                        else
                        {
                            // The first choice is selected when there is no match, and the next
                            // edit event then writes that choice back.
                            ValueListBox.SelectedItem = selectiveValues[0];
                        }
                    }
                    else if (masked)
                    {
                        TextBox.Visibility = Visibility.Collapsed;
                        PasswordBox.Visibility = Visibility.Visible;
                        ValueListBox.Visibility = Visibility.Collapsed;
                        // The stored value is decoded for display, and GetValue encodes the
                        // password again when writing back.
                        PasswordBox.Password = PropertyHelper.Decode(value?.ToString() ?? string.Empty);
                    }
                    else
                    {
                        TextBox.Visibility = Visibility.Visible;
                        PasswordBox.Visibility = Visibility.Collapsed;
                        ValueListBox.Visibility = Visibility.Collapsed;

                        // The multi-line settings are only ever set here, never cleared.
                        if (multiLine)
                        {
                            // just in case the user input is too long
                            TextBox.Height = 350;
                            TextBox.TextWrapping = TextWrapping.Wrap;
                            TextBox.AcceptsTab = true;
                            TextBox.AcceptsReturn = true;
                            TextBox.VerticalContentAlignment = VerticalAlignment.Top;
                            TextBox.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                        }

                        TextBox.Text = value?.ToString() ?? string.Empty;
                    }
                }

                return;
            }

            if (type is CustomListPropertyNumberTypeDefinition ntype)
            {
                TextBox.Visibility = Visibility.Collapsed;
                PasswordBox.Visibility = Visibility.Collapsed;
                BooleanBox.Visibility = Visibility.Collapsed;

                double realValue = 0;
                // Text that cannot be parsed as a double, with current culture rules, becomes 0
                // and then goes through the clamping and rounding below.
                if (double.TryParse(value?.ToString() ?? string.Empty, out var convertedValue))
                {
                    realValue = convertedValue;
                }

                // Example: with Minimum 0, Maximum 10 and Integer set, "12.6" becomes 10, and
                // "abc" becomes 0. Math.Round rounds halves to even, so 2.5 becomes 2.
                if (realValue < ntype.Minimum)
                {
                    realValue = ntype.Minimum;
                }

                if (realValue > ntype.Maximum)
                {
                    realValue = ntype.Maximum;
                }

                if (ntype.Integer)
                {
                    realValue = Math.Round(realValue);
                }

                // we cannot use a list box in read-only mode
                if (!IsReadOnly &&
                    ntype.SelectableValues != null &&
                    ntype.SelectableValues.Length > 0)
                {
                    NumberBox.Visibility = Visibility.Collapsed;
                    ValueListBox.Visibility = Visibility.Visible;
                    var doubleArray = ntype.SelectableValues;
                    ValueListBox.ItemsSource = doubleArray;

                    // The match uses exact double equality, so a value outside the list selects
                    // the first choice.
                    if (doubleArray.Contains(realValue))
                    {
                        ValueListBox.SelectedItem = realValue;
                    }
                    else
                    {
                        ValueListBox.SelectedItem = doubleArray[0];
                    }
                }
                else
                {
                    NumberBox.Visibility = Visibility.Visible;
                    ValueListBox.Visibility = Visibility.Collapsed;

                    NumberBox.Integer = ntype.Integer;
                    NumberBox.Minimum = ntype.Minimum;
                    NumberBox.Maximum = ntype.Maximum;

                    NumberBox.Text = realValue.ToString() ?? string.Empty;
                }

                return;
            }

            if (type is CustomListPropertyBooleanTypeDefinition)
            {
                TextBox.Visibility = Visibility.Collapsed;
                PasswordBox.Visibility = Visibility.Collapsed;
                ValueListBox.Visibility = Visibility.Collapsed;
                NumberBox.Visibility = Visibility.Collapsed;
                BooleanBox.Visibility = Visibility.Visible;

                // After lower-casing, null, whitespace, "0", "f" and "false" mean unchecked. Any
                // other text, such as "1" or "yes", means checked.
                var stringValue = value?.ToString()?.ToLowerInvariant();

                if (stringValue.IsNullOrWhiteSpace() || stringValue == "0" || stringValue == "f" || stringValue == "false")
                {
                    BooleanBox.IsChecked = false;
                }
                else
                {
                    BooleanBox.IsChecked = true;
                }

                return;
            }

            // For any other type definition only the text, number and check-box parts are hidden.
            // The password and list parts keep whatever visibility they had.
            TextBox.Visibility = Visibility.Collapsed;
            NumberBox.Visibility = Visibility.Collapsed;
            BooleanBox.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// TextBox and NumberBox remain selectable but not editable. The password box, check box
        /// and list box stop receiving mouse input while read-only.
        /// </summary>
        protected virtual void UpdateIsReadOnly(bool value)
        {
            TextBox.IsReadOnly = value;
            PasswordBox.IsHitTestVisible = BooleanBox.Focusable = !value;
            NumberBox.IsReadOnly = value;
            BooleanBox.IsHitTestVisible = BooleanBox.Focusable = !value;
            ValueListBox.IsHitTestVisible = BooleanBox.Focusable = !value;
        }

        /// <summary>
        /// The first visible part wins, checked in the fixed order text, password, number, check
        /// box, list. The check box yields "True" or "False", or an empty string when its state is
        /// null. A list item yields its ToString form.
        /// </summary>
        public string GetValue()
        {
            if (TextBox.Visibility == Visibility.Visible)
            {
                return TextBox.Text;
            }

            if (PasswordBox.Visibility == Visibility.Visible)
            {
                return PropertyHelper.Encode(PasswordBox.Password);
            }

            if (NumberBox.Visibility == Visibility.Visible)
            {
                return NumberBox.Text;
            }

            if (BooleanBox.Visibility == Visibility.Visible)
            {
                return BooleanBox.IsChecked.ToString();
            }

            if (ValueListBox.Visibility == Visibility.Visible)
            {
                return ValueListBox.SelectedItem?.ToString() ?? string.Empty;
            }

            return string.Empty;
        }
    }
}
