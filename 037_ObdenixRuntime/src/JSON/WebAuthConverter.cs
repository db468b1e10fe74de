/*
 * Reads WebAuth objects whose concrete type is named by the WebAuthTypeName property.
 */
namespace Obdenix.Runtime.JSON
{
    public class WebAuthConverter : ObdenixJsonConverter<WebAuth>
    {
        protected override string PropertyName => "WebAuthTypeName";
    }
}
