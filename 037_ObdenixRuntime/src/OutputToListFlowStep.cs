using System.Xml.Linq;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents a flow step that appends or replaces a list on the hub
    /// </summary>
    public class OutputToListFlowStep : HubFlowStep
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        /// <value>
        /// The action.
        /// </value>
        public OutputToListFlowStepAction Action { get; set; }

        /// <summary>
        /// Gets or sets the continuation.
        /// </summary>
        /// <value>
        /// The continuation.
        /// </value>
        public OutputToListFlowStepContinuation Continuation { get; set; }

        /// <summary>
        /// Creates a new <see cref="OutputToListFlowStep" /> from the XML element.
        /// </summary>
        /// <param name="element">The <see cref="XElement" />.</param>
        /// <returns>
        /// Returns the created instance.
        /// </returns>
        public static OutputToListFlowStep FromXml(XElement element)
        {
            // The suffix is stripped, so the element must be named "OutputToList".
            return FlowStep.FromXml(new OutputToListFlowStep(), element, "OutputToListFlowStep");
        }

        protected override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            // Shown in the log entry when this step starts.
            Name = element.AttributeValueOrDefault("Name");
            // Defaults to Append when the attribute is absent.
            Action = element.AttributeValueOrDefault("Action", OutputToListFlowStepAction.Append);
            // Defaults to Always. FlowManager.ContinueFlow applies continuation rules only to list
            // and function steps.
            Continuation = element.AttributeValueOrDefault("Continuation", OutputToListFlowStepContinuation.Always);
        }
    }
}
