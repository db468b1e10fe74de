using System.Xml.Linq;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents a base class for all resources that are stored in the
    /// Obdenix Cloud.
    /// </summary>
    public abstract class CloudResource : ReloadableResource
    {
        /// <summary>
        /// Intializes a new instance of the <see cref="CloudResource"/>
        /// class.
        /// </summary>
        public CloudResource()
        {
        }

        /// <summary>
        /// Intializes a new instance of the <see cref="CloudResource"/>
        /// class.
        /// </summary>
        /// <param name="source">
        /// The source of the <see cref="CloudResource"/> object.
        /// </param>
        public CloudResource(string source)
            : base(null, source)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudResource"/>.
        /// </summary>
        /// <param name="id">
        /// The unique identifier of a resource.
        /// </param>
        /// <param name="source">
        /// The source of the <see cref="CloudResource"/> object.
        /// </param>
        public CloudResource(string id, string source)
            : base(id, source)
        {
        }

        /// <summary>
        /// Gets the normalized source of the resource.
        /// </summary>
        /// <returns>
        /// The source of the resource.
        /// </returns>
        public override string GetNormalizedSource()
        {
            // Cloud sources are identifiers, not paths, so they are returned unchanged.
            return this.Source;
        }

        /// <summary>
        /// Loads the state of the <see cref="Resource"/> from the specified
        /// XML element.
        /// </summary>
        /// <param name="element">
        /// The XML element for loading the state of the <see cref="Resource"/>.
        /// </param>
        public override void LoadDataFromXml(XElement element)
        {
            // This adds nothing beyond the base loader. It keeps the override point for
            // subclasses.
            base.LoadDataFromXml(element);
        }
    }
}
