/*
 * Reads header-style authentication settings from XML. The base FromXml runs first, so the element
 * check and AuthenticationType are handled before Scheme and Parameter are filled in.
 */
using System;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    public class HeaderBasedWebAuth : WebAuth
    {
        /// <summary>
        /// Header Parameter scheme
        /// </summary>
        public string Scheme { get; set; }

        public virtual string Parameter { get; set; }

        public override void FromXml(XElement element)
        {
            base.FromXml(element);

            // Child names must match exactly, including case, and other children are ignored. If a
            // name repeats, the last one wins. If a child is missing, its property keeps its
            // earlier value.
            foreach (var node in element.Elements())
            {
                if (node.Name.LocalName.Equals("Scheme", StringComparison.Ordinal))
                {
                    Scheme = node?.Value ?? string.Empty;
                }
                else if (node.Name.LocalName.Equals("Parameter", StringComparison.Ordinal))
                {
                    Parameter = node?.Value ?? string.Empty;
                }
            }
        }
    }
}
