/*
 * Base for the two ways an OPC UA list talks to a server, holding the shared collection of items
 * to read or watch. FromXml reads the CommunicationType child of a CommunicationInformation
 * element, defaulting to Subscription when absent, and hands the same element to the matching
 * subclass's loader. ParseNodeIds fills each item's NodeId from its identifier and namespace;
 * lookups by NodeId in the item collection throw while any item still lacks one.
 */
using Opc.Ua;
using System;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    public abstract class OpcUaListElementCommunication : DataElement
    {

        public string CommunicationInfoTypeName
        {
            // Returns the runtime subclass name, e.g. OpcUaListElementSubscription for a
            // subscription instance.
            get { return GetType().Name; }
        }

        public abstract OpcUaCommunicationType CommunicationType { get; }

        public abstract OpcUaListElementCommunicationItemCollection ItemCollection { get; set; }

        /// <summary>
        /// ParseNodeId is async; each call is waited for here, so NodeIds are set when this
        /// returns. An item whose parse fails is logged and left without a NodeId, so the others
        /// are still used.
        /// </summary>
        public void ParseNodeIds(NamespaceTable namespaceTable)
        {
            if (ItemCollection != null)
            {
                foreach (OpcUaListElementCommunicationItem collectionItem in ItemCollection)
                {
                    try
                    {
                        // Task.Run moves the async parse off the caller's context before blocking
                        // on it, so the awaits inside do not need that context to finish.
                        Task.Run(() => collectionItem.ParseNodeId(namespaceTable)).GetAwaiter().GetResult();
                    }
                    catch (Exception ex)
                    {
                        Obdenix.Common.Logging.Log.Error(ex);
                        collectionItem.NodeId = null;
                    }
                }
            }
        }

        public bool ContainsTitle(string title)
        {
            // Null and empty titles are both rejected with ArgumentNullException.
            if (string.IsNullOrEmpty(title)) throw new ArgumentNullException(nameof(title));

            if (ItemCollection == null) throw new InvalidOperationException($"{nameof(ItemCollection)} is null");

            return ItemCollection[title] != null;
        }

        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            foreach (XElement dataElement in element.Elements())
            {
                if (dataElement.Name.LocalName.Equals("CommunicationItems", StringComparison.InvariantCulture))
                {
                    // Each CommunicationItems child replaces the collection, so only the last one
                    // in the XML is kept.
                    ItemCollection = new OpcUaListElementCommunicationItemCollection();

                    ItemCollection.LoadDataFromXml(dataElement);
                }
            }
        }

        public static OpcUaListElementCommunication FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("CommunicationInformation");

            var communicationType = OpcUaCommunicationType.Subscription;

            foreach (XElement dataElement in element.Elements())
            {
                if (dataElement.Name.LocalName.Equals("CommunicationType", StringComparison.InvariantCulture))
                {
                    // Enum.Parse is case-sensitive here and throws on a name that is not an
                    // OpcUaCommunicationType.
                    communicationType = (OpcUaCommunicationType)Enum.Parse(typeof(OpcUaCommunicationType),
                            dataElement?.Value ?? "Subscription");
                }

            }

            OpcUaListElementCommunication retVal = communicationType switch
            {
                OpcUaCommunicationType.Subscription => OpcUaListElementSubscription.FromXml(element),
                OpcUaCommunicationType.Variables => OpcUaListElementVariables.FromXml(element),
            };

            return retVal;
        }
    }
}
