/*
 * Declares cancellable async access to a cloud file by ID: its content as a stream, using a
 * refresh token, and its last-modified time, using an access token.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    public interface ICloudHelper
    {
        Task<Stream> GetFileContentStreamAsync(
            string refreshToken,
            string id,
            CancellationToken cancellationToken);

        Task<DateTime> GetFileLastModifiedTimeAsync(
            string accessToken,
            string id,
            CancellationToken cancellationToken);
    }
}
