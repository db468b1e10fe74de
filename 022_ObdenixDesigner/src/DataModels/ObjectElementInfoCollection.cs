/*
 * Collection of object elements that clones item by item and writes an Items wrapper only when it
 * has items. For list binding, it takes its columns from its first item.
 */
using System.ComponentModel;
using System.Linq;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    internal class ObjectElementInfoCollection : InfoObjectCollection<ObjectElementInfo>, ITypedList
    {
        protected override object CloneOverride()
        {
            // Each element is cloned on its own, so the copy holds the results of element.Clone()
            // rather than the same instances.
            var clone = new ObjectElementInfoCollection();

            foreach (var element in this)
            {
                clone.Add(element.Clone() as ObjectElementInfo);
            }

            return clone;
        }

        public void ToXml(XmlTextWriter writer)
        {
            // An empty collection writes nothing, not even an empty Items element.
            if (Count > 0)
            {
                writer.WriteStartElement("Items");

                foreach (var element in this)
                {
                    element.ToXml(writer);
                }

                writer.WriteEndElement();
            }
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return string.Empty;
        }

        /// <summary>
        /// Columns come from the first item only, so all items are treated as having its child
        /// names; an empty list or any exception gives an empty set.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            try
            {
                if (Count > 0)
                    return this.First().GetProperties();
            }
            catch
            {
            }
            return PropertyDescriptorCollection.Empty;
        }
    }
}
