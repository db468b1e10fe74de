using System;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents a collection of <see cref="FlowStep" />
    /// </summary>
    public class FlowStepCollection : DataCollection<FlowStep>
    {
        /// <summary>
        /// Creates a new <see cref="FlowStepCollection" /> from the XML element.
        /// </summary>
        /// <param name="element">The <see cref="XElement" />.</param>
        /// <returns>Retuns the created <see cref="FlowStepCollection" />.</returns>
        public static FlowStepCollection FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("Steps");

            var collection = new FlowStepCollection();

            // Element order becomes step order, which HandleNextStep walks by index. Names match
            // ordinally and case-sensitively, and unknown elements are skipped without an error.
            foreach (var subElement in element.Elements())
            {
                if (subElement.Name.LocalName.Equals("LoadList", StringComparison.Ordinal))
                {
                    collection.Add(LoadListFlowStep.FromXml(subElement));
                }
                else if (subElement.Name.LocalName.Equals("RunFunction", StringComparison.Ordinal))
                {
                    collection.Add(RunFunctionFlowStep.FromXml(subElement));
                }
                else if (subElement.Name.LocalName.Equals("OutputToList", StringComparison.Ordinal))
                {
                    collection.Add(OutputToListFlowStep.FromXml(subElement));
                }
            }

            return collection;
        }
    }
}
