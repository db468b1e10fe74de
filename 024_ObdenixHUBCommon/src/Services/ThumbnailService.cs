/*
 * Decodes a base64 image, scales both sides by one factor, re-encodes it as PNG or JPEG and keeps
 * the bytes in the memory cache for five minutes, keyed by a SHA-256 hash of the image text and
 * all settings.
 */
using Microsoft.Extensions.Caching.Memory;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Processing;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Obdenix.HUB.Common.Services;

public class ThumbnailService : IThumbnailService
{
    private readonly IMemoryCache _cache;

    public ThumbnailService(IMemoryCache cache)
    {
        _cache = cache;
    }

    public async Task<byte[]> GetOrCreateThumbnail(string base64, double scale = 0.5, string format = "jpeg", int quality = 35)
    {
        if (scale <= 0 || scale > 1)
        {
            throw new ArgumentOutOfRangeException(nameof(scale), "Scale must be > 0 and <= 1");
        }

        var cacheKey = ComputeHash(base64, scale, format, quality);

        if (_cache.TryGetValue(cacheKey, out byte[] cached))
        {
            return cached;
        }

        var imageBytes = Convert.FromBase64String(base64);
        using var image = Image.Load(imageBytes);

        // Sizes truncate toward zero: a 1001×601 image at scale 0.5 becomes 500×300.
        var newWidth = (int)(image.Width * scale);
        var newHeight = (int)(image.Height * scale);
        image.Mutate(x => x.Resize(newWidth, newHeight));

        using var ms = new MemoryStream();

        // Any format other than "png", in any letter case, yields JPEG; quality only affects JPEG.
        IImageEncoder encoder = format.ToLower() == "png"
            ? new PngEncoder()
            : new JpegEncoder { Quality = quality };

        await image.SaveAsync(ms, encoder);

        var result = ms.ToArray();

        _cache.Set(cacheKey, result, TimeSpan.FromMinutes(5));
        return result;
    }

    private static string ComputeHash(string base64, double scale, string format, int quality)
    {
        using var sha = SHA256.Create();
        // Each setting is part of the hashed text, so the same image at another scale, format or
        // quality gets its own cache entry.
        var input = $"{base64}:{scale}:{format}:{quality}";
        return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(input)));
    }
}
