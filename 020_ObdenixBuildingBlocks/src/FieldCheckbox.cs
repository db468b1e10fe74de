using System.Windows;
using System.Windows.Controls;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// A check box whose value is "TRUE" or "FALSE".
    /// </summary>
    [TypeName("field_checkbox")]
    public class FieldCheckbox : Field<CheckBox>, ISupportSerialization
    {
        public FieldCheckbox(bool defaultValue) : this(defaultValue, null) { }

        public FieldCheckbox(bool defaultValue, Validator validator)
        {
            var checkBox = new CheckBox { VerticalAlignment = VerticalAlignment.Center };

            Initialize(checkBox, defaultValue ? "TRUE" : "FALSE", validator);

            checkBox.Checked += OnControlCheckedChanged;
            checkBox.Unchecked += OnControlCheckedChanged;
        }

        /// <summary>
        /// Takes a bool or the texts "TRUE" and "FALSE" in any case; anything else is invalid.
        /// </summary>
        protected override object ValidateType(object newValue)
        {
            if (newValue is bool b)
                return b ? "TRUE" : "FALSE";

            var text = (newValue as string)?.ToUpperInvariant();
            return text == "TRUE" || text == "FALSE" ? text : null;
        }

        protected override void HandleValueUpdate(object newValue)
        {
            Control.IsChecked = (string)newValue == "TRUE";
        }

        private void OnControlCheckedChanged(object sender, RoutedEventArgs e)
        {
            SetValue(Control.IsChecked == true);
            SetContentChange();
        }
    }
}
