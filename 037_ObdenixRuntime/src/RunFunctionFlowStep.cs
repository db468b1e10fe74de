using System.Xml.Linq;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents a flow step that runs a function
    /// </summary>
    public class RunFunctionFlowStep : FlowStep
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the continuation.
        /// </summary>
        public RunFunctionFlowStepContinuation Continuation { get; set; }

        /// <summary>
        /// Creates a new <see cref="RunFunctionFlowStep" /> from the XML element.
        /// </summary>
        /// <param name="element">The <see cref="XElement" />.</param>
        /// <returns>Returns the created instance.</returns>
        public static RunFunctionFlowStep FromXml(XElement element)
        {
            // The suffix is stripped, so the element must be named "RunFunction".
            return FlowStep.FromXml(new RunFunctionFlowStep(), element, "RunFunctionFlowStep");
        }

        protected override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            // A null or empty Name makes the flow stop with "cannot execute undefined function".
            Name = element.AttributeValueOrDefault("Name");
            // Defaults to Always, in which case the function's return value is not checked.
            Continuation = element.AttributeValueOrDefault("Continuation", RunFunctionFlowStepContinuation.Always);
        }
    }
}
