/*
 * Holds a package's manifest metadata and converts it to and from a Manifest XML element. The
 * constructor fills every field with defaults. FromXml then overwrites only what the XML contains,
 * runs Validate, and throws if the result is invalid. ToXml reads the current PackageInfo from
 * ObjectContext to decide whether to write the UI-only Resolution and Theme elements. The
 * clear-text Key is excluded from JSON and XML; its setter keeps HashedKey in step, and HashedKey
 * is what gets serialized.
 */
using Obdenix.Common.Core.Versioning;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Versioning;
using Obdenix.Designer.Helpers;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Versioning = Obdenix.Designer.Core.Versioning;

namespace Obdenix.Designer.DataModels
{
    public class ManifestInfo : InfoObject
    {
        private string _id;
        private string _createdDesignerVersion;
        private string _version;
        private string _licenseKey;
        private string _definition;
        private string _title;
        private string _description;
        private string _resolution;
        private ThemeInfo _theme;
        private string _key;

        public string ID
        {
            get { return _id; }

            // A blank value is replaced with a fresh GUID string, so this setter never leaves the
            // ID empty; an empty ID element in XML therefore still produces a usable ID.
            set { SetProperty(value.IsNullOrWhiteSpace() ? Guid.NewGuid().ToString() : value, ref _id); }
        }

        public string CreatedDesignerVersion
        {
            get { return _createdDesignerVersion; }

            set { SetProperty(value, ref _createdDesignerVersion); }
        }

        public string Version
        {
            get { return _version; }

            set { SetProperty(value, ref _version); }
        }

        public string LicenseKey
        {
            get { return _licenseKey; }

            set { SetProperty(value, ref _licenseKey); }
        }

        public string Definition
        {
            get { return _definition; }

            set { SetProperty(value, ref _definition); }
        }

        public string Title
        {
            get { return _title; }

            set { SetProperty(value, ref _title); }
        }

        public string Description
        {
            get { return _description; }

            // A null description is stored as "Obdenix.xml", while an empty string is kept as it
            // is.
            set { SetProperty(value ?? "Obdenix.xml", ref _description); }
        }

        public string Resolution
        {
            get { return _resolution; }

            set { SetProperty(value, ref _resolution); }
        }

        public ThemeInfo Theme
        {
            get { return _theme; }

            set { SetProperty(value, ref _theme); }
        }

        /// <summary>
        /// Key itself is left out of JSON; only the salted hash derived from it in the setter is
        /// kept.
        /// </summary>
        [JsonIgnore()]
        public string Key
        {
            get { return _key; }

            set
            {
                // The hash is computed before the key is stored, so HashedKey is refreshed even
                // when SetProperty sees no change; a null or empty key clears HashedKey.
                if (!string.IsNullOrEmpty(value))
                    HashedKey = CryptoHelper.CreateBase64SaltedPasswordHash(value);
                else
                    HashedKey = string.Empty;

                SetProperty(value, ref _key);
            }
        }

        /// <summary>
        /// FromXml and CloneOverride set this directly without going through Key, so after loading
        /// or cloning, Key stays empty while HashedKey holds the stored hash.
        /// </summary>
        public string HashedKey { get; set; }

        /// <summary>
        /// Gets or sets the oldest Designer version that may open the package; a package opened
        /// from a hub file takes it over from the hub entry.
        /// </summary>
        [JsonIgnore]
        public ProductVersion MinimumDesignerVersion { get; set; }

        /// <summary>
        /// Gets or sets the hub asset group the package was downloaded from.
        /// </summary>
        [JsonIgnore]
        public string AssetGroup { get; set; }

        /// <summary>
        /// Gets or sets the hub assets the package is built from.
        /// </summary>
        [JsonIgnore]
        public System.Collections.Generic.List<AssetManifestInfo> Assets { get; set; }

        /// <summary>
        /// Builds a manifest from defaults (a new GUID, the running designer version, version
        /// "1.0", definition "Obdenix.xml"); FromXml starts from these values and overwrites them.
        /// </summary>
        public ManifestInfo()
        {
            ID = Guid.NewGuid().ToString();
            CreatedDesignerVersion = Versioning.CurrentVersion.Version.ToString();
            Version = "1.0";
            Definition = "Obdenix.xml";
            Title = "Obdenix";
            Description = "My Obdenix is great.";
            Resolution = "1920x1080";
            Theme = new ThemeInfo(null);
            _key = string.Empty;
            HashedKey = string.Empty;

            // Called last, after all defaults and the direct field writes, so the new object
            // starts out unchanged instead of appearing edited.
            SetUnchanged();
        }

        /// <summary>
        /// HashedKey is assigned directly rather than through Key, so the hash carries over without
        /// being hashed again and the clone's Key stays empty.
        /// </summary>
        protected override object CloneOverride()
        {
            return new ManifestInfo()
            {
                ID = ID,
                CreatedDesignerVersion = CreatedDesignerVersion,
                Version = Version,
                Definition = Definition,
                Title = Title,
                Description = Description,
                Resolution = Resolution,
                HashedKey = HashedKey,
            };
        }

        /// <summary>
        /// Runs the full check into a throwaway collection and returns true only when no error was
        /// added.
        /// </summary>
        public bool Validate()
        {
            var messages = new ValidationResultCollection();
            Validate(messages);
            return messages.Count == 0;
        }

        /// <summary>
        /// Checks four fields and adds one error per failing field without stopping at the first;
        /// Title, Description, Resolution and Theme are not checked.
        /// </summary>
        public override void Validate(ValidationResultCollection messages)
        {
            Guid guid;
            if (ID.IsNullOrEmpty() || !Guid.TryParse(ID, out guid))
            {
                messages.AddError(ResourcesHelper.GetValue("ManifestInfo_IDIsNotValidForManifest_"));
            }

            ProductVersion productVersion;
            if (CreatedDesignerVersion.IsNullOrEmpty() || !ProductVersion.TryParse(CreatedDesignerVersion, out productVersion))
            {
                messages.AddError(ResourcesHelper.GetValue("ManifestInfo_CreatedDesignerVersionIsNotValidForManifest_"));
            }

            System.Version version;
            // System.Version needs two to four dot-separated numbers, so "1.0" passes while "1" or
            // "1.0-beta" adds an error.
            if (Version.IsNullOrEmpty() || !System.Version.TryParse(Version, out version))
            {
                messages.AddError(ResourcesHelper.GetValue("ManifestInfo_VersionIsNotValidForManifest_"));
            }

            if (Definition.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue("ManifestInfo_DefinitionIsNotValidForManifest_"));
            }
        }

        /// <summary>
        /// Returns the manifest as an indented XML string, read from the StringWriter inside the
        /// using block after the element has been written.
        /// </summary>
        public string ToXml()
        {
            var stringWriter = new StringWriter();
            using (var xw = new XmlTextWriter(stringWriter))
            {
                xw.Formatting = System.Xml.Formatting.Indented;
                this.ToXml(xw);
                return stringWriter.ToString();
            }
        }

        public void ToXml(XmlTextWriter writer)
        {
            // The package type comes from the ambient ObjectContext rather than a parameter; when
            // no PackageInfo is found there, the manifest is treated as a UI package.
            PackageInfo current = ObjectContext.Get<PackageInfo>();
            PackageInfoTypes packageInfoTypes;

            if (current == null)
                packageInfoTypes = PackageInfoTypes.UI;
            else
                packageInfoTypes = current.Type;

            writer.WriteStartElement("Manifest", "http://schemas.vendor.example/pbmx/2015/manifest");
            writer.WriteElementString("ID", this.ID);
            // Writes the running designer's version rather than the stored CreatedDesignerVersion,
            // so a saved manifest records the version that wrote it.
            writer.WriteElementString("CreatedDesignerVersion", Versioning.CurrentVersion.Version.ToString());
            writer.WriteElementString("Version", this.Version);
            writer.WriteElementString("LicenseKey", this.LicenseKey);
            writer.WriteElementString("Definition", this.Definition);
            writer.WriteElementString("Title", this.Title);
            writer.WriteElementString("Description", this.Description);
            // Only UI packages get Resolution and Theme; for other types they are left out, and
            // FromXml then keeps the constructor defaults for them.
            if (packageInfoTypes == PackageInfoTypes.UI)
            {
                writer.WriteElementString("Resolution", this.Resolution);
                // WriteElementString writes the theme's XML string as escaped text content of the
                // Theme element, not as nested child elements.
                writer.WriteElementString("Theme", this.Theme.ToXml());
            }

            // Only the hash is written; the clear-text Key never reaches the XML.
            writer.WriteElementString("HashedKey", this.HashedKey);

            writer.WriteEndElement();
        }

        public static ManifestInfo FromXml(string xml)
        {
            // Rejects a null or blank string before parsing, then hands the parsed element to the
            // element overload.
            return ManifestInfo.FromXml(XElement.Parse(xml.GetOrThrowIfNullOrWhiteSpace("xml")));
        }

        public static ManifestInfo FromXml(XElement element)
        {
            // An element that is not a valid Manifest is rejected before any child is read.
            element.ThrowIfNameAndTypeIsNotValid("Manifest");
            // Starting from a default instance means any element missing from the XML keeps its
            // constructor default; for example, a non-UI manifest without Resolution gets
            // "1920x1080".
            ManifestInfo manifestInfo = new ManifestInfo();
            // Children are matched by local name only, so their namespace is not checked; unknown
            // children are skipped, and a repeated child overwrites the earlier value.
            foreach (XElement element1 in element.Elements())
            {
                if (element1.Name.LocalName.Equals("ID", StringComparison.InvariantCulture))
                {
                    manifestInfo.ID = element1.Value;
                }
                else if (element1.Name.LocalName.Equals("CreatedDesignerVersion", StringComparison.InvariantCulture))
                {
                    manifestInfo.CreatedDesignerVersion = element1.Value;
                }
                else if (element1.Name.LocalName.Equals("Version", StringComparison.InvariantCulture))
                {
                    manifestInfo.Version = element1.Value;
                }
                else if (element1.Name.LocalName.Equals("LicenseKey", StringComparison.InvariantCulture))
                {
                    manifestInfo.LicenseKey = element1.Value;
                }
                else if (element1.Name.LocalName.Equals("Definition", StringComparison.InvariantCulture))
                {
                    manifestInfo.Definition = element1.Value;
                }
                else if (element1.Name.LocalName.Equals("Title", StringComparison.InvariantCulture))
                {
                    manifestInfo.Title = element1.Value;
                }
                else if (element1.Name.LocalName.Equals("Description", StringComparison.InvariantCulture))
                {
                    manifestInfo.Description = element1.Value;
                }
                else if (element1.Name.LocalName.Equals("Resolution", StringComparison.InvariantCulture))
                {
                    manifestInfo.Resolution = element1.Value;
                }
                else if (element1.Name.LocalName.Equals("Theme", StringComparison.InvariantCulture))
                {
                    manifestInfo.Theme = ThemeInfo.FromXml(element1);
                }
                else if (element1.Name.LocalName.Equals("HashedKey", StringComparison.InvariantCulture))
                {
                    // Assigned directly to HashedKey so the stored hash is not hashed a second
                    // time through Key.
                    manifestInfo.HashedKey = element1.Value;
                }
            }
            // Validation runs only after all children are read; for example, an ID of "abc" fails
            // Guid.TryParse and the whole load throws XmlException.
            if (!manifestInfo.Validate())
                throw new XmlException("The manifest file is not defined correctly.");
            return manifestInfo;
        }
    }
}
