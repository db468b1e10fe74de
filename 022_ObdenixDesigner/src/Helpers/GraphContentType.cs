/*
 * Lists Graph content kinds, Json as 0 and Unknown last at 3.
 */
namespace Obdenix.Designer.Helpers
{
    public enum GraphContentType
    {
        Json,
        OctetStream,
        Text,
        Unknown
    }
}
