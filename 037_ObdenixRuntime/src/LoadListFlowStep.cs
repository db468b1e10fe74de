using System.Xml.Linq;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents a flow step that loads a list
    /// </summary>
    public class LoadListFlowStep : FlowStep
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets whether to continue flow execution depending on data being changed or not.
        /// </summary>
        public bool ContinueOnlyOnDataChange { get; set; }

        /// <summary>
        /// Creates a new <see cref="LoadListFlowStep" /> from the XML element.
        /// </summary>
        /// <param name="element">The <see cref="XElement" />.</param>
        /// <returns>
        /// Returns the created instance.
        /// </returns>
        public static LoadListFlowStep FromXml(XElement element)
        {
            // The suffix is stripped, so the element must be named "LoadList".
            return FlowStep.FromXml(new LoadListFlowStep(), element, "LoadListFlowStep");
        }

        protected override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            Name = element.AttributeValueOrDefault("Name");
            // Defaults to true when the attribute is absent. A reload that reports no change then
            // stops the flow, unless this is the last step.
            ContinueOnlyOnDataChange = element.AttributeValueOrDefault("ContinueOnlyOnDataChange", true);
        }
    }
}
