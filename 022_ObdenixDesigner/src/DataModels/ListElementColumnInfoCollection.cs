/*
 * Holds the column definitions of a list and adds lookup by name, cloning, row creation and XML
 * output. Equality treats the columns as sets of name and type pairs, so two collections are equal
 * when each holds the same pairs, whatever their order.
 */
using Obdenix.Designer.Core;
using System.Xml;
using System.Linq;

namespace Obdenix.Designer.DataModels;

internal class ListElementColumnInfoCollection : InfoObjectCollection<ListElementColumnInfo>
{
    public ListElementColumnInfo this[string name] => GetByStringSelector(name, c => c.Name, true);

    protected override object CloneOverride()
    {
        // Each column goes through Clone rather than being added to the copy as the same instance.
        var collection = new ListElementColumnInfoCollection();
        foreach (var column in this)
        {
            collection.Add(column.Clone() as ListElementColumnInfo);
        }

        return collection;
    }

    /// <summary>
    /// Creates a row for a list with these columns: one property per column, holding the column
    /// type's neutral default.
    /// </summary>
    public ObjectElementInfo CreateObjectElement()
    {
        var row = new ObjectElementInfo();
        foreach (var column in this)
        {
            row.Properties.Add(column.CreateProperty());
        }

        return row;
    }

    public void ToXml(XmlTextWriter writer)
    {
        // An empty collection writes nothing, not an empty Columns element.
        if (Count > 0)
        {
            writer.WriteStartElement("Columns");
            foreach (var column in this)
            {
                column.ToXml(writer);
            }

            writer.WriteEndElement();
        }
    }

    public static bool operator ==(ListElementColumnInfoCollection left, ListElementColumnInfoCollection right)
    {
        if (ReferenceEquals(left, right))
        {
            return true;
        }

        if (left is null || right is null)
        {
            return false;
        }

        return left.ColumnsEqual(right);
    }

    public static bool operator !=(ListElementColumnInfoCollection left, ListElementColumnInfoCollection right) => !(left == right);

    public override bool Equals(object obj)
    {
        return obj is ListElementColumnInfoCollection other && this == other;
    }

    public override int GetHashCode()
    {
        return this.Aggregate(0, (current, item) => current ^ item.GetHashCode());
    }

    /// <summary>
    /// Checks containment in both directions on Name and DataType only; counts, order, ElementName,
    /// defaults and constraints are ignored. For example, [A:String, A:String, B:Number] equals
    /// [B:Number, A:String], but [A:String] does not equal [A:Number].
    /// </summary>
    private bool ColumnsEqual(ListElementColumnInfoCollection other)
    {
        return
            this.All(l => other.Any(cl => l.Name == cl.Name && l.DataType == cl.DataType))
            &&
                other.All(l => this.Any(cl => l.Name == cl.Name && l.DataType == cl.DataType));
    }
}
