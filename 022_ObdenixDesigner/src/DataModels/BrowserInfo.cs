using System.Xml;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// A UI package's browser settings; written as the "Browser" element the runtime reads (booleans as "True"/"False").
    /// </summary>
    public class BrowserInfo
    {
        public string UserAgent { get; set; } = "Obdenix";

        public bool AllowAllCertificates { get; set; }

        public bool AllowCrossPlatformUsage { get; set; }

        public string GetUserAgent() => UserAgent;

        public void SetUserAgent(string userAgent) => UserAgent = userAgent;

        public bool GetAllowAllCertificates() => AllowAllCertificates;

        public void SetAllowAllCertificates(bool allowAllCertificates) => AllowAllCertificates = allowAllCertificates;

        public bool GetAllowCrossPlatformUsage() => AllowCrossPlatformUsage;

        public void SetAllowCrossPlatformUsage(bool allowCrossPlatformUsage) => AllowCrossPlatformUsage = allowCrossPlatformUsage;

        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("Browser");
            writer.WriteElementString("UserAgent", UserAgent ?? string.Empty);
            writer.WriteElementString("AllowAllCertificates", AllowAllCertificates ? "True" : "False");
            writer.WriteElementString("AllowCrossPlatformUsage", AllowCrossPlatformUsage ? "True" : "False");
            writer.WriteEndElement();
        }
    }
}
