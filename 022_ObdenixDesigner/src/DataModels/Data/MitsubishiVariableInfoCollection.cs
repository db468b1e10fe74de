/*
 * Holds variables as a collection that deep-copies its items when cloned. It writes them as one
 * Variables element that contains each item's Variable element, in collection order.
 */
using System;
using System.Xml;

namespace Obdenix.Designer.DataModels.Data
{
    public class MitsubishiVariableInfoCollection : InfoObjectCollection<MitsubishiVariableInfo>
    {
        protected override object CloneOverride()
        {
            MitsubishiVariableInfoCollection clone = new MitsubishiVariableInfoCollection();

            foreach (MitsubishiVariableInfo variable in this)
            {
                // Each item is cloned on its own rather than shared, so the new collection holds
                // distinct variable objects.
                clone.Add(variable.Clone() as MitsubishiVariableInfo);
            }

            return clone;
        }

        public void ToXml(XmlTextWriter writer)
        {
            if (writer == null) { throw new ArgumentNullException("writer"); }

            writer.WriteStartElement("Variables");

            foreach (MitsubishiVariableInfo variable in this) { variable.ToXml(writer); }

            writer.WriteEndElement();
        }
    }
}
