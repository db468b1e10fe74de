/*
 * Shows the field's value as read-only white text in a TextBlock, optionally bold. The Text
 * property is a string view over GetValue and SetValue, and HandleValueUpdate copies each new
 * value into the TextBlock.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obdenix.Controls;

namespace Obdenix.BuildingBlocks
{
    [TypeName("field_label")]
    public class FieldLabel : Field<TextBlock>
    {
        public String Text
        {
            // Reads null when the stored value is not a string.
            get { return GetValue() as string; }
            set { SetValue(value); }
        }

        public FieldLabel(string value) : this(value, false, null) { }
        public FieldLabel(string value, Validator validator) : this(value, false, validator) { }

        public FieldLabel(string value, bool bold, Validator validator)
        {
            TextBlock textBlock = new TextBlock
            {
                FontSize = 14.6667,
                FontFamily = new FontFamily("Sans Serif"),
                Foreground = Brushes.White
            };

            if (bold)
                textBlock.FontWeight = FontWeights.Bold;

            Initialize(textBlock, value, validator);
        }

        #region Public Methods

        public override void UpdateBeforeRender()
        {
            // When Constants.ShowFieldLabelBackground is true the label gets an IndianRed
            // background; otherwise the background is cleared to null.
            Control.Background = (Constants.ShowFieldLabelBackground == true ? Brushes.IndianRed : null);
        }

        #endregion

        #region Protected Methods

        protected override object ValidateType(object newValue)
        {
            return (newValue as string) ?? newValue?.ToString() ?? string.Empty;
        }

        protected override void HandleValueUpdate(object newValue)
        {
            // Null becomes an empty string and other non-strings their ToString text.
            this.Control.Text = (newValue as string) ?? newValue?.ToString() ?? string.Empty;
        }

        #endregion
    }
}
