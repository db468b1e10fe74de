/*
 * Represents an Office 365 file reached through a Microsoft Graph connection. It can be built
 * empty or from an existing cloud resource, whose matching public properties are copied over by
 * reflection. GetStream picks a Graph drive prefix from the form of CloudResourceIndentifier and
 * passes it, with the chosen connection, to MicrosoftGraphHelper. Cloning and XML output extend
 * the base chain with the connection, the data-source type and the Office365 source tag.
 */
using Newtonsoft.Json;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Helpers;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Reflection;

namespace Obdenix.Designer.DataModels
{
    class MicrosoftGraphResourceInfo : CloudResourceInfo
    {
        private MicrosoftGraphDatasourceType _datasourceType;

        [JsonIgnore]
        public override string VisibleName
        {
            get
            {
                return Name + " (Office 365)";
            }
        }

        [JsonIgnore]
        public override string VisibleFullPathName
        {
            get
            {
                return "Office 365 / Resources/" + VisiblePath;
            }
        }

        [JsonIgnore]
        public new MicrosoftGraphConnectionInfo Connection
        {
            // Returns null when the base connection is set but is not a
            // MicrosoftGraphConnectionInfo.
            get => base.Connection as MicrosoftGraphConnectionInfo;
            set => base.Connection = value;
        }

        public MicrosoftGraphDatasourceType DatasourceType
        {
            get
            {
                return _datasourceType;
            }

            set
            {
                // Assigned through SetProperty, like the other settable properties in these
                // classes.
                SetProperty(value, ref _datasourceType);
            }
        }

        public MicrosoftGraphResourceInfo() : base()
        {

        }

        public MicrosoftGraphResourceInfo(CloudResourceInfo resource) : base()
        {
            // A null source leaves a plain, empty instance.
            if (resource != null)
            {
                CopyProperties(resource, this);
            }
        }
        /// <summary>
        /// Copies each public instance property of the source onto a destination property with the
        /// same name and type, but only when the destination property has a setter. Read-only
        /// properties such as VisibleName are skipped. The values are written through the setters,
        /// so any notification logic in them runs. The source's ID is copied too, so it replaces
        /// the ID generated by the ResourceInfo constructor.
        /// </summary>
        private void CopyProperties(object source, object destination)
        {
            // Get all public properties from the source object
            var sourceProperties = source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            // Get all public properties from the destination object
            var destinationProperties = destination.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            // Iterate over source properties and find matching destination properties
            foreach (var sourceProp in sourceProperties)
            {
                // Takes the first destination property that matches both name and type; a property
                // with the same name but another type is not copied.
                var destinationProp = Array.Find(destinationProperties,
                    p => p.Name == sourceProp.Name && p.PropertyType == sourceProp.PropertyType);

                // If a matching destination property is found and it's writable, copy the value
                if (destinationProp != null && destinationProp.CanWrite)
                {
                    var value = sourceProp.GetValue(source);
                    destinationProp.SetValue(destination, value);
                }
            }
        }

        public override void ToXml(XmlTextWriter writer)
        {
            // The fallback runs only when no package entry with an ID is found; it writes the
            // cloud base attributes and then the Office365 source tag.
            ToXml(writer, () =>
            {
                base.ToXml(writer);
                writer.WriteAttributeString("FileSource", FileSourceType.Office365.ToString());
            });
        }

        public override void ToXmlElement(XmlTextWriter writer)
        {
            writer.WriteStartElement("MicrosoftGraphResource");
            base.ToXmlElement(writer);
            writer.WriteEndElement();
        }

        protected override object CloneOverride()
        {
            return new MicrosoftGraphResourceInfo();
        }
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<MicrosoftGraphResourceInfo>(c =>
            {
                // The clone gets the same connection object as this instance, not a copy of it.
                c.Connection = Connection;
                c.DatasourceType = DatasourceType;
            }));
        }

        /// <summary>
        /// A MicrosoftGraphConnectionInfo passed in takes priority over the stored Connection; any
        /// other connection type falls back to the stored one.
        /// </summary>
        public override async Task<Stream> GetStream(CancellationToken cancellationToken, ConnectionInfo connection = null)
        {
            var pathSplit = CloudResourceIndentifier.Split(':');
            var graphConnection = connection as MicrosoftGraphConnectionInfo ?? Connection;

            Stream stream = null;

            // Takes the last '/' segment and splits it at dots, to test whether the identifier
            // ends in a file name with an extension.
            var infoPathSplitLast = CloudResourceIndentifier.Split('/').Last().Split('.');

            // "reports/q1.xlsx" ends in ["q1","xlsx"], so the whole identifier is used with no
            // drive prefix. ".gitignore" gives an empty first part and "readme" has only one part,
            // so neither takes this branch.
            if (infoPathSplitLast.Length >= 2 && infoPathSplitLast[0].Length > 0 && infoPathSplitLast[1].Length > 0)
            {
                stream = await new MicrosoftGraphHelper().GetResourceContentStream(graphConnection, CloudResourceIndentifier, String.Empty, cancellationToken).ConfigureAwait(false);
            }
            else if (pathSplit.Length == 2)
            {
                stream = await new MicrosoftGraphHelper().GetResourceContentStream(graphConnection, pathSplit[0], $"drives/{pathSplit[1]}", cancellationToken).ConfigureAwait(false);
            }
            else
            {
                // Any other form is resolved against the signed-in user's own drive, "me/drive".
                stream = await new MicrosoftGraphHelper().GetResourceContentStream(graphConnection, CloudResourceIndentifier, "me/drive", cancellationToken).ConfigureAwait(false);
            }
            return stream;
        }
    }
}
