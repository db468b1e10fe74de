using System;

namespace Obdenix.HUB.Common.Models
{
    /// <summary>
    /// Represents the manifest file of a .pbmx project. The manifest exists in parallel to the obdenix.json
    /// and contains properties intended for reading by external sources.
    /// </summary>
    public class PbmxManifest
    {
        /// <summary>
        /// The constructor is internal and all properties are read-only, so manifests are built
        /// only inside this assembly and never change afterwards.
        /// </summary>
        internal PbmxManifest(string id, string createdDesignerVersion, string version, string title, string description, string resolution)
        {
            Id = id;
            CreatedDesignerVersion = createdDesignerVersion;
            Version = version;
            Title = title;
            Description = description;
            Resolution = resolution;
        }

        /// <summary>
        /// An ID of the package represented by this manifest. Can be undefined or empty.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// The version number of the Designer that was used to create this package.
        /// </summary>
        public string CreatedDesignerVersion { get; }

        /// <summary>
        /// The version number of the package represented by this manifest. Can be undefined or empty.
        /// </summary>
        public string Version { get; }

        /// <summary>
        /// The title of the package. This value is automatically used in the Box administration.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// A description of the package. This value is automatically used in the Box administration.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// The Obdenix resolution of this package. Can be undefined or empty if not defined.
        /// </summary>
        public string Resolution { get; }
    }
}
