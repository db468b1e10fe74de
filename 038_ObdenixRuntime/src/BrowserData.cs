using Obdenix.Common.Logging;

using System;
using System.Xml.Linq;


namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents a collection of settings for a browser component.
    /// </summary>
    internal sealed class BrowserData
    {
        /// <summary>
        /// Gets or sets the user agent which is used for HTTP connections.
        /// </summary>
        public string UserAgent { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether the SSL and HTTPS connections are allowed independent of valid certificates.
        /// </summary>
        public bool AllowAllCertificates { get; set; }

        /// <summary>
        /// When true, the browser is not limited to the current platform; only the exact text
        /// "True" in the XML sets it.
        /// </summary>
        public bool AllowCrossPlatformUsage { get; set; }


        /// <summary>
        /// Defaults apply to any setting whose element is absent from the XML, so a bare Browser
        /// element still gives a usable user agent.
        /// </summary>
        public BrowserData()
        {
            UserAgent = "Obdenix";
            AllowAllCertificates = false;
            AllowCrossPlatformUsage = false;
        }


        /// <summary>
        /// Unknown child elements are ignored, and a repeated element overwrites the earlier value.
        /// </summary>
        public static BrowserData FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("Browser");

            var data = new BrowserData();

            foreach (var subelement in element.Elements())
            {
                if (subelement.Name.LocalName.Equals("UserAgent", StringComparison.Ordinal))
                {
                    data.UserAgent = subelement.Value;
                }
                else if (subelement.Name.LocalName.Equals(value: "AllowAllCertificates", StringComparison.Ordinal))
                {
                    // Comparison is ordinal, so "true" or "TRUE" leave the value false.
                    data.AllowAllCertificates = subelement.Value == "True"; // only "True" means a boolean true value
                }
                else if (subelement.Name.LocalName.Equals(value: "AllowCrossPlatformUsage", StringComparison.Ordinal))
                {
                    data.AllowCrossPlatformUsage = subelement.Value == "True"; // only "True" means a boolean true value
                }
            }

            return data;
        }
    }
}
