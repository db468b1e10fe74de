/*
 * The ExtensionCatalog root element in the new namespace, holding an Extensions list of Extension
 * elements.
 */
using System.Xml.Serialization;

namespace Obdenix.ExtensionKit.Hosting
{
    [XmlRoot(Namespace = ExtensionCatalog.NewExtensionNamespace, ElementName = "ExtensionCatalog")]
    public class ExtensionCatalogXmlRoot
    {
        [XmlArrayItem(ElementName = "Extension")]
        public ExtensionCatalogEntry[] Extensions { get; set; }
    }
}
