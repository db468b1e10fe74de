/*
 * Turns base64 image data into thumbnail bytes, by default half-scale JPEG at quality 35.
 */
using System.Threading.Tasks;

namespace Obdenix.HUB.Common.Services;

public interface IThumbnailService
{
    Task<byte[]> GetOrCreateThumbnail(string base64, double scale = 0.5, string format = "jpeg", int quality = 35);
}
