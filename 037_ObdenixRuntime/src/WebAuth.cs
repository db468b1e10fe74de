/*
 * Base for web authentication settings loaded from XML. Subclasses override FromXml and call this
 * version first.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    public abstract class WebAuth
    {
        public Authentication AuthenticationType { get; set; }

        public virtual void FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("Authentication");

            foreach (var node in element.Elements())
            {
                if (node.Name.LocalName.Equals("AuthenticationType", StringComparison.Ordinal))
                {
                    // Enum.Parse matches names case-sensitively and throws ArgumentException when
                    // the text is not an Authentication member. If the child is absent, the
                    // property keeps its value.
                    AuthenticationType = (Authentication)Enum.Parse(typeof(Authentication), node.Value ?? "None");
                }
            }
        }
    }
}
