/*
 * A flow trigger whose XML definition adds a Name attribute on top of the data the base trigger
 * loads.
 */
using System.Xml.Linq;

namespace Obdenix.Runtime;

public class FunctionFlowTrigger : FlowTrigger
{
    public string Name { get; set; }

    public new static FunctionFlowTrigger FromXml(XElement element) => FromXml<FunctionFlowTrigger>(new FunctionFlowTrigger(), element, nameof(FunctionFlowTrigger));

    protected override void LoadDataFromXml(XElement element)
    {
        base.LoadDataFromXml(element);
        Name = element.AttributeValueOrDefault(nameof(Name));
    }
}
