/*
 * Defines a reloadable list element that reads configured variables from an S7 PLC connection,
 * along with the XML readers for primitive variables, structs and PLC settings. On reload, the
 * whole Primitives collection is passed to the connection in one call, and every returned
 * key/value pair becomes a child of a single ObjectElement, so a successful reload leaves Items
 * with exactly one row. LoadDataFromXml fills Primitives from a "Primitives" child and otherwise
 * falls back to an empty collection. Validate then rejects that empty collection. Parse errors in
 * a primitive are logged and rethrown, while errors in PLC settings are logged and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.S7;

namespace Obdenix.Runtime;

/// <summary>
/// Loads data from an Siemens S7 PLC
/// </summary>
public class S7ListElement : ReloadableListElement
{

    /// <summary>
    /// Variables
    /// </summary>
    public S7ListElementPrimitiveVariableCollection Primitives { get; set; }

    /// <summary>
    /// The hard cast throws InvalidCastException when the base connection is some other type; a
    /// null base connection stays null.
    /// </summary>
    public new S7Connection Connection => (S7Connection)base.Connection;

    protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
    {
        // The returned dictionary's keys become the names of the child elements built below.
        Dictionary<string,object> result = await Connection.ReadVariables(Primitives);

        ObjectElementCollection collection = new ObjectElementCollection();
        // One ObjectElement is created outside the loop, so all variables land in the same row; an
        // empty result still yields one row with no children.
        ObjectElement el=new ObjectElement();
        foreach (string key in result.Keys)
        { 
            el.Add(DataElement.Create(key,result[key]));
        }
        collection.Add(el);
        // Items is replaced only after the row is complete, so readers keep the previous items
        // until this point.
        Items = collection;
        return true;
    }


    protected override void Validate()
    {
        if (string.IsNullOrWhiteSpace(Connection.Ip))
        {
            throw new InvalidOperationException("DBServer is empty");
        }

        // Rack and Slot only need to be non-negative, so 0 passes these checks.
        if (Connection.Rack < 0)
        {
            throw new InvalidOperationException("Rack is empty");
        }

        if (Connection.Slot < 0)
        {
            throw new InvalidOperationException("Slot is empty");
        }

        // An element loaded without a "Primitives" child has an empty collection here and fails
        // with this message.
        if (Primitives.Count==0)
        {
            throw new InvalidOperationException("No variables defined");
        }
    }

    public override void LoadDataFromXml(System.Xml.Linq.XElement element)
    {
        base.LoadDataFromXml(element);

        foreach (var primitiveElement in element.Elements())
        {
            // The match is ordinal and case-sensitive; if several "Primitives" children exist, the
            // last one wins.
            if (primitiveElement.Name.LocalName.Equals("Primitives",StringComparison.Ordinal))
            {
                Primitives = S7ListElementPrimitiveVariableCollection.FromXml(primitiveElement);
            }
        }

        // This fallback guarantees Primitives is non-null after loading, even when no matching
        // child exists.
        if (Primitives == null)
        {
            Primitives = new S7ListElementPrimitiveVariableCollection();
        }
    }

    /// <summary>
    /// Delegates to DataElement.FromXml with "S7List" as the expected element name.
    /// </summary>
    public static S7ListElement FromXml(System.Xml.Linq.XElement element)
    {
        return DataElement.FromXml(new S7ListElement(), element, "S7List");
    }
}

// ReSharper disable once HollowTypeName
public class S7ListElementPrimitiveVariable : S7ListElementVariable
{
    public DataType Datatype { get; set; }
    public string Offset { get; set; }
    public VarType Vartype { get; set; }
    public int DBNum { get; set; }

    public static S7ListElementPrimitiveVariable FromXml(System.Xml.Linq.XElement element)
    {
        // Only elements that pass the "Primitive" name check are parsed; otherwise this call
        // throws before any attribute is read.
        element.ThrowIfNameAndTypeIsNotValid("Primitive");
        
        var result = new S7ListElementPrimitiveVariable();
        try
        {
            result.Name = element.AttributeValueOrDefault("Name");
            // Enum.Parse is case-sensitive by default, so a Datatype or Vartype spelled
            // differently from the enum member throws and ends up in the catch below.
            result.Datatype = (DataType) Enum.Parse(typeof (DataType), element.AttributeValueOrDefault("Datatype"));
            // DBNum falls back to 1 when the attribute is absent.
            result.DBNum = element.AttributeValueOrDefault("DBNum", 1);
            result.Offset = element.AttributeValueOrDefault("Offset");
            result.Vartype = (VarType) Enum.Parse(typeof (VarType), element.AttributeValueOrDefault("Vartype"));
        }
        catch (Exception exception)
        {
            Log.Error(exception);
            // Rethrowing after logging makes one bad primitive fail the whole enclosing Primitives
            // parse.
            throw;
        }

        return result;
    }
}

// ReSharper disable once HollowTypeName
public class S7ListElementPrimitiveVariableCollection : DataCollection<S7ListElementPrimitiveVariable>
{
    public static S7ListElementPrimitiveVariableCollection FromXml(System.Xml.Linq.XElement element)
    {
        element.ThrowIfNameAndTypeIsNotValid("Primitives");

        var result = new S7ListElementPrimitiveVariableCollection();
        // Children not named exactly "Primitive" are skipped without error.
        foreach (var primitiveElement in element.Elements())
        {
            if (primitiveElement.Name.LocalName.Equals("Primitive",StringComparison.Ordinal))
            {
                result.Add(S7ListElementPrimitiveVariable.FromXml(primitiveElement));
            }
        }
        return result;
    }
}


// ReSharper disable once HollowTypeName
public class S7ListElementCustomVariable : S7ListElementVariable
{
    public S7ListElementPrimitiveVariableCollection Primitives { get; set; }

    public static S7ListElementCustomVariable FromXml(System.Xml.Linq.XElement element)
    {
        element.ThrowIfNameAndTypeIsNotValid("Struct");

        var result = new S7ListElementCustomVariable {Name = (element.AttributeValueOrDefault("Name"))};

        // Every child is parsed as a Primitives collection, so each child must pass that name
        // check, and a later child overwrites an earlier one.
        foreach (var primitiveElement in element.Elements())
        {
            result.Primitives = S7ListElementPrimitiveVariableCollection.FromXml(primitiveElement);
        }

        return result;
    }
}

// ReSharper disable once HollowTypeName
public class S7ListElementCustomVariableCollection : DataCollection<S7ListElementCustomVariable>
{
    public static S7ListElementCustomVariableCollection FromXml(System.Xml.Linq.XElement element)
    {
        element.ThrowIfNameAndTypeIsNotValid("Structs");

        var result = new S7ListElementCustomVariableCollection();
        // Only "Struct" children become entries; other children are ignored.
        foreach (var variableElement in element.Elements())
        {
            if (variableElement.Name.LocalName.Equals("Struct",StringComparison.Ordinal))
            {
                result.Add(S7ListElementCustomVariable.FromXml(variableElement));
            }
        }
        return result;
    }
}

// ReSharper disable once HollowTypeName
public class S7ListElementPlc
{
    public string Ip { get; set; }
    public int Rack { get; set; }
    public int Slot { get; set; }
    public CpuType Cputype { get; set; }

    public static S7ListElementPlc FromXml(System.Xml.Linq.XElement element)
    {
        element.ThrowIfNameAndTypeIsNotValid("Plc");

        var result = new S7ListElementPlc();

        try 
        {
            // Children are read in document order. An unknown child name is ignored.
            foreach (var plcElement in element.Elements())
            {
                if (plcElement.Name.LocalName.Equals("Ip",StringComparison.Ordinal))
                {
                    result.Ip = plcElement?.Value;
                }
                else if (plcElement.Name.LocalName.Equals("Rack",StringComparison.Ordinal))
                {
                    // int.Parse throws on non-numeric text. The catch below then stops the loop,
                    // so any settings that come later keep their defaults.
                    result.Rack = int.Parse(plcElement?.Value);
                }
                else if (plcElement.Name.LocalName.Equals("Slot",StringComparison.Ordinal))
                {
                    result.Slot = int.Parse(plcElement?.Value);
                }
                else if (plcElement.Name.LocalName.Equals("Cputype",StringComparison.Ordinal))
                {
                    result.Cputype = (CpuType)Enum.Parse(typeof(CpuType), plcElement?.Value);
                }
            }
        }
        catch (Exception ex)
        {
            // The exception is logged and not rethrown, so callers receive a partly filled object
            // rather than an error.
            Log.Error(ex);
        }
        return result;
    }

}


// ReSharper disable once HollowTypeName
public class S7ListElementVariable
{
    public string Name { get; set; }
}
