using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obdenix.Controls;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// A FieldTextInput is a input field where the user can
    /// type in normal text.
    /// </summary>
    [TypeName("field_input")]
    public class FieldTextInput : Field<FlatEditableTextBlock>, ISupportSerialization
    {
        /// <summary>
        /// Gets or sets a string containing the value that should be used
        /// used if the current value cannot be validated.
        /// </summary>
        protected string DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets whether the last input could not be validated.
        /// </summary>
        protected bool IsInputInvalid { get; set; }

        /// <summary>
        /// Gets or sets whether the field is currently exiting (due to losing focus).
        /// </summary>
        protected bool ExitInProgress { get; set; }

        /// <summary>
        /// Creates a new FieldTextInput instance.
        /// </summary>
        /// <param name="value">The initial value. Must be a valid string.</param>
        public FieldTextInput(string value)
            : this(value, null) { }

        /// <summary>
        /// Creates a new FieldTextInput instance.
        /// </summary>
        /// <param name="value">The initial value. Must be a valid string.</param>
        /// <param name="validator">A validation function.</param>
        public FieldTextInput(string value, Validator validator)
        {
            // A null value becomes an empty string, which is also what invalid input falls back
            // to.
            DefaultValue = value ?? string.Empty;
            PreserveSpaces = true;
            FlatEditableTextBlock control = new FlatEditableTextBlock
            {
                MaxWidth = 200
            };

            // An empty field gets a minimum width so it stays big enough to click.
            if (DefaultValue.Length == 0)
                control.MinWidth = 30;

            Initialize(control, DefaultValue, validator);

            control.TextChanged += OnControlTextChanged;
            control.EditModeStarted += OnControlEditModeStarted;
            control.EditModeFinished += OnControlEditModeFinished;
        }

        /// <summary>
        /// Update the field before its rendered.
        /// </summary>
        public override void UpdateBeforeRender()
        {
            Control.ShowModeBackground = new SolidColorBrush(SourceBlock.GetSecondaryColour());
        }

        /// <summary>
        /// Validates the new value; non-string values are replaced by the default value.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        protected override object ValidateType(object newValue)
        {
            if (!(newValue is string))
                newValue = DefaultValue ?? string.Empty;

            return newValue;
        }

        /// <summary>
        /// Called when property <see cref="Field.Control">Field.Control</see> should be set.
        /// The property <see cref="Field.Control">Field.Control</see> simply returns
        /// the control that was passed to this function.
        /// Use this to update the control contents based on the field value.
        /// </summary>
        /// <param name="newValue">The new value (derived from <see cref="ValidateType(object)">ValidateType()</see>).</param>
        protected override void HandleValueUpdate(object newValue)
        {
            // After invalid input, the typed text stays visible with its error background. The
            // control is only overwritten when the input was valid or editing is finishing.
            if (!IsInputInvalid || ExitInProgress)
            {
                Control.Background = Brushes.White;
                Control.Text = ConvertValueToString(newValue);
            }

            // The flag is cleared on every update, so only the reset that comes straight from
            // HandleInvalidValue keeps the bad text.
            IsInputInvalid = false;
        }

        /// <summary>
        /// Called when the validation fails.
        /// Typically this happens when the serialized XML text was not valid.
        /// Overriders should make the visuals appear "as if" the input is invalid,
        /// like coloring the text black and/or selecting it.
        /// </summary>
        /// <param name="invalidValue">
        /// The invalid value passed in <see cref="SetValue">SetValue()</see>.
        /// </param>
        protected override void HandleInvalidValue(object invalidValue)
        {
            // The flag must be set before SetValue, so HandleValueUpdate leaves the invalid text
            // on screen.
            IsInputInvalid = true;
            Control.Background = Constants.BrushErrorBackground;
            // This falls back to the constructor value; that value must itself pass validation, or
            // the invalid handling would run again.
            SetValue(DefaultValue);
        }

        /// <summary>
        /// Converts the field value to the text shown in the control.
        /// </summary>
        /// <param name="newValue">The new value (derived from <see cref="ValidateType(object)">ValidateType()</see>).</param>
        /// <returns>The text, never null.</returns>
        protected virtual string ConvertValueToString(object newValue)
        {
            if (!(newValue is string))
                newValue = newValue?.ToString();

            return (newValue as string) ?? string.Empty;
        }

        /// <summary>
        /// Gets the text that should be displayed in the gear-ified version of the outer block.
        /// </summary>
        /// <returns>The on-gear text.</returns>
        protected override string GetTextOverride()
        {
            // Line breaks of any style are turned into spaces so the text fits on one line.
            var v = (GetValue() as string)?.Replace("\r\n"," ").Replace("\n"," ").Replace("\r"," ");

            if (v.IsNotNullOrEmpty())
                return v;

            return null;
        }

        /// <summary>
        /// Called whenever <code>Control</code> has its text set via an UI interaction.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Args.</param>
        protected virtual void OnControlTextChanged(object sender, TextChangedEventArgs e)
        {
            SetValue(Control.Text);
            SetContentChange();
        }

        private void OnControlEditModeStarted(object sender, RoutedEventArgs e)
        {
            SetContentChange();
        }

        private void OnControlEditModeFinished(object sender, RoutedEventArgs e)
        {
            // This flag makes HandleValueUpdate overwrite invalid text with the fallback value
            // when editing ends.
            ExitInProgress = true;
            SetValue(Control.Text);
            ExitInProgress = false;
            SetContentChange();
        }
    }
}
