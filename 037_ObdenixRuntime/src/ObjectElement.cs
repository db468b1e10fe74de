/*
 * Represents a named record whose fields are other data elements held in Properties, keyed by
 * name. Adding or removing a field hooks or unhooks its PropertyChanged, so an edit to any field
 * is re-raised by the object with the field's property name and its change flag. SetDataElement
 * converts loosely typed input, such as strings from bindings, into the type of an existing
 * string, number or boolean field. The ICustomTypeDescriptor members expose each field as a
 * property descriptor, so binding code sees fields as if they were real properties; XML loading
 * and stream output walk the same collection.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    public class ObjectElement : DataElement, ICustomTypeDescriptor, IDataContainer
    {
        public DataElement this[string name]
        {
            get { return Properties[name]; }
        }

        public DataElementCollection Properties { get; set; } = new DataElementCollection();

        public ObjectElement()
        {
            // Properties has a public setter; assigning a new collection leaves this handler on
            // the old one, so fields of the replacement are not forwarded.
            Properties.CollectionChanged += OnPropertiesCollectionChanged;
        }

        /// <summary>
        /// Adds and removes are handled in one pass; a Replace supplies both NewItems and OldItems,
        /// so the new field is hooked and the old one unhooked. Items that are not DataElement are
        /// ignored.
        /// </summary>
        private void OnPropertiesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (object newItem in e.NewItems)
                {
                    if (newItem is DataElement propertyElementInfo)
                    {
                        propertyElementInfo.PropertyChanged += OnPropertyElementChanged;
                    }
                }
            }

            if (e.OldItems != null)
            {
                foreach (object oldItem in e.OldItems)
                {
                    if (oldItem is DataElement propertyElementInfo)
                    {
                        propertyElementInfo.PropertyChanged -= OnPropertyElementChanged;
                    }
                }
            }
        }

        private void OnPropertyElementChanged(object sender, PropertyChangedEventArgs e)
        {
            // Plain PropertyChangedEventArgs carry no change flag, so they count as a real change;
            // only DataElementPropertyChangedEventArgs can report HasChanges as false.
            bool hasChanges = true;

            if (e is DataElementPropertyChangedEventArgs changedArgs)
            {
                hasChanges = changedArgs.HasChanges;
            }

            RaisePropertyChanged(e.PropertyName, hasChanges);
        }

        public void Add(DataElement element)
        {
            // Null is rejected here, unlike AddOrIgnore and AddOrUpdate, which pass the argument
            // to the collection as is.
            Properties.Add(element.GetOrThrowIfNull(nameof(element)));
        }

        public void AddOrIgnore(DataElement element)
        {
            Properties.AddOrIgnore(element);
        }

        public void AddOrUpdate(DataElement element)
        {
            Properties.AddOrUpdate(element, null);
        }

        public DataElement GetDataElement(string name)
        {
            return Properties[name];
        }

        public void SetDataElement(string name, object value)
        {
            DataElement dataElement = Properties[name];

            // When the lookup gives null the call does nothing.
            if (dataElement == null) return;

            if (dataElement is StringElement)
            {
                // Other values become text through ToString, which for numbers follows the current
                // culture; null is passed on as null.
                dataElement.SetValue(value?.ToString());
            }
            else if (dataElement is NumberElement)
            {
                // Only a boxed double or a string is accepted; an int or decimal falls through to
                // the exception. Blank text sets 0, and text parses with invariant culture, e.g.
                // '2.5' gives 2.5.
                if (value is double)
                {
                    dataElement.SetValue(value);
                }
                else if (value is string valueText)
                {
                    if (valueText.IsNullOrWhiteSpace())
                    {
                        dataElement.SetValue(0);
                    }
                    else if (double.TryParse(valueText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double valueNumber))
                    {
                        dataElement.SetValue(valueNumber);
                    }
                    else
                    {
                        throw new ArgumentException("Parameter value must be of type double to support binding.");
                    }
                }
                else
                {
                    throw new ArgumentException("Parameter value must be of type double to support binding.");
                }
            }
            else if (dataElement is BooleanElement)
            {
                // Accepts a bool, a double where any non-zero value is true (0.0 gives false, -3
                // gives true), or text that bool.TryParse accepts such as 'True' or 'false'; blank
                // text gives false, while '1' or 'yes' throw.
                if (value is bool)
                {
                    dataElement.SetValue(value);
                }
                else if (value is double valueDouble)
                {
                    dataElement.SetValue(valueDouble != 0);
                }
                else if (value is string valueText)
                {
                    if (valueText.IsNullOrWhiteSpace())
                    {
                        dataElement.SetValue(false);
                    }
                    else if (bool.TryParse(valueText, out bool valueBool))
                    {
                        dataElement.SetValue(valueBool);
                    }
                    else
                    {
                        throw new ArgumentException("Parameter value must be of type boolean to support binding.");
                    }
                }
                else
                {
                    throw new ArgumentException("Parameter value must be of type boolean to support binding.");
                }
            }
            else
            {
                // Any field that is not a StringElement, NumberElement or BooleanElement, or a
                // subclass of one, ends here.
                throw new InvalidOperationException($"Unable to set value for data element type '{dataElement.GetType().Name}'.");
            }
        }

        public override DataElement Copy()
        {
            // Each field is rebuilt through Create from its name and value only, so other settings
            // on the original field are not handed to Create.
            var copy = new ObjectElement { Name = Name };

            foreach (DataElement element in Properties)
            {
                copy.Properties.Add(Create(element.Name, element.Value));
            }

            return copy;
        }

        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            // Child tags map to field types by local name: Number, Integer and Double all become
            // NumberElement, and unrecognised tags are skipped.
            foreach (XElement propertyElement in element.Elements())
            {
                if (propertyElement.Name.LocalName.Equals("String", StringComparison.Ordinal))
                {
                    Properties.AddOrIgnore(StringElement.FromXml(propertyElement));
                }
                else if (propertyElement.Name.LocalName.Equals("Number", StringComparison.Ordinal))
                {
                    Properties.AddOrIgnore(NumberElement.FromXml(propertyElement));
                }
                else if (propertyElement.Name.LocalName.Equals("Integer", StringComparison.Ordinal))
                {
                    Properties.AddOrIgnore(NumberElement.FromXml(propertyElement));
                }
                else if (propertyElement.Name.LocalName.Equals("Double", StringComparison.Ordinal))
                {
                    Properties.AddOrIgnore(NumberElement.FromXml(propertyElement));
                }
                else if (propertyElement.Name.LocalName.Equals("Boolean", StringComparison.Ordinal))
                {
                    Properties.AddOrIgnore(BooleanElement.FromXml(propertyElement));
                }
                else if (propertyElement.Name.LocalName.Equals("ObdenixString", StringComparison.Ordinal))
                {
                    Properties.AddOrIgnore(ObdenixStringElement.FromXml(propertyElement));
                }
                else if (propertyElement.Name.LocalName.Equals("ObdenixNumber", StringComparison.Ordinal))
                {
                    Properties.AddOrIgnore(ObdenixNumberElement.FromXml(propertyElement));
                }
                else if (propertyElement.Name.LocalName.Equals("ObdenixBoolean", StringComparison.Ordinal))
                {
                    Properties.AddOrIgnore(ObdenixBooleanElement.FromXml(propertyElement));
                }
            }
        }

        public static ObjectElement FromXml(XElement element)
        {
            return FromXml<ObjectElement>(new ObjectElement(), element, "Object");
        }

        /// <summary>
        /// Most descriptor members return null or empty sets, so GetProperties and GetConverter are
        /// the ones that give callers something to work with.
        /// </summary>
        public AttributeCollection GetAttributes()
        {
            return null;
        }

        public string GetClassName()
        {
            return null;
        }

        public string GetComponentName()
        {
            return null;
        }

        public TypeConverter GetConverter()
        {
            return new TypeConverter();
        }

        public EventDescriptor GetDefaultEvent()
        {
            return null;
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return null;
        }

        public object GetEditor(Type editorBaseType)
        {
            return null;
        }

        public EventDescriptorCollection GetEvents()
        {
            return EventDescriptorCollection.Empty;
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return EventDescriptorCollection.Empty;
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return null;
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(Array.Empty<Attribute>());
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // A non-empty attribute filter yields no properties at all, while a null or empty
            // array lists every field in collection order.
            if (attributes?.Length > 0) return PropertyDescriptorCollection.Empty;

            DataElementPropertyDescriptor[] propertyDescriptors = new DataElementPropertyDescriptor[Properties.Count];

            for (int i = 0; i < Properties.Count; i++)
            {
                // Descriptors are built fresh on each call from the current fields, so a field
                // added later appears on the next call.
                propertyDescriptors[i] = new DataElementPropertyDescriptor(GetType(), Properties[i]);
            }

            return new PropertyDescriptorCollection(propertyDescriptors);
        }

        public override void ToStream(ref StreamWriter stream)
        {
            // The object's own data is written first, then each field in collection order.
            base.ToStream(ref stream);

            if (Properties != null)
            {
                foreach (DataElement dataElement in Properties)
                {
                    dataElement.ToStream(ref stream);
                }
            }
        }
    }
}
