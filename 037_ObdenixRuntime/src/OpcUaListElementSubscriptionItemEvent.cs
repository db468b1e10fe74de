/*
 * Describes one OPC UA event to watch, given by a namespace URI, an identifier and a display name.
 * These values are read from XML attributes rather than child elements, and ToString combines the
 * first two into a lowercase key.
 */
using System;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Communication Event
    /// </summary>
    public class OpcUaListElementSubscriptionItemEvent : DataElement
    {
        /// <summary>
        /// NamespaceUri
        /// </summary>
        public string NamespaceUri
        {
            get => _namespaceUri;
            set => SetProperty(value, ref _namespaceUri, nameof(NamespaceUri));
        }

        private string _namespaceUri;

        /// <summary>
        /// NodeId
        /// </summary>
        public string Identifier
        {
            get => _identifier;
            set => SetProperty(value, ref _identifier, nameof(Identifier));
        }

        private string _identifier;
        
        public string Name
        {
            get => _name;
            set => SetProperty(value, ref _name, nameof(Name));
        }

        private string _name;

        public OpcUaListElementSubscriptionItemEvent()
        {
        }
        
        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            // Only attributes are read. An attribute that is absent leaves its property null on a
            // new instance, not empty.
            foreach (var e in element.Attributes())
            {
                // Matching is case-sensitive, so an attribute named "identifier" would be ignored.
                if (e.Name.LocalName.Equals(nameof(NamespaceUri), StringComparison.InvariantCulture))
                    NamespaceUri = (e?.Value ?? string.Empty);
                else if (e.Name.LocalName.Equals(nameof(Identifier), StringComparison.InvariantCulture))
                    Identifier = (e?.Value ?? string.Empty);
                else if (e.Name.LocalName.Equals(nameof(Name), StringComparison.InvariantCulture))
                    Name = (e?.Value ?? string.Empty);

            }
        }

        public override string ToString()
        {
            // For example, a NamespaceUri of "Ns" and an Identifier of "Id" give "ns:id".
            // Lowercasing makes keys that differ only in case compare equal.
            return $"{NamespaceUri}:{Identifier}".ToLowerInvariant();
        }
    }
}
