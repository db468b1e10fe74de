/*
 * Returns a one-byte zero array for any input instead of building a thumbnail.
 */
using Obdenix.HUB.Common.Services;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.Services.FakeServices;

public class FakeThumbnailService : IThumbnailService
{
    public Task<byte[]?> GetOrCreateThumbnail(string base64, double scale = 0.5, string format = "jpeg", int quality = 35)
    {
        return Task.FromResult<byte[]?>(new byte[1]);
    }
}
