/*
 * Edits a date string with a FlatDatePicker whose background follows the source block's secondary
 * colour. When no default is given, the value starts as FlatDatePicker.CreateDateFormat applied to
 * the current time. String values pushed into the field are copied to the picker's Date. User
 * changes come back through OnDateChanged into SetValue and then SetContentChange.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Controls;

namespace Obdenix.BuildingBlocks
{
    [TypeName("field_date")]
    public class FieldDate : Field<FlatDatePicker>, ISupportSerialization
    {
        public FieldDate() : this((String)null) { }
        public FieldDate(String defaultValue) : this(defaultValue, null) { }
        public FieldDate(String defaultValue, Validator validator)
        {
            if (defaultValue == null)
                defaultValue = FlatDatePicker.CreateDateFormat(DateTime.Now);

            FlatDatePicker datePicker = new FlatDatePicker
            {
                Cursor = Cursors.Arrow
            };

            Initialize(datePicker, defaultValue, validator);
            datePicker.DateChanged += OnDateChanged;
        }

        #region Public Methods

        public override void UpdateBeforeRender()
        {
            Control.Background = new SolidColorBrush(SourceBlock.GetSecondaryColour());
        }

        #endregion

        #region Protected Methods

        protected override object ValidateType(object newValue)
        {
            return (newValue as string) ?? (newValue?.ToString()) ?? String.Empty;
        }

        protected override void HandleValueUpdate(object newValue)
        {
            string newStringValue = newValue as string;
            // Non-string values, including null, leave the picker unchanged.
            if (newStringValue != null)
                Control.Date = newStringValue;
        }

        #endregion

        #region Private Methods

        private void OnDateChanged(object sender, DateChangedRoutedEventArgs e)
        {
            // DateChanged event is raised too when control gets visible and sets current date.
            // In this case OldDate is null, so don't update the field content because otherwise childblock will get under modification state.
            if (e.OldDate == null)
                return;

            SetValue(e.NewDate);
            SetContentChange();
        }

        #endregion
    }
}
