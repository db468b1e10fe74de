/*
 * Base for web authentication kinds that produce an HTTP Authorization header value. Subclasses
 * supply GetAuthHeader, and both XML writers add its scheme and parameter after the base
 * AuthenticationType. Each writer calls GetAuthHeader twice, so whatever a subclass does to build
 * the header runs twice per write.
 */
using System.Net.Http.Headers;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    abstract class HeaderBasedWebAuthInfo : WebAuthInfo
    {
        public abstract AuthenticationHeaderValue GetAuthHeader();

        public override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);
            writer.WriteElementString("Scheme", GetAuthHeader().Scheme);
            writer.WriteElementString("Parameter", GetAuthHeader().Parameter);
        }

        public override void WriteXmlAttributes(XmlTextWriter writer)
        {
            base.WriteXmlAttributes(writer);
            writer.WriteAttributeString("Scheme", GetAuthHeader().Scheme);
            writer.WriteAttributeString("Parameter", GetAuthHeader().Parameter);
        }
    }
}
