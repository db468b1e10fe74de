using Obdenix.Common;

using System;
using System.Xml.Linq;


namespace Obdenix.Runtime
{
    /// <summary>
    /// Defines all predefined information about the obdenix page.
    /// </summary>
    internal sealed class Manifest
    {
        /// <summary>
        /// Gets or sets the ID of the obdenix page.
        /// </summary>
        public string ID { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the minimum required runtime version.
        /// </summary>
        public string RequiredRuntimeVersion { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the created version of the designer.
        /// </summary>
        public string CreatedDesignerVersion { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the version of the obdenix page.
        /// </summary>
        public string Version { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the relative path to the xml definition of the obdenix page.
        /// </summary>
        public string Definition { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the title of the obdenix page.
        /// </summary>
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the description of the obdenix page.
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the desired screen resolution of the obdenix page.
        /// </summary>
        public string Resolution { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the the license as define in the page's manifest.
        /// </summary>
        public License License { get; set; }



        /// <summary>
        /// Null or whitespace input throws before parsing, and malformed XML throws from
        /// XElement.Parse.
        /// </summary>
        public static Manifest FromXml(string xml)
        {
            return Manifest.FromXml(XElement.Parse(xml.GetOrThrowIfNullOrWhiteSpace("xml")));
        }

        public static Manifest FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("Manifest");

            var manifest = new Manifest();

            foreach (var subelement in element.Elements())
            {
                if (subelement.Name.LocalName.Equals("ID", StringComparison.InvariantCulture))
                {
                    // Value is never null for an existing element, so an empty ID element yields
                    // an empty ID and no GUID is generated.
                    manifest.ID = subelement.Value ?? Guid.NewGuid().ToString();
                }
                else if (subelement.Name.LocalName.Equals("RequiredRuntimeVersion", StringComparison.InvariantCulture))
                {
                    manifest.RequiredRuntimeVersion = subelement.Value ?? string.Empty;
                }
                else if (subelement.Name.LocalName.Equals("CreatedDesignerVersion", StringComparison.InvariantCulture))
                {
                    manifest.CreatedDesignerVersion = subelement.Value ?? string.Empty;
                }
                else if (subelement.Name.LocalName.Equals("Version", StringComparison.InvariantCulture))
                {
                    manifest.Version = subelement.Value ?? string.Empty;
                }
                else if (subelement.Name.LocalName.Equals("LicenseKey", StringComparison.InvariantCulture))
                {
                    // The license applies only if the decrypted text starts with the ID followed
                    // by ':' and a number, so ID must come before LicenseKey in the XML.
                    var data = CryptoBase.DecryptText(subelement.Value);
                    // When the check fails, License keeps its default value and no error is
                    // raised.
                    if (data.Split(':')[0].Equals(manifest.ID) && data.Split(':').Length > 1 && int.TryParse(data.Split(':')[1], out int key))
                        manifest.License = (License)key;
                }
                else if (subelement.Name.LocalName.Equals("Definition", StringComparison.InvariantCulture))
                {
                    manifest.Definition = subelement.Value ?? string.Empty;
                }
                else if (subelement.Name.LocalName.Equals("Title", StringComparison.InvariantCulture))
                {
                    manifest.Title = subelement.Value ?? string.Empty;
                }
                else if (subelement.Name.LocalName.Equals("Description", StringComparison.InvariantCulture))
                {
                    manifest.Description = subelement.Value ?? string.Empty;
                }
                else if (subelement.Name.LocalName.Equals("Resolution", StringComparison.InvariantCulture))
                {
                    manifest.Resolution = subelement.Value ?? string.Empty;
                }
            }

            return manifest;
        }
    }
}
