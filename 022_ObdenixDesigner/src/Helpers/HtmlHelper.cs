/*
 * Wraps a message in a minimal HTML page and maps an HTTP content type to a resource category.
 */
using Obdenix.Designer.DataModels;
using System.Net.Http.Headers;

namespace Obdenix.Designer.Helpers;

public static class HtmlHelper
{
    public static string GetHtmlMessage(string message)
    {
        // The message is inserted without HTML encoding, so any markup in it is rendered as
        // markup.
        return $"<!DOCTYPE html><html><body style=\"background-color:powderblue;\"><h1>{message}</h1></body></html>";
    }

    public static ResourceInfoTypes GetResourceType(MediaTypeHeaderValue contentTypeHeader)
    {
        // A null header or an empty media type yields Unknown. The string switch matches exactly,
        // so "image/PNG" is also Unknown, and parameters such as charset are not part of
        // MediaType.
        if (string.IsNullOrEmpty(contentTypeHeader?.MediaType))
            return ResourceInfoTypes.Unknown;

        switch (contentTypeHeader.MediaType)
        {
            case "image/jpeg":
            case "image/tiff":
            case "image/png":
            case "image/gif":
                return ResourceInfoTypes.Image;
            case "application/pdf":
                return ResourceInfoTypes.PDF;
            case "video/mpeg":
            case "video/mp4":
            case "video/x-ms-wmv":
                return ResourceInfoTypes.Video;
            case "application/xml":
            case "text/xml":
                return ResourceInfoTypes.Xml;
        }

        return ResourceInfoTypes.Unknown;
    }
}
