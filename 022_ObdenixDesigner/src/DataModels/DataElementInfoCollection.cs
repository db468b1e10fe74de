using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// The data elements of a package, found by name.
    /// </summary>
    public class DataElementInfoCollection : InfoObjectCollection<DataElementInfo>
    {
        public DataElementInfo this[string name] => GetByStringSelector(name, e => e.Name, true);

        /// <summary>
        /// Adds the element unless one of the same name is already there.
        /// </summary>
        /// <returns>True when the element was added.</returns>
        public bool AddOrIgnore(DataElementInfo element)
        {
            if (element == null || this[element.Name] != null)
            {
                return false;
            }

            Add(element);
            return true;
        }

        /// <summary>
        /// Adds the element, or replaces the one of the same name.
        /// </summary>
        /// <returns>True when the element was added, false when it replaced another.</returns>
        public bool AddOrUpdate(DataElementInfo element)
        {
            DataElementInfo existing = this[element.Name];
            if (existing == null)
            {
                Add(element);
                return true;
            }

            Replace(existing, element);
            return false;
        }

        /// <summary>
        /// Puts <paramref name="newElement"/> in the place of <paramref name="currentElement"/>; does
        /// nothing when the current element is not in the collection.
        /// </summary>
        /// <returns>True when the element was replaced.</returns>
        public bool UpdateOrIgnore(DataElementInfo currentElement, DataElementInfo newElement)
        {
            if (currentElement == null || newElement == null || !Contains(currentElement))
            {
                return false;
            }

            Replace(currentElement, newElement);
            return true;
        }

        public void Validate(ValidationResultCollection messages)
        {
            foreach (var element in this)
            {
                element.Validate(messages);
            }
        }

        public void ToXml(XmlTextWriter writer)
        {
            foreach (var element in this)
            {
                element.ToXml(writer);
            }
        }

        protected override object CloneOverride()
        {
            var collection = new DataElementInfoCollection();
            foreach (var element in this)
            {
                collection.Add(element.Clone() as DataElementInfo);
            }

            return collection;
        }
    }
}
