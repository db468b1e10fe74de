/*
 * Names the content types for Graph payloads: JSON, octet stream or text.
 */
namespace Obdenix.Runtime 
{
    public enum GraphContentType 
    {
        Json,
        OctetStream,
        Text
    }
}
