using System;
using System.ComponentModel;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Shows a data element as a property named after it, so bindings and grids can read the
    /// elements of a <see cref="DataInfo"/> or the columns of a row (<see cref="ObjectElementInfo"/>)
    /// like properties. The value is looked up by name on the component it is read from, so one
    /// descriptor serves every row of a list.
    /// </summary>
    internal class DataElementPropertyDescriptor : PropertyDescriptor
    {
        private readonly Type _componentType;
        private readonly DataElementInfo _element;

        public DataElementPropertyDescriptor(Type componentType, DataElementInfo element)
            : base(element.Name ?? string.Empty, null)
        {
            _componentType = componentType;
            _element = element;
        }

        public override Type ComponentType => _componentType;

        public override bool IsReadOnly => false;

        public override Type PropertyType => _element.Type;

        public override bool CanResetValue(object component) => false;

        public override object GetValue(object component) => GetElement(component)?.Value;

        public override void SetValue(object component, object value)
        {
            var element = GetElement(component);
            if (element != null)
            {
                element.Value = value;
                OnValueChanged(component, EventArgs.Empty);
            }
        }

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component) => false;

        private DataElementInfo GetElement(object component)
        {
            return component switch
            {
                ObjectElementInfo row => row.Properties?[Name],
                DataInfo data => data.Elements?[Name],
                _ => _element
            };
        }
    }
}
