/*
 * A list of flows parsed from a Flows element, with lookup by ID or by name.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Obdenix.Runtime;

public class FlowCollection : DataCollection<Flow>
{
    /// <summary>
    /// Returns the first flow with a matching ID, or null.
    /// </summary>
    public new Flow this[Guid id] => this.FirstOrDefault(flow => flow.ID == id);

    /// <summary>
    /// The name match ignores case, a flow with a null name never matches, and the first match
    /// wins.
    /// </summary>
    public new Flow this[string name] => this.FirstOrDefault(flow => flow.Name?.Equals(name, StringComparison.OrdinalIgnoreCase) ?? false);

    public static FlowCollection FromXml(XElement element)
    {
        element.ThrowIfNameAndTypeIsNotValid("Flows");

        var result = new FlowCollection();

        foreach (var flowElement in element.Elements())
        {
            // Children other than Flow are skipped.
            if (flowElement.Name.LocalName.Equals("Flow", StringComparison.Ordinal))
            {
                result.Add(Flow.FromXml(flowElement));
            }
        }

        return result;
    }
}
