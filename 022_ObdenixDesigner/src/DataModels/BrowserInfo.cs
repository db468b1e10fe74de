using System.Xml;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// A UI package's browser settings; written as the "Browser" element the runtime reads (booleans as "True"/"False").
    /// </summary>
    public class BrowserInfo : InfoObject
    {
        private string _userAgent = "Obdenix";
        private bool _allowAllCertificates;
        private bool _allowCrossPlatformUsage;

        public string UserAgent
        {
            get => _userAgent;
            set => SetProperty(value, ref _userAgent, nameof(UserAgent));
        }

        public bool AllowAllCertificates
        {
            get => _allowAllCertificates;
            set => SetProperty(value, ref _allowAllCertificates, nameof(AllowAllCertificates));
        }

        public bool AllowCrossPlatformUsage
        {
            get => _allowCrossPlatformUsage;
            set => SetProperty(value, ref _allowCrossPlatformUsage, nameof(AllowCrossPlatformUsage));
        }

        protected override object CloneOverride() => new BrowserInfo();

        protected override object CloneProperties(object clone)
        {
            if (clone is BrowserInfo browser)
            {
                browser._userAgent = _userAgent;
                browser._allowAllCertificates = _allowAllCertificates;
                browser._allowCrossPlatformUsage = _allowCrossPlatformUsage;
            }

            return base.CloneProperties(clone);
        }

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
