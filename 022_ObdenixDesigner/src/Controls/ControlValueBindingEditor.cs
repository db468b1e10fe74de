using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// The control value binding editor.
    /// </summary>
    public abstract class ControlValueBindingEditor: UserControl
    {
        /// <summary>
        /// Changing Model raises ValueChanged as well, so listeners re-read the editor whenever
        /// either property changes.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            "Model", typeof(ControlInfo), typeof(ControlValueBindingEditor),
        new FrameworkPropertyMetadata(
            (ControlInfo)null,
            new PropertyChangedCallback(ControlValueBindingEditor.ModelPropertyChangedCallback)));

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        public ControlInfo Model
        {
            get
            {
                return (ControlInfo)this.GetValue(ControlValueBindingEditor.ModelProperty);
            }

            set
            {
                this.SetValue(ControlValueBindingEditor.ModelProperty, value);
            }
        }

        /// <summary>
        /// Models the property changed callback.
        /// </summary>
        /// <param name="d">The DependencyObject</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void ModelPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ControlValueBindingEditor)?.ValueChanged?.Invoke(d, System.EventArgs.Empty);
        }

        /// <summary>
        /// The value property
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(object), typeof(ControlValueBindingEditor),
        new FrameworkPropertyMetadata(
            (object)null,
            new PropertyChangedCallback(ControlValueBindingEditor.ValuePropertyChangedCallback)));

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public object Value
        {
            get
            {
                return this.GetValue(ControlValueBindingEditor.ValueProperty);
            }

            set
            {
                this.SetValue(ControlValueBindingEditor.ValueProperty, value);
            }
        }

        /// <summary>
        /// Values the property changed callback.
        /// </summary>
        /// <param name="d">The DependencyObject.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void ValuePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ControlValueBindingEditor)?.ValueChanged?.Invoke(d, System.EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when [value changed].
        /// </summary>
        public event System.EventHandler ValueChanged;

        /// <summary>
        /// Mode string read once on load: a data type name, a comma list of types,
        /// "TypeBasedFilter;Property", or a layout mode such as Columns, ColumnsAndVariables or
        /// ColumnsRowsVariables.
        /// </summary>
        public static readonly DependencyProperty DataInfoTypeProperty = DependencyProperty.Register(
           "DataInfoType", typeof(string), typeof(ControlValueBindingEditor),
           new FrameworkPropertyMetadata(
           null));
        public string DataInfoType
        {
            get
            {
                return (string)this.GetValue(ControlValueBindingEditor.DataInfoTypeProperty);
            }

            set
            {
                this.SetValue(ControlValueBindingEditor.DataInfoTypeProperty, value);
            }
        }

        /// <summary>
        /// When true, the source list is narrowed to the four Obdenix element types.
        /// </summary>
        public static readonly DependencyProperty IgnoreDatasourcesProperty = DependencyProperty.Register(
            "IgnoreDatasources", typeof(bool), typeof(ControlValueBindingEditor), new FrameworkPropertyMetadata(false));

        public bool IgnoreDatasources
        {
            get
            {
                return (bool)this.GetValue(ControlValueBindingEditor.IgnoreDatasourcesProperty);
            }

            set
            {
                this.SetValue(ControlValueBindingEditor.IgnoreDatasourcesProperty, value);
            }
        }

        /// <summary>
        /// Current values of the edited control's properties, keyed by property; used to resolve
        /// the TypeBasedFilter source property. Must be set before load in that mode.
        /// </summary>
        public Dictionary<System.Reflection.PropertyInfo,object> ControlInfoProperties { get; set; }
    }
}
