using System.Threading.Tasks;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents a file resource.
    /// </summary>
    public class FileResource : Resource
    {
        /// <summary>
        /// Gets or sets a value if the file can be read.
        /// </summary>
        public bool CanRead { get; set; }

        /// <summary>
        /// Gets or sets a value if the file can be written.
        /// </summary>
        public bool CanWrite { get; set; }

        public FileResource()
        {
        }

        public FileResource(string source)
            : base(source)
        {
        }

        /// <summary>
        /// Returns only the last path segment, ignoring any trailing separators. For example,
        /// "a\b\c.png\" becomes "c.png".
        /// </summary>
        public override string GetNormalizedSource()
        {
            var s = this.Source.TrimEnd('\\', '/');
            return s.Substring(s.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
        }

        protected override Task<byte[]> GetContentAsync()
        {
            // Both the project id and the file manager must be available before loading. Source is
            // resolved relative to the current project.
            RuntimeApplication.Current.CheckAccess(RA.ProjectID, RA.FileManager);

            return RuntimeApplication.Current.FileManager.LoadBytesFromFileAsync(this.Source, RuntimeApplication.Current.ProjectID);
        }

        public static new Resource FromXml(XElement element)
        {
            var resource = Resource.FromXml<FileResource>(new FileResource(), element, "FileResource");
            // A missing attribute goes through AsBoolean, so the result depends on how that
            // handles a missing value.
            resource.CanRead = element.AttributeValueOrDefault("CanRead").AsBoolean();
            resource.CanWrite = element.AttributeValueOrDefault("CanWrite").AsBoolean();
            return resource;
        }
    }
}
