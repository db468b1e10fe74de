/*
 * Implements a drop-down over a display-text-to-value dictionary: the FlatComboBox shows keys and
 * the field stores values. ValidateType and HandleValueUpdate keep the stored value to one of the
 * option values, falling back to the first. HandleInvalidValue can grow the list with a rejected
 * string and rebuild it through SetOptions, which also swaps lists at runtime. User selections
 * pass through OnControlSelectionChanged, and GetTextOverride maps the value back to its display
 * key.
 */
using System;
using System.Collections.Generic;
using Obdenix.Common;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Controls;

namespace Obdenix.BuildingBlocks
{
    [TypeName("field_dropdown")]
    public class FieldDropdown : Field<FlatComboBox>, ISupportSerialization
    {
        #region Public Properties

        /// <summary>
        /// Set true only while SetOptions clears ItemsSource, the step that can make the combo box
        /// drop its selection and raise SelectionChanged.
        /// </summary>
        public bool ResettingOptions {get;set;}

        private IDictionary<string, string> _options;
        /// <summary>
        /// Value of the first option in enumeration order, or null when there are none; used as the
        /// fallback selection.
        /// </summary>
        private string _firstValue;

        /// <summary>
        /// Decides whether ValidateType maps an unknown value to null rather than to the first
        /// option, and whether the constructor adds an unknown default as a new option.
        /// </summary>
        public bool AllowInvalidValue { get; set; } = true;

        /// <summary>
        /// When true, each selection change also calls Validate on the source block.
        /// </summary>
        public bool ValidateSourceBlock { get; set; } = true;

        #endregion

        #region Construction

        /// <summary>
        /// Array overloads use each string as both key and value; ToDictionary throws on duplicate
        /// or null entries.
        /// </summary>
        public FieldDropdown(params string[] options) : this(options != null ? options.ToDictionary(option => option) : null, null, null) { }
        public FieldDropdown(string[] options, string defaultValue) : this(options != null ? options.ToDictionary(option => option) : null, defaultValue, null) { }
        public FieldDropdown(string[] options, Validator validator) : this(options != null ? options.ToDictionary(option => option) : null, null, validator) { }
        public FieldDropdown(IDictionary<string, string> options) : this(options, null, null) { }
        public FieldDropdown(IDictionary<string, string> options, string defaultValue) : this(options, defaultValue, null) { }
        public FieldDropdown(IDictionary<string, string> options, Validator validator) : this(options, null, validator) { }

        #endregion

        #region Public Methods

        public void SetOptions(params string[] options) => SetOptions(options.ToDictionary<string, string>(option => option), null);
        public void SetOptions(string[] options, string defaultValue) => SetOptions(options.ToDictionary<string, string>(option => option), defaultValue);
        public void SetOptions(IDictionary<string, string> options) => SetOptions(options, null);
        public void SetOptions(IDictionary<string, string> options, string defaultValue)
        {
            if (options == null)
                options = new Dictionary<string, string>();
            ResettingOptions = true;
            // Dictionaries raise no collection-change notifications, so ItemsSource is cleared and
            // reassigned to make the combo box re-read the list, even when the same dictionary
            // object comes back, as from HandleInvalidValue.
            Control.ItemsSource = null;
            ResettingOptions = false;
            _options = options;
            _firstValue = options.Count > 0 ? options.First().Value : null;

            Control.ItemsSource = _options;
            SetValue(defaultValue ?? _firstValue);

            SetContentChange();
        }

        public override void UpdateBeforeRender()
        {
            Control.ArrowBrush = new SolidColorBrush(SourceBlock.GetTertiaryColour());
            Control.Background = new SolidColorBrush(SourceBlock.GetSecondaryColour());
        }

        #endregion

        #region Construction

        public FieldDropdown(IDictionary<string, string> options, string defaultValue, Validator validator)
        {
            if (options == null)
                options = new Dictionary<string, string>();

            _options = options;
            _firstValue = options.Count > 0 ? options.First().Value : null;

            FlatComboBox comboBox = new FlatComboBox
            {
                Cursor = Cursors.Arrow,
                DisplayMemberPath = "Key",
                SelectedValuePath = "Value",
                ItemsSource = options
            };

            string validDefaultValue = null;
            if (defaultValue != null)
            {
                // Example with options {"A":"1"}: a default of "1" is kept, while "2" is either
                // added to the caller's dictionary as the entry "2":"2" or replaced by "1",
                // depending on AllowInvalidValue.
                if (options.Any(kvp => kvp.Value == defaultValue))
                {
                    validDefaultValue = defaultValue;
                }
                else
                {
                    if (AllowInvalidValue)
                    {
                        validDefaultValue = defaultValue;
                        options.Add(defaultValue, defaultValue);
                    }
                    else
                    {
                        validDefaultValue = _firstValue;
                    }
                }
            }
            else if (_firstValue != null)
            {
                validDefaultValue = _firstValue;
            }

            Initialize(comboBox, validDefaultValue, validator);
            comboBox.SelectionChanged += OnControlSelectionChanged;
        }

        #endregion

        #region Protected Methods

        protected override object ValidateType(object newValue)
        {
            string stringValue = newValue as string ?? newValue?.ToString();
            // Example with options {"Yes":"1","No":"0"}: "0" passes through, while "2" becomes
            // null when AllowInvalidValue is true and "1" when it is false. With no options, every
            // value becomes null.
            if (_options == null || _options.Count == 0)
                return null;
            if (!_options.Any(kvp => kvp.Value == stringValue)) // if it isn't an existing option
                return AllowInvalidValue ? null : _firstValue;
            return stringValue;
        }

        protected override void HandleValueUpdate(object newValue)
        {
            if (_options != null && _options.Count > 0)
            {
                string stringValue = newValue as string;
                if (stringValue != null && _options.Any(kvp => kvp.Value == stringValue))
                {
                    Control.SelectedValue = stringValue;
                }
                else
                {
                    // Any value that is not an option, including null, is replaced by the first
                    // option through SetValue; with no options the control is left as it is.
                    SetValue(_firstValue);
                }
            }
        }

        protected override void HandleInvalidValue(object invalidValue)
        {
            string stringValue = invalidValue as string;
            if (stringValue != null && StringExtensions.IsNotNullOrEmpty(stringValue))
            {
                if (_options != null)
                {
                    // A rejected non-empty string becomes an option whose key and value are both
                    // that string, then SetOptions reloads the list and selects it.
                    if (_options.ContainsKey(stringValue))
                    {
                        _options[stringValue] = stringValue;
                    }
                    else
                    {
                        _options.Add(stringValue, stringValue);
                    }
                    SetOptions(_options, stringValue);
                }
                else
                {
                    SetOptions(stringValue);
                }
            }
        }

        protected virtual void OnControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string addedItem = e.AddedItems.Count > 0 ? ((KeyValuePair<string, string>)e.AddedItems[0]).Value : null;

            SetValue(addedItem, true);

            if (ValidateSourceBlock)
                SourceBlock.Validate();

            SetContentChange();
        }

        protected override string GetTextOverride()
        {
            if (GetValue() is string value && _options != null)
            {
                // KeyValuePair is a struct, so a miss yields the default pair; comparing against
                // it detects no match and returns null.
                var kvp = _options.FirstOrDefault(kvp => kvp.Value == value);
                if (!kvp.Equals(default(KeyValuePair<string, string>)))
                    return kvp.Key;
            }
            return null;
        }
        #endregion
    }
}
