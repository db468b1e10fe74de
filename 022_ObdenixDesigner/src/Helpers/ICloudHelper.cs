/*
 * Declares async cloud file access by access token: read a file's content as a stream, read its
 * last modified time by id, and test the connection. Each call also takes a cancellation token.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Designer.Helpers
{
    internal interface ICloudHelper
    {
        #region Methods

        Task<Stream> GetFileContentStreamAsync(string accessToken, string id, CancellationToken cancellationToken);

        Task<DateTime> GetFileLastModifiedTimeAsync(string accessToken, string id, CancellationToken cancellationToken);

        Task<bool> TestConnectionAsync(string accessToken, CancellationToken cancellationToken);

        #endregion Methods
    }
}
