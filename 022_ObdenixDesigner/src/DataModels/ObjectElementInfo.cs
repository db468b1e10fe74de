/*
 * Data element whose value is a collection of named child elements, reachable both as Value and as
 * Properties. It implements ICustomTypeDescriptor so that each child appears as a property. It
 * writes each child as XML and validates that children exist, have unique names and are valid
 * themselves. Cloning copies the child collection explicitly in CloneProperties.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    internal class ObjectElementInfo : DataElementInfo<DataElementInfoCollection>, ICustomTypeDescriptor
    {
        DataElementInfoCollection _properties;

        [JsonIgnore]
        public DataElementInfoCollection Properties
        {
            get { return _properties; }

            set { SetProperty(value, ref _properties, nameof(Properties), true); }
        }

        /// <summary>
        /// Value and Properties share one field; setting Value to null or to any non-collection
        /// type throws InvalidCastException, because the as cast yields null in both cases.
        /// </summary>
        public override object Value
        {
            get { return _properties; }

            set { Properties = value as DataElementInfoCollection ?? throw new System.InvalidCastException("A value for the property Value of the ObjectElementInfo must be of type DataElementInfoCollection."); }
        }

        [JsonIgnore]
        public override bool TriggerRefreshScriptOnLoad
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Returns false; the child collection is copied explicitly in CloneProperties instead.
        /// </summary>
        protected override bool CloneValueProperty
        {
            get
            {
                return false;
            }
        }

        public ObjectElementInfo() : this(null)
        {

        }

        /// <summary>
        /// Starts with an empty child collection, which fails Validate until at least one child is
        /// added.
        /// </summary>
        public ObjectElementInfo(string name) : base(name)
        {
            Properties = new DataElementInfoCollection();

            SetUnchanged();
        }

        protected override object CloneOverride()
        {
            return new ObjectElementInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // Gives the clone the result of Properties.Clone() instead of this instance's
            // collection, then lets the base copy the remaining properties.
            return base.CloneProperties(clone.As<ObjectElementInfo>(c => { c.Properties = Properties.Clone() as DataElementInfoCollection; }));
        }

        /// <summary>
        /// Stops at the first structural problem: an empty collection or a duplicated child name
        /// each add a single error and return. Only a non-empty, duplicate-free list is validated
        /// child by child.
        /// </summary>
        public override void Validate(ValidationResultCollection messages)
        {
            if (Properties.Count == 0)
            {
                messages.AddError(ResourcesHelper.GetValue("ObjectElementInfo_AtLeastOneObjectPropertyMustBeDefinedForObjectElement_"));
                return;
            }

            if (Properties.DuplicatesFound(p => p.Name))
            {
                messages.AddError(ResourcesHelper.GetValue("ObjectElementInfo_AtLeastOneObjectPropertyIsDefinedMoreThanOnceForObjectElemen"));
                return;
            }

            Properties.Validate(messages);
        }

        /// <summary>
        /// Does the same as AddOrUpdate but raises no property-changed notification for the child's
        /// name.
        /// </summary>
        public void Add(DataElementInfo element)
        {
            Properties.AddOrUpdate(element);
        }

        public void AddOrIgnore(DataElementInfo element)
        {
            Properties.AddOrIgnore(element);
            // The child's name is raised as a property name because GetProperties exposes each
            // child as a property.
            RaisePropertyChanged(element.Name);
        }

        public void AddOrUpdate(DataElementInfo element)
        {
            Properties.AddOrUpdate(element);
            RaisePropertyChanged(element.Name);
        }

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

        public object GetEditor(System.Type editorBaseType)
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
            return GetProperties(new Attribute[0]);
        }

        /// <summary>
        /// Any attribute filter yields an empty set. Without a filter, each child becomes a
        /// DataElementPropertyDescriptor in list order; for example, children Speed and Rpm give
        /// two properties in that order.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            if (attributes != null && attributes.Length > 0)
                return PropertyDescriptorCollection.Empty;

            var descriptors = new DataElementPropertyDescriptor[Properties.Count];
            for (int i = 0; i < Properties.Count; i++)
            {
                descriptors[i] = new DataElementPropertyDescriptor(GetType(), Properties[i]);
            }
            var propertyDescriptors = (PropertyDescriptor[])descriptors;

            return new PropertyDescriptorCollection(propertyDescriptors);
        }

        /// <summary>
        /// Writes each child's own XML in collection order.
        /// </summary>
        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            foreach (var property in Properties)
            {
                property.ToXml(writer);
            }
        }

        /// <summary>
        /// No controls are offered for object elements, so the menu list is empty.
        /// </summary>
        public override List<ControlMenuItem> GetControlMenuItems()
        {
            return new List<ControlMenuItem>();
        }
    }
}
