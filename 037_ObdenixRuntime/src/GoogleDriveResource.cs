using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Obdenix.Common.Exceptions;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents a Google Drive resource from which files are read from the Google Drive cloud.
    /// </summary>
    public class GoogleDriveResource : CloudResource
    {
        private readonly GoogleHelper _helper = new GoogleHelper();

        /// <summary>
        /// Intializes a new instance of the <see cref="GoogleDriveResource" />
        /// class.
        /// </summary>
        public GoogleDriveResource()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleDriveResource" />
        /// class.
        /// </summary>
        /// <param name="id">
        /// The unique identifier of the Google drive resource object.
        /// </param>
        public GoogleDriveResource(string id, string source)
            : base(id, source)
        {
        }

        protected override Task<byte[]> GetContentAsync()
        {
            // This resource needs a GoogleDriveResourceConnection specifically. It is distinct
            // from the GoogleDriveConnection used by GoogleDriveResource2.
            if (Connection is Obdenix.Runtime.ConnectionManager.GoogleDriveResourceConnection con)
            {
                // Source is handed to the helper as the file identifier. The download cannot be
                // cancelled.
                return _helper.GetFileContentByteArray(con.Token, this.Source, CancellationToken.None);
            }

            throw new ConnectionNotFoundException(typeof(GoogleDriveResource));
        }
        /// <summary>
        /// Creates a Google Drive resource object from its XML representation.
        /// </summary>
        /// <param name="element">
        /// The XML element from which the Google Drive resource object is
        /// created.
        /// </param>
        /// <returns>
        /// A new Google Drive resource object.
        /// </returns>
        public static GoogleDriveResource FromXml(XElement element)
        {
            // The element name "GoogleDriveResource" must match the serialized tag.
            return Resource.FromXml<GoogleDriveResource>(
                new GoogleDriveResource(),
                element,
                "GoogleDriveResource");
        }
    }
}
