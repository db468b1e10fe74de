using Newtonsoft.Json;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents the base class for all resources that require a connection to the
    /// cloud to obtain a data source.
    /// </summary>
    public abstract class ConnectionResource : Resource
    {
        /// <summary>
        /// Gets or sets the GUID of the cloud connection. This is a reference to a
        /// <see cref="Obdenix.Runtime.ConnectionManager.Connection"/>.
        /// </summary>
        public string ConnectionId { get; set; }

        /// <summary>
        /// This is resolved on every access, so a connection replaced in the collection takes
        /// effect at once. It throws from CheckAccess when the connection collection is
        /// unavailable.
        /// </summary>
        [JsonIgnore]
        internal Obdenix.Runtime.ConnectionManager.Connection Connection
        {
            get
            {
                RuntimeApplication.Current.CheckAccess(RA.ConnectionCollection);

                // An empty or unknown ConnectionId is looked up as it stands. What the indexer
                // returns for a missing key depends on ConnectionCollection.
                return RuntimeApplication.Current.ConnectionCollection[ConnectionId];
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionResource"/> class.
        /// </summary>
        public ConnectionResource()
        {
            // This starts with an empty string rather than null, so serialization and lookups
            // never see null.
            this.ConnectionId = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionResource"/> class.
        /// </summary>
        /// <param name="source">
        /// The source of the <see cref="ConnectionResource"/> object.
        /// </param>
        public ConnectionResource(string source)
            : base(source)
        {
            this.ConnectionId = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionResource"/> class.
        /// </summary>
        /// <param name="id">
        /// The unique identifier of a resource.
        /// </param>
        /// <param name="source">
        /// The source of the <see cref="ConnectionResource"/> object.
        /// </param>
        public ConnectionResource(string id, string source)
            : base(id, source)
        {
            this.ConnectionId = string.Empty;
        }

        /// <summary>
        /// Loads the state of the <see cref="Resource"/> from the specified
        /// XML element.
        /// </summary>
        /// <param name="element">
        /// The XML element for loading the state of the
        /// <see cref="Resource"/>.
        /// </param>
        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            // Read after the base state, so the base loader cannot overwrite it.
            this.ConnectionId = element.AttributeValueOrDefault("ConnectionId");
        }
    }
}
