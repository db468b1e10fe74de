/*
 * Base type for every package resource: it holds the generated ID, the Name and the Path, and
 * derives the file name, folder, resource type and display text from the Path. Subclasses supply
 * the display name and GetStream, and may replace GetSourceValue, the value used to find a
 * resource when no ID matches. The two ToXml forms serve different needs: one writes a ResourceID
 * reference when the resource is known to the package and otherwise calls a fallback, while
 * ToXmlElement writes the full definition. Cloning copies ID, Path and Name, and gives the clone
 * its own copy of the explorer item info.
 */
using Newtonsoft.Json;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("{Path}")]
    public abstract class ResourceInfo : InfoObject
    {
        private string _path;
        private string _name;
        private PackageExplorerItemInfo _packageExplorerItemInfo;

        [JsonIgnore]
        public abstract string VisibleName { get; }

        public abstract Task<Stream> GetStream(CancellationToken cancellationToken = default, ConnectionInfo connection = null);

        public string ID { get; set; }

        [JsonIgnore]
        [Browsable(false)]
        public virtual bool CanCreateImageDirectly => false;

        [Browsable(false)]
        public string ResourceTypeName
        {
            get
            {
                // The runtime class name, for example "HubResourceInfo" for a hub resource.
                return this.GetType().Name;
            }
        }

        [JsonIgnore]
        public virtual string FileName
        {
            get
            {
                // Splits only at '/': "img/icons/logo.png" gives "logo.png", while a path with
                // backslashes comes back whole.
                return Path?.Split('/').Last();
            }
        }

        [JsonIgnore]
        public virtual string VisiblePath
        {
            get
            {
                // "img/icons/logo.png" gives "img\icons" from GetDirectoryName, and the Replace
                // turns it back into "img/icons".
                return System.IO.Path.GetDirectoryName(Path).Replace("\\", "/");
            }
        }

        public virtual string Path
        {
            get
            {
                return _path;
            }

            set
            {
                // Null is stored as an empty string, so Path is never null for the base property.
                SetProperty(value ?? string.Empty, ref _path);
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                SetProperty(value ?? string.Empty, ref _name);
            }
        }

        public PackageExplorerItemInfo PackageExplorerItemInfo
        {
            get => this._packageExplorerItemInfo;
            set => SetProperty(value, ref this._packageExplorerItemInfo);
        }

        [JsonIgnore]
        public virtual string VisibleFullPathName
        {
            get
            {
                return Name;
            }
        }

        [JsonIgnore]
        public virtual ResourceInfoTypes Type
        {
            get
            {
                // Derived from the Path on every read, so changing Path changes the reported type.
                return FileHelper.GetResourceType(Path);
            }
        }

        public ResourceInfo()
        {
            // "R" plus 32 upper-case hex digits from a GUID, 33 characters in all, the same shape
            // IsResourceId tests for.
            ID = "R" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            Path = string.Empty;
            Name = string.Empty;
            this.PackageExplorerItemInfo = new PackageExplorerItemInfo();
        }

        public virtual string GetSourceValue()
        {
            return Path;
        }

        /// <summary>
        /// Unless the context flag IsResourceBasedReloadableListElement is set, the resource is
        /// looked up in the context package, or the project package when there is none, first by ID
        /// and then by source value. "§" is substituted for a null key. If a match with a non-blank
        /// ID is found, only a ResourceID attribute is written. Otherwise fallbackAction writes the
        /// resource inline. With the flag set, this instance's own ID decides.
        /// </summary>
        public void ToXml(XmlTextWriter writer, Action fallbackAction)
        {
            bool x = ObjectContext.Get<bool>("IsResourceBasedReloadableListElement", false);
            ResourceInfo info = null;

            if (!x)
            {
                var package = ObjectContext.Get<PackageInfo>() ?? ObdenixProject.Package;
                info = package.Resources[ID ?? "§"];
                if (info == null)
                {
                    info = package.Resources[GetSourceValue() ?? "§"];
                }
            }
            else
            {
                info = this;
            }

            if (info == null || string.IsNullOrWhiteSpace(info.ID))
            {
                if (fallbackAction != null)
                {
                    fallbackAction();
                }
            }
            else
            {
                writer.WriteAttributeString("ResourceID", info.ID);
            }
        }

        public virtual void ToXml(XmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(this.ID))
            {
                writer.WriteAttributeString("ID", this.ID);
            }

            if (!string.IsNullOrEmpty(this.Name))
            {
                writer.WriteAttributeString("Name", this.Name);
            }
        }

        public virtual void ToXmlElement(XmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(this.ID))
            {
                writer.WriteAttributeString("ID", this.ID);
            }

            if (!string.IsNullOrEmpty(this.Name))
            {
                writer.WriteAttributeString("Name", this.Name);
            }
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<ResourceInfo>(c =>
            {
                c.ID = this.ID;
                c.Path = this.Path;
                c.Name = this.Name;
                // The explorer item info is cloned, so the copy and the original do not share one
                // instance.
                c.PackageExplorerItemInfo = this.PackageExplorerItemInfo?.Clone() as PackageExplorerItemInfo;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            // The Name must pass the data-source name check; the cleaned name it produces is
            // discarded.
            if (!ConvertHelper.ValidateAndCleanDataSourceName(Name, out _))
            {
                messages.AddError(ResourcesHelper.GetValue("_General_TheEnteredNameCannotBeUsed_TheNameMustNotBeEmpty_ConsistOnly"));
            }
        }

        public virtual BitmapImage CreateImage()
        {
            throw new NotSupportedException();
        }

        public static bool IsResourceId(string text)
        {
            // Checks only the shape: "R" followed by anything, 33 characters long; the characters
            // after "R" are not checked to be hex.
            return text.IsNotNullOrWhiteSpace() && text.StartsWith("R") && text.Length == 33;
        }
    }
}
