using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
    /// <summary>How a <see cref="ValuePanel"/> lets its value be edited.</summary>
    public enum ValuePanelModes
    {
        TextBox
    }

    /// <summary>
    /// A row of a property editor: the title above and the value below, edited in the way
    /// <see cref="Mode"/> names (a text box).
    /// </summary>
    public class ValuePanel : StackPanel
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(object), typeof(ValuePanel), new PropertyMetadata(null));
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(nameof(Mode), typeof(ValuePanelModes), typeof(ValuePanel), new PropertyMetadata(ValuePanelModes.TextBox));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(string), typeof(ValuePanel),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ValuePanel()
        {
            var label = new Label();
            label.SetBinding(ContentControl.ContentProperty, new Binding(nameof(Title)) { Source = this });
            Children.Add(label);

            var textBox = new TextBox();
            textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(Value)) { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            Children.Add(textBox);
        }

        public object Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        public ValuePanelModes Mode { get => (ValuePanelModes)GetValue(ModeProperty); set => SetValue(ModeProperty, value); }

        public string Value { get => (string)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    }
}
