/*
 * Collects MitsubishiVariableElement definitions from the "Variable" children of a "Variables"
 * element in document order, ignoring children with any other name.
 */
using Obdenix.Common;
using System.Xml.Linq;

namespace Obdenix.Runtime.Mitsubishi
{
    public class MitsubishiVariableElementCollection : DataCollection<MitsubishiVariableElement>
    {
        public static MitsubishiVariableElementCollection FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("Variables");
            element.ThrowIfNull(nameof(element));
            var collection = new MitsubishiVariableElementCollection();

            foreach (var sibling in element.Elements())
            {
                if (sibling.Name.LocalName.Equals("Variable"))
                {
                    collection.Add(MitsubishiVariableElement.FromXml(sibling));
                }
            }

            return collection;
        }
    }
}
