/*
 * A collection of list columns with lookup by name. Index and existence checks compare names
 * ignoring case. The collection is built from a "Columns" XML element, and only its "Column"
 * children are added.
 */
using System.Xml.Linq;

namespace Obdenix.Runtime;

public class ListElementColumnCollection : DataCollection<ListElementColumn>
{
  public ListElementColumn? this[string name] => GetByStringSelector(name, c => c.Name);

  public int GetIndexForName(string name)
  {
    return this.IndexOf(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
  }

  public bool ValidateName(string name)
  {
    return this.Any(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
  }

  public static ListElementColumnCollection? FromXml(XElement element)
  {
    // The element is checked to be a Columns element before any child is read.
    element.ThrowIfNameAndTypeIsNotValid("Columns");

    var collection = new ListElementColumnCollection();
    foreach (var child in element.Elements())
    {
      // Children with any other name are ignored.
      if (child.Name.LocalName.Equals("Column", StringComparison.Ordinal))
      {
        collection.Add(ListElementColumn.FromXml(child)!);
      }
    }

    return collection;
  }
}
