using Obdenix.Common;
using Obdenix.Common.Logging;

using System;
using System.Xml;
using System.Xml.Linq;


namespace Obdenix.Runtime
{
    /// <summary>
    /// Defines information about a obdenix.
    /// </summary>
    internal class ObdenixDescription
    {
        /// <summary>
        /// Gets or sets the ID of the obdenix.
        /// </summary>
        public string ID { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the version of the obdenix.
        /// </summary>
        public string Version { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the file path of the definition of the obdenix.
        /// </summary>
        public string Definition { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the title of the obdenix.
        /// </summary>
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the description of the obdenix.
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the upload time of the obdenix.
        /// </summary>
        public string UploadTime { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the minimum required runtime version.
        /// </summary>
        public string RequiredRuntimeVersion { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the created version of the designer.
        /// </summary>
        public string CreatedDesignerVersion { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the preferred resolution of the obdenix.
        /// </summary>
        public string Resolution { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the license type.
        /// </summary>
        public License License { get; set; }


        /// <summary>
        /// XML format errors give null silently, and other errors are logged and also give null, so
        /// callers must handle null.
        /// </summary>
        public static ObdenixDescription FromManifest(XElement element)
        {
            Manifest manifest = null;
            try
            {
                manifest = Manifest.FromXml(element);
            }
            catch (XmlException)
            {
                // ignore format errors
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return ObdenixDescription.FromManifest(manifest);
        }

        /// <summary>
        /// Every string is coalesced to empty, so a non-null result never carries null text.
        /// </summary>
        public static ObdenixDescription FromManifest(Manifest manifest)
        {
            if (manifest == null) return null;

            return new ObdenixDescription
            {
                ID = manifest.ID ?? string.Empty,
                Version = manifest.Version ?? string.Empty,
                Definition = manifest.Definition ?? string.Empty,
                Title = manifest.Title ?? string.Empty,
                Description = manifest.Description ?? string.Empty,
                RequiredRuntimeVersion = manifest.RequiredRuntimeVersion ?? string.Empty,
                CreatedDesignerVersion = manifest.CreatedDesignerVersion ?? string.Empty,
                Resolution = manifest.Resolution ?? string.Empty,
                License = manifest.License,
            };
        }


        /// <summary>
        /// Only an entry whose ID matches exactly supplies UploadTime; with duplicates, the last
        /// match wins.
        /// </summary>
        public void ReadConfigInfo(XElement obdenixsElement)
        {
            if (obdenixsElement == null) return;

            string id;

            foreach (var element in obdenixsElement.Elements())
            {
                // Entries without an ID, or with a blank ID, are skipped.
                if (element.TryGetAttributeValueIfNotEmptyOrWhiteSpace("ID", out id) && id.Equals(ID, StringComparison.InvariantCulture))
                {
                    foreach (var subelement in element.Elements())
                    {
                        if (subelement.Name.LocalName.Equals("UploadTime", StringComparison.InvariantCulture))
                        {
                            UploadTime = subelement.Value ?? string.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes only the ID and UploadTime, the fields that ReadConfigInfo reads back.
        /// </summary>
        public XElement ToXml()
        {
            return new XElement("Obdenix",
                                new XAttribute("ID", ID ?? string.Empty),
                                new XElement("UploadTime", UploadTime ?? string.Empty)
                   );
        }
    }
}
