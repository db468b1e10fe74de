/*
 * Holds communication items keyed by title, which Add keeps unique, and finds items by resolved
 * NodeId. LoadDataFromXml adds one item per CommunicationItem child of a CommunicationItems
 * element.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Linq;
using Opc.Ua;

namespace Obdenix.Runtime
{
    public class OpcUaListElementCommunicationItemCollection : DataCollection<OpcUaListElementCommunicationItem>
    {
        public OpcUaListElementCommunicationItem this[string title] =>
            GetByStringSelector(title, item => item.Title);

        public List<OpcUaListElementCommunicationItem> GetItemsByNodeId(NodeId nodeId)
        {
            if (nodeId == null)
                throw new ArgumentNullException(nameof(nodeId));

            var result = new List<OpcUaListElementCommunicationItem>();

            foreach (var item in this)
            {
                // Items are checked in order, so one unresolved item throws even after matches
                // were found; all NodeIds must be parsed first. The result may also be empty.
                if (item.NodeId == null)
                    throw new NullReferenceException($"The nodeId of the subscription {item.Title} could not be found.");

                if (item.NodeId.Equals(nodeId))
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Declared with new, so the title check applies only when Add is called through this type;
        /// a second item titled 'Pump' throws DuplicateNameException.
        /// </summary>
        new public void Add(OpcUaListElementCommunicationItem item)
        {
            if (this[item.Title] == null)
            {
                base.Add(item);
                return;
            }
            throw new DuplicateNameException("Adding a second item with the same title is not possible.");
        }
        public virtual void LoadDataFromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("CommunicationItems");

            foreach (XElement itemElement in element.Elements())
            {
                if (itemElement.Name.LocalName.Equals("CommunicationItem", StringComparison.InvariantCulture))
                {
                    var itemInfo = new OpcUaListElementCommunicationItem();
                    itemInfo.LoadDataFromXml(itemElement);
                    // A duplicate title in the XML throws partway, leaving earlier items already
                    // added.
                    Add(itemInfo);
                }
            }
        }
    }
}
