using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// A row of a property editor: the title on the left, a check box on the right. A null value
    /// (a multiple selection with differing values) shows as undetermined.
    /// </summary>
    public class GridLabelCheckBox : Grid
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(object), typeof(GridLabelCheckBox), new PropertyMetadata(null));
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked), typeof(bool?), typeof(GridLabelCheckBox),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public GridLabelCheckBox()
        {
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var label = new Label();
            label.SetBinding(ContentControl.ContentProperty, new Binding(nameof(Title)) { Source = this });
            Children.Add(label);

            var checkBox = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
            checkBox.SetBinding(ToggleButtonIsCheckedProperty, new Binding(nameof(IsChecked)) { Source = this, Mode = BindingMode.TwoWay });
            SetColumn(checkBox, 1);
            Children.Add(checkBox);
        }

        private static DependencyProperty ToggleButtonIsCheckedProperty => System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty;

        public object Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
    }
}
