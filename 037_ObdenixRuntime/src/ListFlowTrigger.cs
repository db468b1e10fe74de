/*
 * A flow trigger read from XML that adds a Name and a TriggerOnlyOnDataChange flag after the base
 * trigger data is loaded.
 */
using System.Xml.Linq;

namespace Obdenix.Runtime;

public class ListFlowTrigger : FlowTrigger
{
    public string Name { get; set; }

    public bool TriggerOnlyOnDataChange { get; set; }

    public new static ListFlowTrigger FromXml(XElement element) => FromXml<ListFlowTrigger>(new ListFlowTrigger(), element, nameof(ListFlowTrigger));

    protected override void LoadDataFromXml(XElement element)
    {
        base.LoadDataFromXml(element);
        Name = element.AttributeValueOrDefault(nameof(Name));
        // The second argument is the fallback value, so the flag is true unless the XML sets it
        // otherwise.
        TriggerOnlyOnDataChange = element.AttributeValueOrDefault(nameof(TriggerOnlyOnDataChange), true);
    }
}
