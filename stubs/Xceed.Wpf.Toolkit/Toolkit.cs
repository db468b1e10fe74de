// Stand-in for Xceed.Wpf.Toolkit (Xceed's Extended WPF Toolkit, not served): the property grid, its
// attributes and type editors, the up-down boxes, colour picker/canvas, split button and watermark
// password box, with the members the code and XAML use. Plain controls deriving from the WPF base
// that fits. The property grid lists the selected object's properties, each with its editor, and
// writes an edit to the object; a change the object reports shows in its editor. The up-down boxes
// draw a TextBox on Value and the colour picker and canvas a TextBox on SelectedColor (#AARRGGBB or
// a colour name; Themes/Generic.xaml); opening the picker (IsOpen) raises Opened and closing it
// Closed. The password box is a TextBox whose text is its Password.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.PropertyGrid;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.PropertyGrid")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>A value box with optional bounds and an increment; T is the (nullable) value type.</summary>
    public class UpDownBase<T> : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, (d, v) => ((UpDownBase<T>)d).Clamp((T)v)));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(T), typeof(UpDownBase<T>));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(T), typeof(UpDownBase<T>));

        public T Value { get => (T)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public T Minimum { get => (T)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public T Maximum { get => (T)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public T Increment { get; set; }
        public string FormatString { get; set; }
        public bool IsReadOnly { get; set; }

        private object Clamp(T value)
        {
            if (value == null) return value;
            var comparer = Comparer<T>.Default;
            if (Minimum != null && comparer.Compare(value, Minimum) < 0) return Minimum;
            if (Maximum != null && comparer.Compare(value, Maximum) > 0) return Maximum;
            return value;
        }
    }

    public class IntegerUpDown : UpDownBase<int?>
    {
        static IntegerUpDown() => DefaultStyleKeyProperty.OverrideMetadata(typeof(IntegerUpDown), new FrameworkPropertyMetadata(typeof(IntegerUpDown)));
    }

    public class DoubleUpDown : UpDownBase<double?>
    {
        static DoubleUpDown() => DefaultStyleKeyProperty.OverrideMetadata(typeof(DoubleUpDown), new FrameworkPropertyMetadata(typeof(DoubleUpDown)));
    }

    public class ColorItem
    {
        public ColorItem(Color? color, string name)
        {
            Color = color;
            Name = name;
        }

        public Color? Color { get; set; }
        public string Name { get; set; }
    }

    public class ColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(nameof(SelectedColor), typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));
        public static readonly DependencyProperty AvailableColorsProperty = DependencyProperty.Register(nameof(AvailableColors), typeof(ObservableCollection<ColorItem>), typeof(ColorPicker));
        public static readonly DependencyProperty RecentColorsProperty = DependencyProperty.Register(nameof(RecentColors), typeof(ObservableCollection<ColorItem>), typeof(ColorPicker));
        public static readonly DependencyProperty StandardColorsProperty = DependencyProperty.Register(nameof(StandardColors), typeof(ObservableCollection<ColorItem>), typeof(ColorPicker));
        public static readonly DependencyProperty DisplayColorAndNameProperty = DependencyProperty.Register(nameof(DisplayColorAndName), typeof(bool), typeof(ColorPicker), new PropertyMetadata(true));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(ColorPicker),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => { var picker = (ColorPicker)d; if ((bool)e.NewValue) picker.Opened?.Invoke(picker, new RoutedEventArgs()); else picker.OnClosed(); }));

        static ColorPicker() => DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));

        public Color? SelectedColor { get => (Color?)GetValue(SelectedColorProperty); set => SetValue(SelectedColorProperty, value); }
        public ObservableCollection<ColorItem> AvailableColors { get => (ObservableCollection<ColorItem>)GetValue(AvailableColorsProperty); set => SetValue(AvailableColorsProperty, value); }
        public ObservableCollection<ColorItem> RecentColors { get => (ObservableCollection<ColorItem>)GetValue(RecentColorsProperty); set => SetValue(RecentColorsProperty, value); }
        public ObservableCollection<ColorItem> StandardColors { get => (ObservableCollection<ColorItem>)GetValue(StandardColorsProperty); set => SetValue(StandardColorsProperty, value); }
        /// <summary>Whether the colour's name is shown beside its swatch.</summary>
        public bool DisplayColorAndName { get => (bool)GetValue(DisplayColorAndNameProperty); set => SetValue(DisplayColorAndNameProperty, value); }
        public string AvailableColorsHeader { get; set; }
        public string StandardColorsHeader { get; set; }
        public string RecentColorsHeader { get; set; }
        /// <summary>Whether the picker's drop-down is open; opening raises Opened and closing Closed.</summary>
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

        /// <summary>The selected colour as #AARRGGBB, or empty when none is selected.</summary>
        public string SelectedColorText => SelectedColor?.ToString() ?? string.Empty;

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged;
        public event RoutedEventHandler Opened;
        public event RoutedEventHandler Closed;

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)d;
            picker.SelectedColorChanged?.Invoke(picker, new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, (Color?)e.NewValue));
        }

        protected void OnClosed() => Closed?.Invoke(this, new RoutedEventArgs());
    }

    public class ColorCanvas : Control
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(nameof(SelectedColor), typeof(Color?), typeof(ColorCanvas),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((ColorCanvas)d).SelectedColorChanged?.Invoke(d, new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, (Color?)e.NewValue))));

        static ColorCanvas() => DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorCanvas), new FrameworkPropertyMetadata(typeof(ColorCanvas)));

        public Color? SelectedColor { get => (Color?)GetValue(SelectedColorProperty); set => SetValue(SelectedColorProperty, value); }
        public bool UsingAlphaChannel { get; set; } = true;

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged;
    }

    public class DropDownButton : ContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(DropDownButton));

        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public object DropDownContent { get; set; }

        public event RoutedEventHandler Click;
    }

    public class SplitButton : DropDownButton
    {
    }

    /// <summary>A TextBox whose text is the password: typing sets Password and a new Password shows as the text.</summary>
    public class WatermarkPasswordBox : TextBox
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(nameof(Password), typeof(string), typeof(WatermarkPasswordBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((TextBox)d).Text = (string)e.NewValue));

        public string Password { get => (string)GetValue(PasswordProperty); set => SetValue(PasswordProperty, value); }
        public object Watermark { get; set; }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (Text != (Password ?? string.Empty)) SetCurrentValue(PasswordProperty, Text);
        }
    }
}

namespace Xceed.Wpf.Toolkit.Core
{
    public class CancelRoutedEventArgs : RoutedEventArgs
    {
        public bool Cancel { get; set; }
    }
}

namespace Xceed.Wpf.Toolkit.Primitives
{
    public class Selector : ItemsControl
    {
        public IList SelectedItems { get; } = new ObservableCollection<object>();
    }
}

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

    /// <summary>One property of the selected object as the grid shows it: its name beside its editor.</summary>
    public class PropertyItem : Control, INotifyPropertyChanged
    {
        static PropertyItem()
        {
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            var name = new FrameworkElementFactory(typeof(TextBlock));
            name.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(DisplayName)) { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            var editor = new FrameworkElementFactory(typeof(ContentPresenter));
            editor.SetBinding(ContentPresenter.ContentProperty, new System.Windows.Data.Binding(nameof(Editor)) { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            panel.AppendChild(name);
            panel.AppendChild(editor);
            TemplateProperty.OverrideMetadata(typeof(PropertyItem), new FrameworkPropertyMetadata(new ControlTemplate(typeof(PropertyItem)) { VisualTree = panel }));
        }

        internal PropertyGrid Grid { get; init; }
        public object Instance { get; init; }
        public PropertyDescriptor PropertyDescriptor { get; init; }
        public string PropertyName => PropertyDescriptor?.Name;
        public string DisplayName { get; set; }
        public string Category { get; set; }
        public bool IsReadOnly { get; set; }
        public FrameworkElement Editor { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The property's value on the selected object; a new value is written to the object (text through the
        /// property's type converter, any other value to a text property as its text: a colour as #AARRGGBB) and reported
        /// by the grid's PropertyValueChanged.</summary>
        public object Value
        {
            get => PropertyDescriptor?.GetValue(Instance);
            set
            {
                var oldValue = Value;
                if (value is string text && PropertyDescriptor.PropertyType != typeof(string) && PropertyDescriptor.PropertyType != typeof(object))
                    value = PropertyDescriptor.Converter.ConvertFromInvariantString(text);
                else if (value != null && PropertyDescriptor.PropertyType == typeof(string))
                    value = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                PropertyDescriptor.SetValue(Instance, value);
                Grid?.OnPropertyValueChanged(this, oldValue, Value);
            }
        }

        /// <summary>Tells the editor's binding that the property changed on the object.</summary>
        internal void OnValueChanged() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
    }

    public class PropertyDefinition : DependencyObject
    {
        public IList TargetProperties { get; set; } = new List<object>();
        public string DisplayName { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public bool? IsBrowsable { get; set; }
        public bool IsExpandable { get; set; }
        public int? DisplayOrder { get; set; }
    }

    public class PropertyDefinitionCollection : ObservableCollection<PropertyDefinition>
    {
    }

    public class PropertyValueChangedEventArgs(RoutedEvent routedEvent, object source, object oldValue, object newValue) : RoutedEventArgs(routedEvent, source)
    {
        public object OldValue { get; } = oldValue;
        public object NewValue { get; } = newValue;
    }

    /// <summary>Lists the browsable properties of the selected object (only those that PropertyDefinitions name when
    /// AutoGenerateProperties is off), each with the editor that its [Editor] attribute names, else a plain one; a
    /// property that the object reports changed (INotifyPropertyChanged, listened to weakly) refreshes its editor.</summary>
    public class PropertyGrid : Control
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(nameof(SelectedObject), typeof(object), typeof(PropertyGrid),
            new PropertyMetadata(null, (d, e) => ((PropertyGrid)d).OnSelectedObjectChanged(e.OldValue as INotifyPropertyChanged, e.NewValue as INotifyPropertyChanged)));

        static PropertyGrid()
        {
            var list = new FrameworkElementFactory(typeof(ItemsControl));
            list.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding(nameof(Properties)) { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            TemplateProperty.OverrideMetadata(typeof(PropertyGrid), new FrameworkPropertyMetadata(new ControlTemplate(typeof(PropertyGrid)) { VisualTree = list }));
        }

        public ObservableCollection<PropertyItem> Properties { get; } = [];

        public object SelectedObject { get => GetValue(SelectedObjectProperty); set => SetValue(SelectedObjectProperty, value); }
        public string SelectedObjectTypeName { get; set; }
        public string SelectedObjectName { get; set; }
        public bool AutoGenerateProperties { get; set; } = true;
        public bool IsReadOnly { get; set; }
        public bool ShowSearchBox { get; set; } = true;
        public bool ShowSortOptions { get; set; } = true;
        public bool ShowSummary { get; set; } = true;
        public bool ShowTitle { get; set; } = true;
        public bool IsCategorized { get; set; } = true;
        public PropertyDefinitionCollection PropertyDefinitions { get; } = [];
        public PropertyItem SelectedPropertyItem { get; set; }

        public event EventHandler<PropertyValueChangedEventArgs> PropertyValueChanged;

        public void Update()
        {
            Properties.Clear();
            if (SelectedObject is not { } instance)
                return;
            foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(instance, [BrowsableAttribute.Yes]))
            {
                if (!AutoGenerateProperties && !PropertyDefinitions.Any(d => d.TargetProperties.Contains(descriptor.Name)))
                    continue;
                var item = new PropertyItem
                {
                    Grid = this, Instance = instance, PropertyDescriptor = descriptor, DisplayName = descriptor.DisplayName,
                    Category = descriptor.Category, IsReadOnly = IsReadOnly || descriptor.IsReadOnly
                };
                item.Editor = ResolveEditor(item);
                Properties.Add(item);
            }
        }

        private void OnSelectedObjectChanged(INotifyPropertyChanged oldObject, INotifyPropertyChanged newObject)
        {
            if (oldObject != null) PropertyChangedEventManager.RemoveHandler(oldObject, OnSelectedObjectPropertyChanged, string.Empty);
            if (newObject != null) PropertyChangedEventManager.AddHandler(newObject, OnSelectedObjectPropertyChanged, string.Empty);
            Update();
        }

        private void OnSelectedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (var item in Properties.Where(p => p.PropertyName == e.PropertyName))
                item.OnValueChanged();
        }

        internal void OnPropertyValueChanged(PropertyItem item, object oldValue, object newValue) =>
            PropertyValueChanged?.Invoke(this, new PropertyValueChangedEventArgs(null, item, oldValue, newValue));

        private static FrameworkElement ResolveEditor(PropertyItem item)
        {
            var descriptor = item.PropertyDescriptor;
            var editorType = descriptor.Attributes.OfType<EditorAttribute>().Select(a => Type.GetType(a.EditorTypeName))
                .FirstOrDefault(t => t != null && typeof(Editors.ITypeEditor).IsAssignableFrom(t));
            if (editorType != null)
                return ((Editors.ITypeEditor)Activator.CreateInstance(editorType, true)).ResolveEditor(item);

            var binding = new System.Windows.Data.Binding(nameof(PropertyItem.Value))
            {
                Source = item, Mode = item.IsReadOnly ? System.Windows.Data.BindingMode.OneWay : System.Windows.Data.BindingMode.TwoWay
            };
            var itemsSource = descriptor.Attributes.OfType<Attributes.ItemsSourceAttribute>().FirstOrDefault();
            if (itemsSource != null || descriptor.PropertyType.IsEnum)
            {
                var comboBox = new ComboBox { DisplayMemberPath = nameof(Attributes.Item.DisplayName), SelectedValuePath = nameof(Attributes.Item.Value) };
                comboBox.ItemsSource = itemsSource != null
                    ? ((Attributes.IItemsSource)Activator.CreateInstance(itemsSource.Type, true)).GetValues()
                    : Enum.GetValues(descriptor.PropertyType).Cast<object>().Select(v => new Attributes.Item { DisplayName = v.ToString(), Value = v });
                comboBox.SetBinding(Selector.SelectedValueProperty, binding);
                return comboBox;
            }
            if (descriptor.PropertyType == typeof(bool))
            {
                var checkBox = new CheckBox();
                checkBox.SetBinding(ToggleButton.IsCheckedProperty, binding);
                return checkBox;
            }
            var textBox = new TextBox { IsReadOnly = item.IsReadOnly };
            textBox.SetBinding(TextBox.TextProperty, binding);
            return textBox;
        }
    }
}

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    public class Item
    {
        public string DisplayName { get; set; }
        public object Value { get; set; }
    }

    public class ItemCollection : List<Item>
    {
        public void Add(object value) => Add(value, value?.ToString());
        public void Add(object value, string displayName) => Add(new Item { Value = value, DisplayName = displayName });
    }

    public interface IItemsSource
    {
        ItemCollection GetValues();
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ItemsSourceAttribute(Type type) : Attribute
    {
        public Type Type { get; } = type;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CategoryOrderAttribute(string name, int order) : Attribute
    {
        public string Name { get; } = name;
        public int Order { get; } = order;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute(int order) : Attribute
    {
        public int Order { get; } = order;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ExpandablePropertyAttribute : Attribute
    {
    }
}

namespace Xceed.Wpf.Toolkit.PropertyGrid.Editors
{
    public interface ITypeEditor
    {
        FrameworkElement ResolveEditor(PropertyItem propertyItem);
    }

    /// <summary>Makes an editor control and binds its value property to the property item's value.</summary>
    public class TypeEditor<T> : ITypeEditor where T : FrameworkElement, new()
    {
        protected T Editor { get; set; }
        protected DependencyProperty ValueProperty { get; set; }

        public virtual FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            Editor = CreateEditor();
            SetValueDependencyProperty();
            SetControlProperties(propertyItem);
            ResolveValueBinding(propertyItem);
            return Editor;
        }

        protected virtual T CreateEditor() => new();
        protected virtual void SetValueDependencyProperty() { }
        protected virtual void SetControlProperties(PropertyItem propertyItem) { }

        protected virtual void ResolveValueBinding(PropertyItem propertyItem)
        {
            if (ValueProperty == null || propertyItem == null) return;
            System.Windows.Data.BindingOperations.SetBinding(Editor, ValueProperty, new System.Windows.Data.Binding(nameof(PropertyItem.Value))
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? System.Windows.Data.BindingMode.OneWay : System.Windows.Data.BindingMode.TwoWay
            });
        }
    }

    public class DoubleUpDownEditor : TypeEditor<DoubleUpDown>
    {
        protected override void SetValueDependencyProperty() => ValueProperty = DoubleUpDown.ValueProperty;
    }

    public class IntegerUpDownEditor : TypeEditor<IntegerUpDown>
    {
        protected override void SetValueDependencyProperty() => ValueProperty = IntegerUpDown.ValueProperty;
    }

    public class ColorEditor : TypeEditor<ColorPicker>
    {
        protected override void SetValueDependencyProperty() => ValueProperty = ColorPicker.SelectedColorProperty;
    }

    public class PropertyGridEditorColorPicker : ColorPicker
    {
    }

    public class ComboBoxEditor : TypeEditor<ComboBox>
    {
        protected override void SetValueDependencyProperty() => ValueProperty = Selector.SelectedItemProperty;

        protected override void ResolveValueBinding(PropertyItem propertyItem)
        {
            Editor.ItemsSource = CreateItemsSource(propertyItem);
            base.ResolveValueBinding(propertyItem);
        }

        protected virtual IEnumerable CreateItemsSource(PropertyItem propertyItem) => null;
    }
}
