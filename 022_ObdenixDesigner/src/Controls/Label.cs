using System.Windows;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// The Designer's label: its text may be given as <see cref="Text"/> as well as Content.
    /// </summary>
    public class Label : System.Windows.Controls.Label
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(Label), new PropertyMetadata(null, (d, e) => ((Label)d).Content = e.NewValue));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// A hint on the label, shown as its tool tip (for example where a password is found).
        /// </summary>
        public string Tip
        {
            get => ToolTip as string;
            set => ToolTip = string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
