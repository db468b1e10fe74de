/*
 * Builds a trigger collection from a "Triggers" XML element by mapping each child named List,
 * Periodic, Schedule or Function to that trigger type's FromXml. Children with any other name are
 * skipped without error. Names are compared ordinally, so the case must match exactly.
 */
using System;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents a <see cref="FlowTrigger" /> collection
    /// </summary>
    public class FlowTriggerCollection : DataCollection<FlowTrigger>
    {
        /// <summary>
        /// Creates a new <see cref="FlowTriggerCollection" /> from the XML element.
        /// </summary>
        /// <param name="element">XML element.</param>
        /// <returns>
        /// A new <see cref="FlowTriggerCollection" />.
        /// </returns>
        public static FlowTriggerCollection FromXml(XElement element)
        {
            // The element is checked against "Triggers" before any child is read.
            element.ThrowIfNameAndTypeIsNotValid("Triggers");

            var collection = new FlowTriggerCollection();

            // Only direct children are visited, in document order, so the triggers keep their XML
            // order.
            foreach (var subElement in element.Elements())
            {
                if (subElement.Name.LocalName.Equals("List", StringComparison.Ordinal))
                {
                    collection.Add(ListFlowTrigger.FromXml(subElement));
                }
                else if (subElement.Name.LocalName.Equals("Periodic", StringComparison.Ordinal))
                {
                    collection.Add(PeriodicFlowTrigger.FromXml(subElement));
                }
                else if (subElement.Name.LocalName.Equals("Schedule", StringComparison.Ordinal))
                {
                    collection.Add(ScheduleFlowTrigger.FromXml(subElement));
                }
                else if (subElement.Name.LocalName.Equals("Function", StringComparison.Ordinal))
                {
                    collection.Add(FunctionFlowTrigger.FromXml(subElement));
                }
            }

            // An element with no recognised children yields an empty collection rather than null.
            return collection;
        }
    }
}
