using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Designer.Helpers
{
    public static class HttpClientExtensions
    {
        /// <summary>
        /// Downloads the file at <paramref name="uri"/> to <paramref name="destinationPath"/>
        /// (replacing it); an error status throws and leaves no file behind.
        /// </summary>
        public static async Task DownloadFileToDestinationAsync(this HttpClient client, string uri, string destinationPath, CancellationToken cancellationToken)
        {
            using var response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();

            var directory = Path.GetDirectoryName(destinationPath);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);

            await using var source = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
            await using var destination = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None);
            await source.CopyToAsync(destination, cancellationToken).ConfigureAwait(false);
        }
    }
}
