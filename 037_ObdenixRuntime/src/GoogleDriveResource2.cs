using System.IO;
using System.Xml.Linq;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.Services;
using Obdenix.Common.Exceptions;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents a Google Drive resource from which files are read from the Google Drive cloud.
    /// </summary>
    public class GoogleDriveResource2 : CloudResource
    {
        /// <summary>
        /// Gets mime type.
        /// </summary>
        public string MimeType { get; set; }

        /// <summary>
        /// Intializes a new instance of the <see cref="GoogleDriveResource2"/>
        /// class.
        /// </summary>
        public GoogleDriveResource2()
        {
        }

        /// <summary>
        /// Intializes a new instance of the <see cref="GoogleDriveResource2"/>
        /// class.
        /// </summary>
        /// <param name="source">
        /// The source of the <see cref="GoogleDriveResource2"/> object. Legacy
        /// Google Drive resource.
        /// </param>
        public GoogleDriveResource2(string source)
            : base(source)
        {
        }

        /// <summary>
        /// Intializes a new instance of the <see cref="GoogleDriveResource2"/>
        /// class.
        /// </summary>
        /// <param name="id">
        /// The unique identifier or path of the Google Drive resource object. The
        /// unique identifier is the name of the resoruce when it is uploaded or
        /// in streaming mode it is the path to the local file.
        /// </param>
        /// <param name="source">
        /// The source of the <see cref="GoogleDriveResource2"/> object. Legacy
        /// Google Drive resource.
        /// </param>
        public GoogleDriveResource2(string id, string source)
            : base(id, source)
        {
        }

        /// <summary>
        /// Downloads the file with the Drive v3 API through the connection's access token. Source
        /// must be a Drive file id.
        /// </summary>
        protected override async System.Threading.Tasks.Task<byte[]> GetContentAsync()
        {
            if (Connection is Obdenix.Runtime.ConnectionManager.GoogleDriveConnection con)
            {
                // The token is refreshed first, because the credential is built from the bare
                // access token and cannot refresh itself.
                await GoogleHelper.EnsureValidTokenAsync(con.Token);
                var credential = GoogleCredential.FromAccessToken(con.Token.AccessToken);
                var service = new DriveService(new BaseClientService.Initializer() { HttpClientInitializer = credential, ApplicationName = "WPF Universal App" });

                var get = service.Files.Get(this.Source);
                // Without this flag, files on shared drives are not found.
                get.SupportsAllDrives = true;

                var stream = new MemoryStream();
                // Rewinds before copying, because the download leaves the stream at its end.
                await get.DownloadAsync(stream);
                stream.Position = 0;

                // Daten lesen
                using (var memoryStream = new MemoryStream())
                {
                    await stream.CopyToAsync(memoryStream).ConfigureAwait(false);
                    return memoryStream.ToArray();
                }
            }

            throw new ConnectionNotFoundException(typeof(GoogleDriveResource2));
        }

        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            // A missing MimeType becomes an empty string, not null.
            this.MimeType = element.AttributeValueOrDefault("MimeType", string.Empty);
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
        public static GoogleDriveResource2 FromXml(XElement element)
        {
            return Resource.FromXml<GoogleDriveResource2>(
                new GoogleDriveResource2(),
                element,
                "GoogleDriveResource2");
        }
    }
}
