using System;
using System.ComponentModel;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Exposes one child element of a container (data, object) as a property named after the
    /// element, so bindings can read and write the element's value.
    /// </summary>
    public class DataElementPropertyDescriptor : PropertyDescriptor
    {
        private readonly DataElement _element;

        public DataElementPropertyDescriptor(Type componentType, DataElement element)
            : base(element.GetOrThrowIfNull(nameof(element)).Name, null)
        {
            ComponentType = componentType;
            _element = element;
        }

        public override Type ComponentType { get; }

        public override bool IsReadOnly => false;

        public override Type PropertyType => _element.Value?.GetType() ?? typeof(object);

        public override bool CanResetValue(object component) => false;

        public override object GetValue(object component) => _element.Value;

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
            _element.SetValue(value);
            OnValueChanged(component, EventArgs.Empty);
        }

        public override bool ShouldSerializeValue(object component) => false;
    }
}
