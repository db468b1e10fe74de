using System.ComponentModel;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// One chart point of a <see cref="DateTimeSource"/>: named values (the date and the value
    /// column) that the chart reads as properties through <see cref="ICustomTypeDescriptor"/>.
    /// </summary>
    public class DateTimeSourceItem : ICustomTypeDescriptor
    {
        private readonly Dictionary<string, object> _properties = new();

        /// <summary>Sets the value of the named property; a name given twice keeps the last value.</summary>
        public void AddProperty(string name, object value) => _properties[name] = value;

        public AttributeCollection GetAttributes() => null;
        public string GetClassName() => null;
        public string GetComponentName() => null;
        public TypeConverter GetConverter() => new TypeConverter();
        public EventDescriptor GetDefaultEvent() => null;
        public PropertyDescriptor GetDefaultProperty() => null;
        public object GetEditor(Type editorBaseType) => null;
        public EventDescriptorCollection GetEvents() => EventDescriptorCollection.Empty;
        public EventDescriptorCollection GetEvents(Attribute[] attributes) => EventDescriptorCollection.Empty;
        public object GetPropertyOwner(PropertyDescriptor pd) => null;
        public PropertyDescriptorCollection GetProperties() => GetProperties(Array.Empty<Attribute>());

        /// <summary>No property carries attributes, so a filtered request gets none.</summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            if (attributes != null && attributes.Length > 0)
            {
                return PropertyDescriptorCollection.Empty;
            }

            var type = GetType();
            return new PropertyDescriptorCollection(_properties
                .Select(p => (PropertyDescriptor)new DateTimeSourceItemPropertyDescriptor(type, p.Key, p.Value))
                .ToArray());
        }
    }
}
