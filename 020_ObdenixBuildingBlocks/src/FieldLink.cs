/*
 * Shows the field's value as a hyperlink inside a white TextBlock, where the Hyperlink holds a
 * single Run carrying the text. HandleValueUpdate replaces that Run whenever the value changes.
 * Hovering dims the whole TextBlock to 40% opacity until the mouse leaves.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Obdenix.BuildingBlocks
{
    [TypeName("field_link")]
    public class FieldLink : Field<TextBlock>
    {
        public Hyperlink Hyperlink { get; protected set; }

        public FieldLink(string value) : this(value, false, null) { }
        public FieldLink(string value, Validator validator) : this(value, false, validator) { }

        public FieldLink(string value, bool bold, Validator validator)
        {
            TextBlock textBlock = new TextBlock
            {
                FontSize = 14.6667,
                FontFamily = new FontFamily("Sans Serif"),
                Foreground = Brushes.White
            };

            // The Hyperlink must exist before any HandleValueUpdate call, which dereferences it.
            Hyperlink = new Hyperlink(new Run(value));
            
            textBlock.Inlines.Add(Hyperlink);

            if (bold)
                textBlock.FontWeight = FontWeights.Bold;

            textBlock.MouseEnter += OnControlMouseEnter;
            textBlock.MouseLeave += OnControlMouseLeave;

            Initialize(textBlock, value, validator);
        }

        #region Public Methods

        public override void UpdateBeforeRender()
        {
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
            Hyperlink.Inlines.Clear();
            // Clearing first keeps the link at one Run; the value is cast to string, so a
            // non-string value throws InvalidCastException.
            Hyperlink.Inlines.Add(new Run((string)newValue));
        }

        #endregion

        #region Event Handler

        protected virtual void OnControlMouseEnter(object sender, MouseEventArgs e)
        {
            // Opacity applies to the whole TextBlock, including any background, and is restored to
            // full on leave.
            Control.Opacity = 0.4;
        }

        protected virtual void OnControlMouseLeave(object sender, MouseEventArgs e)
        {
            Control.Opacity = 1.0;
        }

        #endregion
    }
}
