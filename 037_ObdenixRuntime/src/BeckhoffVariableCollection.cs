/*
 * Parses a Variables XML element into a collection of variables and allows lookup by variable
 * name.
 */
using System.Xml.Linq;

namespace Obdenix.Runtime;

public class BeckhoffVariableCollection : DataCollection<BeckhoffVariable>
{
    /// <summary>
    /// Indexer keyed by each variable's Name; the result may be null.
    /// </summary>
    public BeckhoffVariable? this[string name]
    {
        get
        {
            return GetByStringSelector(name, s => s.Name);
        }
    }

    public static BeckhoffVariableCollection FromXml(XElement element)
    {
        element.ThrowIfNameAndTypeIsNotValid("Variables");

        var collection = new BeckhoffVariableCollection();

        foreach (var property in element.Elements())
        {
            // Only children named exactly Variable are parsed; other children are skipped without
            // notice.
            if (property.Name.LocalName.Equals("Variable", StringComparison.Ordinal))
            {
                collection.Add(BeckhoffVariable.FromXml(property));
            }
        }

        return collection;
    }
}
