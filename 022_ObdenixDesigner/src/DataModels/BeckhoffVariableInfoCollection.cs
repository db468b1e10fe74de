using System.Xml;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// The variables of a Beckhoff PLC program, written for the runtime as a "Variables" element.
    /// </summary>
    public class BeckhoffVariableInfoCollection : InfoObjectCollection<BeckhoffVariableInfo>
    {
        protected override object CloneOverride()
        {
            var collection = new BeckhoffVariableInfoCollection();
            foreach (var variable in this)
            {
                collection.Add(variable.Clone() as BeckhoffVariableInfo);
            }

            return collection;
        }

        public void ToXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("Variables");
            foreach (var variable in this)
            {
                variable.ToXml(writer);
            }

            writer.WriteEndElement();
        }
    }
}
