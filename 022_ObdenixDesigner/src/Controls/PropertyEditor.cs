/*
 * Base for custom property-grid editors: a UserControl with a two-way Value property of type T
 * plus the object that owns the edited property. As an ITypeEditor, ResolveEditor records the grid
 * item's instance and name, optionally reads an EditorParameterAttribute, and binds Value to the
 * item. When the control is used in a template instead, OnApplyTemplate takes the DataContext as
 * the owner and the existing Value binding's path as the property name. Changes to either property
 * are forwarded as plain ValueChanged and BoundedObjectChanged events, with the editor as sender.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Obdenix.Designer.Core;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Obdenix.Designer.Controls;

public abstract class PropertyEditor<T> : UserControl, ITypeEditor
{
    public event EventHandler ValueChanged;

    public event EventHandler BoundedObjectChanged;

    /// <summary>
    /// BindsTwoWayByDefault lets bindings without an explicit mode still push edits back to the
    /// source.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(T), typeof(PropertyEditor<T>), new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ValuePropertyChangedCallback));

    public T Value
    {
        get { return (T)GetValue(ValueProperty); }
        set { SetValue(ValueProperty, value); }
    }

    private static void ValuePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as PropertyEditor<T>)?.ValueChanged?.Invoke(d, EventArgs.Empty);
    }

    public static readonly DependencyProperty BoundedObjectProperty = DependencyProperty.Register(nameof(BoundedObject), typeof(object), typeof(PropertyEditor<T>), new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, BoundedObjectPropertyChangedCallback));

    public object BoundedObject
    {
        get { return GetValue(BoundedObjectProperty); }
        set { SetValue(BoundedObjectProperty, value); }
    }

    private static void BoundedObjectPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as PropertyEditor<T>)?.BoundedObjectChanged?.Invoke(d, EventArgs.Empty);
    }

    protected string Parameter { get; private set; }

    protected string EditorPropertyName { get; private set; }

    public override void OnApplyTemplate()
    {
        // Runs on every template application, so BoundedObject follows the current DataContext.
        BoundedObject = DataContext;

        Binding binding = BindingOperations.GetBinding(this, ValueProperty);
        if (binding == null)
        {
            // Without a binding on Value, EditorPropertyName keeps whatever it held before.
            return;
        }

        EditorPropertyName = binding.Path.Path;
    }

    public virtual FrameworkElement ResolveEditor(PropertyItem propertyItem)
    {
        if (propertyItem != null)
        {
            // Only editors that implement IPropertyEditorParameterSupport read the attribute, and
            // Parameter stays unchanged when the attribute is absent.
            if (this is IPropertyEditorParameterSupport)
            {
                // Read parameter from attributes
                if (propertyItem.PropertyDescriptor.Attributes[typeof(EditorParameterAttribute)] is EditorParameterAttribute editorParameter)
                {
                    Parameter = editorParameter.Parameter;
                }
            }

            BoundedObject = propertyItem.Instance;
            EditorPropertyName = propertyItem.PropertyName;

            // Binds to the grid item's Value. Read-only items get OneWay, so edits in the editor
            // do not flow back to the item.
            Binding valueBindings = new Binding(nameof(Value))
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            };
            BindingOperations.SetBinding(this, ValueProperty, valueBindings);
        }

        // Returns this same instance as the displayed element. A null item returns it without a
        // new binding.
        return this;
    }
}
