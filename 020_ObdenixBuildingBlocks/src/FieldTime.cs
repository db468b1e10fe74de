using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Controls;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// A field that allows the user to select a time.
    /// </summary>
    [TypeName("field_time")]
    public class FieldTime : Field<FlatTimePicker>, ISupportSerialization
    {
        /// <summary>
        /// Creates a FieldTime.
        /// </summary>
        public FieldTime()
            : this(null, null, null)
        { }

        /// <summary>
        /// Creates a FieldTime.
        /// </summary>
        /// <param name="defaultValue">The default value.</param>
        public FieldTime(string defaultValue)
            : this(defaultValue, null, null)
        { }

        /// <summary>
        /// Creates a FieldTime.
        /// </summary>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="format">Optional the format of the output string.</param>
        public FieldTime(string defaultValue, string format)
            : this(defaultValue, format, null)
        { }

        /// <summary>
        /// Creates a FieldTime.
        /// </summary>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="format">Optional the format of the output string.</param>
        /// <param name="validator">A validation function.</param>
        public FieldTime(string defaultValue, string format, Validator validator)
        {
            // With no default, the current time is used. A non-empty default is parsed in the
            // current culture and throws if it cannot be parsed.
            DateTime typedDefaultvalue = string.IsNullOrEmpty(defaultValue) ? DateTime.Now : DateTime.Parse(defaultValue);

            var control = new FlatTimePicker
            {
                Cursor = Cursors.Arrow,
                Value = typedDefaultvalue
            };

            if (format != null)
                control.OutputFormat = format;

            Initialize(control, typedDefaultvalue, validator);
            control.ValueChanged += OnValueChanged;
        }

        private void OnValueChanged(object o, RoutedPropertyChangedEventArgs<DateTime?> args)
        {
            // A cleared picker (null) is ignored and keeps the last value.
            if (args.NewValue.HasValue)
            {
                SetValue(args.NewValue);
                SetContentChange();
            }
        }

        /// <summary>
        /// Update the field before its rendered.
        /// </summary>
        public override void UpdateBeforeRender()
        {
            Control.Background = new SolidColorBrush(SourceBlock.GetSecondaryColour());
        }

        /// <summary>
        /// Validates and sets the new value.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        /// <returns>The valid DateTime.</returns>
        protected override object ValidateType(object newValue)
        {
            // Any value is accepted as it is; no type check or range check is done.
            return newValue;
        }
    }
}
