/*
 * Implements a link-styled drop-down whose options come from a function called in the constructor.
 * Items can also be supplied later through SetItems, after SetItemsLoadingState, or replaced by
 * SetItemsError. The combo box shows dictionary keys and stores values, and HandleValueUpdate
 * writes a value into both the link text and the selection. User choices return through
 * OnControlSelectionChanged. When construction finds no options, the default is remembered and
 * shown whenever the value becomes empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Common;
using Obdenix.Controls;

namespace Obdenix.BuildingBlocks
{
    [TypeName("field_link_dropdown")]
    public class FieldLinkDropdown : Field<FlatLinkComboBox>, ISupportSerialization
    {
        #region Constants

        public const string DefaultLinkText = "<select>";

        #endregion

        /// <summary>
        /// Holds the constructor's default only when no options were available at construction;
        /// otherwise it stays null and empty values leave the link unchanged.
        /// </summary>
        private string _defaultValue;

        #region Construction

        public FieldLinkDropdown(string[] options, string defaultValue) : this(options != null ? options.ToDictionary(option => option) : null, defaultValue, null) { }
        public FieldLinkDropdown(string[] options, Validator validator) : this(options != null ? options.ToDictionary(option => option) : null, null, validator) { }
        public FieldLinkDropdown(string[] options, string defaultValue, Validator validator) : this(options != null ? options.ToDictionary(option => option) : null, defaultValue, validator) { }
        public FieldLinkDropdown(string defaultValue) : this((IDictionary<string, string>)null, defaultValue, null) { }
        public FieldLinkDropdown(IDictionary<string, string> options) : this(options, null, null) { }
        public FieldLinkDropdown(IDictionary<string, string> options, string defaultValue) : this(options, defaultValue, null) { }
        public FieldLinkDropdown(IDictionary<string, string> options, Validator validator) : this(options, null, validator) { }

        /// <summary>
        /// Wraps the dictionary in a lambda so every overload shares the function-based
        /// constructor.
        /// </summary>
        public FieldLinkDropdown(IDictionary<string, string> options, string defaultValue, Validator validator)
            : this (() => options, defaultValue, validator)
        { }

        // used to create asynchronously items with a function call
        public FieldLinkDropdown(Func<IDictionary<string, string>> optionsCreateFunc, string defaultValue, Validator validator)
        {
            if (optionsCreateFunc == null)
            {
                throw new ArgumentException("OptionsCreateFunc must be defined.", "optionsCreateFunc");
            }

            // The function runs synchronously, exactly once, inside the constructor; items
            // arriving later must go through SetItems.
            IDictionary<string, string> options = optionsCreateFunc();
            if (options == null || options.Count == 0)
            {
                _defaultValue = defaultValue;
            }

            FlatLinkComboBox comboBox = new FlatLinkComboBox
            {
                Height = 18,
                DisplayMemberPath = "Key",
                SelectedValuePath = "Value",
                Cursor = Cursors.Arrow
            };

            string validDefaultValue = null;
            if (options != null && options.Count > 0)
            {
                comboBox.ItemsSource = options;
                // A given default is kept without checking that it is one of the options; only a
                // missing default falls back to the first option's value.
                if (defaultValue != null)
                {
                    validDefaultValue = defaultValue;
                }
                else
                {
                    validDefaultValue = options.First().Value;
                }
            }
            // With null or empty options no ItemsSource is set and the initial value is null.
            Initialize(comboBox, validDefaultValue, validator);
            comboBox.SelectionChanged += OnControlSelectionChanged;
        }

        #endregion

        #region Public Methods
        public void SetItemsLoadingState()
        {
            // These helpers forward to the control and do nothing while Control is null.
            this.Control?.SetItemsLoadingState();
        }

        public void SetItems(params string[] items)
        {
            this.Control?.SetItems(items);
        }

        public void SetItems(IDictionary<string, string> items)
        {
            this.Control?.SetItems(items);
        }

        public void SetItemsError(String message = null)
        {
            this.Control?.SetItemsError(message);
        }
        #endregion
        #region Protected Methods

        protected override object ValidateType(object newValue)
        {
            return (newValue as string) ?? newValue?.ToString() ?? string.Empty;
        }

        protected override void HandleValueUpdate(object newValue)
        {
            string newStringValue = newValue as string;
            if (newStringValue != null)
            {
                if (StringExtensions.IsNullOrEmpty(newStringValue))
                {
                    // An empty value shows the remembered default, if any; otherwise the link and
                    // selection stay as they were.
                    if (StringExtensions.IsNotNullOrEmpty(_defaultValue))
                    {
                        Control.LinkText = _defaultValue;
                        Control.SelectedValue = _defaultValue;
                    }
                }
                else
                {
                    Control.LinkText = newStringValue;
                    Control.SelectedValue = newStringValue;
                }
            }
            else
            {
                // A null value selects the first item, or clears the selection when the list is
                // empty.
                Control.SelectedIndex = Control.HasItems ? 0 : -1;
            }
        }

        protected override void HandleInvalidValue(object invalidValue)
        {
            Control.SelectedIndex = Control.HasItems ? 0 : -1;
        }

        protected virtual void OnControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items are KeyValuePair entries from the dictionary ItemsSource; a cleared selection
            // stores null.
            SetValue(e.AddedItems.Count > 0 ? ((KeyValuePair<string, string>)e.AddedItems[0]).Value : null, true);
            SetContentChange();
        }

        #endregion
    }
}
