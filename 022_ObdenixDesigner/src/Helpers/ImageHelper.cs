/*
 * Creates WPF BitmapImage objects from base64 text, a file, a URL or a stream, and saves an image
 * as PNG. Every loader sets CacheOption to OnLoad, so the pixels are decoded inside EndInit and
 * the source stream is no longer needed once the method returns.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace Obdenix.Designer.Helpers;

internal static class ImageHelper
{
    public static BitmapImage LoadFromString(string imageString)
    {
        if (imageString.IsNullOrEmpty())
            return null;

        // Invalid base64 makes Convert.FromBase64String throw FormatException.
        using var ms = new MemoryStream(Convert.FromBase64String(imageString));
        using var sourceStream = new MemoryStream();
        var image = new BitmapImage();
        ms.CopyTo(sourceStream);
        // CopyTo left ms at its end, and decoding reads from the current position, so the position
        // is rewound first.
        ms.Position = 0;

        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = ms;
        image.EndInit();
        return image;
    }

    public static BitmapImage LoadFromPath(string path)
    {
        if (path.IsNullOrEmpty())
            return null;

        var image = new BitmapImage();
        // The file is closed when the method returns; OnLoad has already read it by then.
        using var fileStream = File.OpenRead(path);
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = fileStream;
        image.EndInit();
        return image;
    }

    public static BitmapImage LoadFromUrl(string url)
    {
        return LoadFromUrl(url, null);
    }

    public static BitmapImage LoadFromUrl(string url, DataModels.WebAuthInfo webAuth)
    {
        if (url.IsNullOrEmpty())
            return null;

        var image = new BitmapImage();
        using var webClient = new System.Net.WebClient();
        if (webAuth != null)
        {
            // Only header-based auth adds an Authorization header, built as "scheme parameter".
            // Other auth types send no credentials.
            if (webAuth is DataModels.HeaderBasedWebAuthInfo headerAuth)
                webClient.Headers.Add(System.Net.HttpRequestHeader.Authorization,
                    headerAuth.GetAuthHeader().Scheme + " " + headerAuth.GetAuthHeader().Parameter);
        }

        // The download is synchronous and blocks the calling thread.
        var imageBytes = webClient.DownloadData(url);
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = new MemoryStream(imageBytes);
        image.EndInit();
        return image;
    }

    public static BitmapImage LoadFromStream(Stream stream)
    {
        var image = new BitmapImage();

        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = stream;
        image.EndInit();
        // Only this loader freezes its result, which allows the image to be used from other
        // threads. The stream is not disposed here and stays with the caller.
        if (image.CanFreeze) image.Freeze();
        return image;
    }

    public static void SaveToFile(BitmapImage image, string filePath)
    {
        BitmapEncoder encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(image));

        // FileMode.Create overwrites an existing file.
        using var fileStream = new FileStream(filePath, FileMode.Create);
        encoder.Save(fileStream);
    }
}
