/*
 * Keeps an ordered list of PropertyInfo items, looks them up by name, and copies them item by
 * item. It also turns them into name/value pairs with each value passed through
 * ScriptHelper.EvalText, and writes them inside one Properties element.
 */
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    public class PropertyInfoCollection : InfoObjectCollection<PropertyInfo>
    {
        public PropertyInfo this[string name]
        {
            get { return GetByStringSelector(name, p => p.Name, true); }
        }

        protected override object CloneOverride()
        {
            var clone = new PropertyInfoCollection();
            foreach (var item in this)
            {
                // Each item is cloned through its own Clone rather than added by reference.
                clone.Add(item.Clone() as PropertyInfo);
            }
            return clone;
        }

        /// <summary>
        /// Gets the name/value pairs handed to an extension's custom list, each value with its
        /// script placeholders evaluated.
        /// </summary>
        public Obdenix.ExtensionKit.KeyValueItemCollection ToEvaluatedPropertyCollection(Obdenix.ExtensionKit.CustomListPropertyDefinitionCollection propertyInputDefaults)
        {
            var evaluated = new Obdenix.ExtensionKit.KeyValueItemCollection();
            foreach (var property in this)
            {
                // Each property's raw Value goes through ScriptHelper.EvalText before being paired
                // with its Name, in collection order.
                evaluated.Add(property.Name, Obdenix.Designer.Helpers.ScriptHelper.EvalText(property.Value));
            }

            return evaluated;
        }

        public void ToXml(XmlTextWriter writer)
        {
            // An empty collection writes nothing, not even an empty Properties element.
            if (this.Count > 0)
            {
                writer.WriteStartElement("Properties");
                foreach (var item in this)
                {
                    item.ToXml(writer);
                }
                writer.WriteEndElement();
            }
        }
    }
}
