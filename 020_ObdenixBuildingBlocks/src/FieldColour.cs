/*
 * Backs a block field that picks a colour from a shared name-to-value list shown in a
 * FlatColourPicker, which displays each entry's key and stores its value. Incoming values pass
 * through ValidateType, which turns anything into a string. HandleValueUpdate then selects the
 * matching entry or falls back to the first one. User selections return through
 * OnControlSelectionChanged into SetValue and SetContentChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Obdenix.Common;
using Obdenix.Controls;

namespace Obdenix.BuildingBlocks
{
    [TypeName("field_colour")]
    public class FieldColour : Field<FlatColourPicker>, ISupportSerialization
    {
        /// <summary>
        /// Shared by all instances and filled lazily by the first constructor call, so later fields
        /// reuse the same dictionary object as their ItemsSource.
        /// </summary>
        private static Dictionary<string, string> _colourOptions;

        public FieldColour() : this(null, null) { }
        public FieldColour(string defaultValue) : this(defaultValue, null) { }
        public FieldColour(string defaultValue, Validator validator)
        {
            if (_colourOptions == null)
            {
                _colourOptions = ColorHelper.GetColorList2();
            }

            if (defaultValue == null && _colourOptions.Count > 0)
            {
                // Which entry counts as first follows the dictionary's enumeration order; a first
                // value starting with "#" is replaced by the fixed hex string rather than used
                // directly.
                string first = _colourOptions.FirstOrDefault().Value;
                defaultValue = (first != null && first.StartsWith("#")) ? "#ff0000" : first;
            }

            FlatColourPicker colourPicker = new FlatColourPicker
            {
                DisplayMemberPath = "Key",
                SelectedValuePath = "Value",
                ItemsSource = _colourOptions,
                Cursor = Cursors.Arrow
            };

            Initialize(colourPicker, defaultValue, validator);
            colourPicker.SelectionChanged += OnControlSelectionChanged;
        }

        #region Public Methods

        public override void UpdateBeforeRender()
        {
            Control.ArrowBrush = new SolidColorBrush(SourceBlock.GetTertiaryColour());
            Control.Background = new SolidColorBrush(SourceBlock.GetSecondaryColour());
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
                Control.SelectedValue = newStringValue;

                // Setting SelectedValue to a value absent from the list leaves SelectedIndex at
                // -1, which leads to the fallback below; null or non-string input goes there
                // directly.
                if (Control.SelectedIndex >= 0)
                {
                    return;
                }
            }

            Control.SelectedIndex = 0;
        }

        protected override void HandleInvalidValue(object invalidValue)
        {
            Control.SelectedIndex = 0;
        }

        protected virtual void OnControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items are KeyValuePair entries because ItemsSource is the dictionary; an empty
            // AddedItems, as when the selection is cleared, stores null.
            SetValue(e.AddedItems.Count > 0 ? ((KeyValuePair<string, string>)e.AddedItems[0]).Value : null, true);
            SetContentChange();
        }

        #endregion
    }
}
