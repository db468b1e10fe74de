using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Obdenix.Common.Exceptions;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents a Dropbox resource on which files are stored in the Dropbox cloud.
    /// </summary>
    public class DropboxResource : CloudResource
    {
        private readonly DropboxHelper _helper = new DropboxHelper();

        /// <summary>
        /// Intializes a new instance of the <see cref="DropboxResource"/> class.
        /// </summary>
        public DropboxResource()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DropboxResource"/> class.
        /// </summary>
        /// <param name="id">
        /// The unique identifier or path of the Dropbox resource object. The
        /// unique identifier is the name of the resource when it is uploaded or
        /// in streaming mode it is the path to the local file.
        /// </param>
        public DropboxResource(string id, string source)
            : base(id, source)
        {
        }

        protected override Task<byte[]> GetContentAsync()
        {
            // Only a Dropbox connection can serve this resource. Any other type, or none, leads to
            // the exception below.
            if (Connection is Obdenix.Runtime.ConnectionManager.DropboxResourceConnection con)
            {
                // Source is passed to the helper as the Dropbox path. The download cannot be
                // cancelled.
                return _helper.GetFileContentByteArrayAsync(con.Token, this.Source, CancellationToken.None);
            }

            throw new ConnectionNotFoundException(typeof(DropboxResource));
        }

        /// <summary>
        /// Creates a Dropbox resource object from its XML representation.
        /// </summary>
        /// <param name="element">
        /// The XML element with the Dropbox resource object.
        /// </param>
        /// <returns>
        /// A new Dropbox resource object.
        /// </returns>
        public static DropboxResource FromXml(XElement element)
        {
            // The element name "DropboxResource" must match the serialized tag.
            return Resource.FromXml<DropboxResource>(new DropboxResource(), element, "DropboxResource");
        }
    }
}
