/*
 * Mirrors the date field but uses a FlatDateTimePicker. A missing default becomes
 * FlatDateTimePicker.CreateDateFormat(DateTime.Now), and incoming string values are copied into
 * the picker's Date. Picker changes that have a prior date are stored with SetValue followed by
 * SetContentChange. UpdateBeforeRender refreshes the background from the source block's secondary
 * colour.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Controls;

namespace Obdenix.BuildingBlocks
{
    [TypeName("field_datetime")]
    public class FieldDateTime : Field<FlatDateTimePicker>, ISupportSerialization
    {
        public FieldDateTime() : this((String)null) { }
        public FieldDateTime(String defaultValue) : this(defaultValue, null) { }

        public FieldDateTime(String defaultValue, Validator validator)
        {
            if (defaultValue == null)
                defaultValue = FlatDateTimePicker.CreateDateFormat(DateTime.Now);

            FlatDateTimePicker dateTimePicker = new FlatDateTimePicker
            {
                Cursor = Cursors.Arrow
            };

            Initialize(dateTimePicker, defaultValue, validator);
            dateTimePicker.DateChanged += OnDateChanged;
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
            return (newValue as string) ?? newValue?.ToString() ?? String.Empty;
        }

        protected override void HandleValueUpdate(object newValue)
        {
            string newStringValue = newValue as string;
            // Non-string values, including null, are ignored and the picker keeps its current
            // date.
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
