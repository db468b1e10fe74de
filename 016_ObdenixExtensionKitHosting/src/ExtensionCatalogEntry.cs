/*
 * One extension's catalog record. Each property maps to an attribute of an Extension element,
 * except WrongTargetVersion, which is runtime-only and not serialized.
 */
using System.Xml.Serialization;

namespace Obdenix.ExtensionKit.Hosting
{
    public class ExtensionCatalogEntry
    {
        [XmlAttribute]
        public string ID { get; set; }

        [XmlAttribute]
        public string Version { get; set; }

        [XmlAttribute]
        public string Path { get; set; }

        [XmlAttribute]
        public string Class { get; set; }

        [XmlAttribute]
        public string Parameters { get; set; }

        [XmlIgnore]
        public bool WrongTargetVersion { get; set; }
    }
}
