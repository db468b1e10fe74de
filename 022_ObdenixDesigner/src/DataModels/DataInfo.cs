/*
 * Holds a project's data elements and presents each one as a component property through
 * ICustomTypeDescriptor, so property-based consumers see one property per element. Adding through
 * AddOrIgnore or AddOrUpdate raises a change notification named after the element. A second,
 * lazily created collection keeps hidden list elements built from a visible list's columns. That
 * collection is kept apart from Elements, so its entries are not exposed as properties, validated,
 * cloned or written to XML. IsResourceElementUsed finds resource-based list elements that point at
 * a given resource, and ToXml writes all elements under one Data element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
    public class DataInfo : InfoObject, ICustomTypeDescriptor
    {
        private DataElementInfoCollection _elements;

        public DataElementInfoCollection Elements
        {
            get { return _elements; }
            set { SetProperty(value, ref _elements, () => Elements, true); }
        }

        public DataInfo()
        {
            Elements = new DataElementInfoCollection();
            SetUnchanged();
        }

        /// <summary>
        /// Only Elements is copied; hidden list elements are not carried into the clone.
        /// </summary>
        protected override object CloneOverride()
        {
            return new DataInfo
            {
                Elements = Elements.Clone() as DataElementInfoCollection
            };
        }

        public override void Validate(ValidationResultCollection messages)
        {
            // Validation is delegated entirely to the element collection.
            Elements.Validate(messages);
        }

        /// <summary>
        /// The notification is raised even when the collection ignored the element, so listeners
        /// also hear about duplicate adds.
        /// </summary>
        public bool AddOrIgnore(DataElementInfo element)
        {
            bool success = Elements.AddOrIgnore(element);
            RaisePropertyChanged(element.Name);
            return success;
        }

        public bool AddOrUpdate(DataElementInfo element)
        {
            bool success = Elements.AddOrUpdate(element);
            RaisePropertyChanged(element.Name);
            return success;
        }

        /// <summary>
        /// Created on first use by any of the three hidden-list methods and null until then.
        /// </summary>
        DataElementInfoCollection _hiddenListElements;

        /// <summary>
        /// Builds a list element named newName with its braces trimmed ("{Sales}" becomes "Sales"),
        /// a cloned copy of the columns of the list element called name in Elements, and the given
        /// items. The columns are cloned, so later column edits on either list stay separate.
        /// </summary>
        internal bool AddOrUpdateHiddenListElement(string name, string newName, ObjectElementInfoCollection items)
        {
            ListElementInfo listElement = new ListElementInfo()
            {
                Name = newName.TrimStart('{').TrimEnd('}'),
                Columns = (Elements[name] as ListElementInfo).Columns.Clone() as ListElementColumnInfoCollection,
                Items = items
            };

            if (_hiddenListElements == null)
            {
                _hiddenListElements = new DataElementInfoCollection();
            }

            return _hiddenListElements.AddOrUpdate(listElement);
        }

        internal ListElementInfo GetHiddenListElement(string name)
        {
            if (_hiddenListElements == null)
            {
                _hiddenListElements = new DataElementInfoCollection();
            }

            // Returns null when no hidden element has that name.
            return _hiddenListElements[name] as ListElementInfo;
        }

        internal void RemoveHiddenListElement(string name)
        {
            if (_hiddenListElements == null)
            {
                _hiddenListElements = new DataElementInfoCollection();
            }

            // Removing an unknown name does nothing.
            DataElementInfo found = _hiddenListElements[name];
            if (found != null)
            {
                _hiddenListElements.Remove(found);
            }
        }

        /// <summary>
        /// Returns the removed element, or null when no element has that name.
        /// </summary>
        public DataElementInfo Remove(string name)
        {
            DataElementInfo found = Elements[name];
            if (found != null)
            {
                Elements.Remove(found);
            }
            return found;
        }

        #region ICustomTypeDescriptor-Implementation

        /// <summary>
        /// Apart from GetProperties and GetConverter, these descriptor methods return null or empty
        /// values, so only the per-element properties carry information.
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
            return GetProperties(new Attribute[] { });
        }

        /// <summary>
        /// With no attribute filter, each element in Elements gets a DataElementPropertyDescriptor,
        /// in collection order. Any non-empty filter returns no properties at all. For example,
        /// three elements give a three-entry collection, while a filter of one attribute gives an
        /// empty one.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            if (attributes == null || attributes.Length == 0)
            {
                DataElementPropertyDescriptor[] rrr = new DataElementPropertyDescriptor[Elements.Count];
                for (int i = 0; i < Elements.Count; i++)
                {
                    rrr[i] = new DataElementPropertyDescriptor(this.GetType(), Elements[i]);
                }

                PropertyDescriptor[] propertyDescriptors = rrr;

                return new PropertyDescriptorCollection(propertyDescriptors);
            }
            return PropertyDescriptorCollection.Empty;
        }

        #endregion

        /// <summary>
        /// When the shared context holds a used-elements list, every matching element is appended
        /// to it, and the method returns true if that list is non-empty afterwards, which also
        /// counts entries already in it. Without that list it returns true at the first match.
        /// </summary>
        public bool IsResourceElementUsed(ResourceInfo resource)
        {
            if (resource == null)
            {
                return false;
            }

            if (Elements.Count > 0)
            {
                ResourceInfoCollection resources = ObdenixProject.Package.Resources;
                List<DataElementInfo> containers = ObjectContext.Get<List<DataElementInfo>>(ObjectContextID.UsedDataElements);

                var rresourcesBasedElements = Elements.OfType<ResourceBasedReloadableListElementInfo>();
                foreach (ResourceBasedReloadableListElementInfo element in rresourcesBasedElements)
                {
                    // The element's Resource value is resolved to a project resource and compared
                    // by ID; values that do not resolve are skipped.
                    ResourceInfo info = resources.GetByIdOrPathOrSourceValue(element.Resource);
                    if (info != null && resource.ID == info.ID)
                    {
                        if (containers != null)
                        {
                            containers.Add(element);
                        }
                        else
                        {
                            return true;
                        }
                    }
                }

                if (containers != null && containers.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With no elements, no Data element is written at all.
        /// </summary>
        public void ToXml(XmlTextWriter writer)
        {
            if (Elements.Count > 0)
            {
                writer.WriteStartElement("Data");

                foreach (DataElementInfo element in Elements)
                {
                    element.ToXml(writer);
                }

                writer.WriteEndElement();
            }
        }
    }
}
