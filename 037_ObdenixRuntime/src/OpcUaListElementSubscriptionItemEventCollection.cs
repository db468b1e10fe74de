/*
 * Fills a collection with events taken from an "Events" element, creating one item per "Event"
 * child and loading it from that child's attributes.
 */
using System;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    public class OpcUaListElementSubscriptionItemEventCollection : DataCollection<OpcUaListElementSubscriptionItemEvent>
    {
        public virtual void LoadDataFromXml(XElement element)
        {
            // Validation happens before anything is added. Items are appended to the current
            // contents, so loading twice duplicates them.
            element.ThrowIfNameAndTypeIsNotValid("Events");

            foreach (var currentElement in element.Elements())
            {
                if (currentElement.Name.LocalName.Equals("Event", StringComparison.InvariantCulture))
                {
                    var currentItem = new OpcUaListElementSubscriptionItemEvent();
                    currentItem.LoadDataFromXml(currentElement);
                    Add(currentItem);
                }
            }
        }
    }
}
