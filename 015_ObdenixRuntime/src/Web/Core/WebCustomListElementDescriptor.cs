using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime.Web.Core
{
    /// <summary>
    /// Script descriptor for custom list elements.
    /// </summary>
    internal sealed class WebCustomListElementDescriptor : ListElementBaseDescriptor<WebCustomListElement, WebCustomListElementUserData>
    {
        public WebCustomListElementDescriptor(string name) : base(name)
        {
        }
    }
}
