/*
 * Holds one flow's identity, triggers and steps, and builds a flow from a Flow XML element. Setup
 * prepares the steps before the triggers, giving each the flow ID. Cleanup reverses that order,
 * tearing down the triggers first and the steps last. ExecutionContext is created with the flow
 * and is not read from XML.
 */
using System;
using System.Xml.Linq;

namespace Obdenix.Runtime;

public class Flow
{
    public Guid ID { get; set; }

    public string Name { get; set; }

    public bool IsEnabled { get; set; }

    public string FailureFunctionName { get; set; }

    public FlowTriggerCollection Triggers { get; set; }

    public FlowStepCollection Steps { get; set; }

    public FlowExecutionContext ExecutionContext { get; }

    public Flow()
    {
        IsEnabled = true;
        Triggers = new FlowTriggerCollection();
        Steps = new FlowStepCollection();
        ExecutionContext = new FlowExecutionContext();
    }

    public void Setup()
    {
        foreach (var step in Steps)
        {
            step.Setup(ID);
        }

        foreach (var trigger in Triggers)
        {
            trigger.Setup(ID);
        }
    }

    public void Cleanup()
    {
        foreach (var trigger in Triggers)
        {
            trigger.Cleanup();
        }

        foreach (var step in Steps)
        {
            step.Cleanup();
        }
    }

    public static Flow FromXml(XElement element)
    {
        element.ThrowIfNameAndTypeIsNotValid("Flow");

        var result = new Flow();

        // A missing or malformed ID attribute yields Guid.Empty rather than an error.
        if (!Guid.TryParse(element.AttributeValueOrDefault("ID"), out var id))
        {
            id = Guid.Empty;
        }

        result.ID = id;
        result.Name = element.AttributeValueOrDefault("Name", string.Empty);
        // A flow is enabled unless the attribute says otherwise.
        result.IsEnabled = element.AttributeValueOrDefault("IsEnabled", true);
        result.FailureFunctionName = element.AttributeValueOrDefault("FailureFunctionName");

        foreach (var dataElement in element.Elements())
        {
            // If several Triggers or Steps children appear, the last one wins; other children are
            // ignored.
            if (dataElement.Name.LocalName.Equals("Triggers", StringComparison.Ordinal))
            {
                result.Triggers = FlowTriggerCollection.FromXml(dataElement);
            }
            else if (dataElement.Name.LocalName.Equals("Steps", StringComparison.Ordinal))
            {
                result.Steps = FlowStepCollection.FromXml(dataElement);
            }
        }

        // Keeps both collections non-null even if a parser returned null.
        result.Triggers ??= new FlowTriggerCollection();
        result.Steps ??= new FlowStepCollection();

        return result;
    }
}
