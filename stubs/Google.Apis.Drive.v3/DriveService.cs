// Stand-in for the generated Google Drive v3 client (Google.Apis.Drive.v3), which the registry does
// not serve. It rests on the served Google.Apis base service: Files.Get(id).DownloadAsync sends the
// Drive v3 media request through the service's authorized HttpClient and copies the file's bytes.
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Services;

namespace Google.Apis.Drive.v3
{
    public class DriveService : BaseClientService
    {
        public DriveService(Initializer initializer) : base(initializer)
        {
            Files = new FilesResource(this);
        }

        public FilesResource Files { get; }

        public override IList<string> Features => new string[0];

        public override string Name => "drive";

        public override string BaseUri => "https://www.googleapis.com/drive/v3/";

        public override string BasePath => "drive/v3/";
    }

    public class FilesResource
    {
        private readonly DriveService _service;

        public FilesResource(DriveService service) => _service = service;

        public GetRequest Get(string fileId) => new GetRequest(_service, fileId);

        public class GetRequest
        {
            private readonly DriveService _service;

            public GetRequest(DriveService service, string fileId)
            {
                _service = service;
                FileId = fileId;
            }

            public string FileId { get; }

            public bool? SupportsAllDrives { get; set; }

            public async Task DownloadAsync(Stream stream, CancellationToken cancellationToken = default)
            {
                string uri = $"{_service.BaseUri}files/{System.Uri.EscapeDataString(FileId)}?alt=media";
                if (SupportsAllDrives == true)
                {
                    uri += "&supportsAllDrives=true";
                }

                using var response = await _service.HttpClient.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                await response.Content.CopyToAsync(stream, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
