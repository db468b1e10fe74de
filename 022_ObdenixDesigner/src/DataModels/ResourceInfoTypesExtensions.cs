/*
 * Checks whether a MIME string fits a resource type: images and videos match any subtype by
 * prefix, while PDF and rich text match only the listed exact strings.
 */
namespace Obdenix.Designer.DataModels
{
    public static class ResourceInfoTypesExtensions
    {          
        public static bool IsCorrectMime(this ResourceInfoTypes type, string mime)
        {
            switch (type)
            {
                case ResourceInfoTypes.Image:
                    return mime.StartsWith("image/");
                case ResourceInfoTypes.PDF:
                    return mime.Equals("application/pdf") || mime.Equals("application/x-pdf");
                case ResourceInfoTypes.Video:
                    return mime.StartsWith("video/");
                case ResourceInfoTypes.RichText:
                    return mime.Equals("application/rtf") || mime.Equals("application/x-rtf") || mime.Equals("text/richtext");

                // Every other type, including Font, is rejected whatever the MIME string.
                default:
                    return false;
            }
        }
    }
}
