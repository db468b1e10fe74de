/*
 * Provides a list data source whose rows come from a Resource. The resource is chosen in one of
 * two ways: by an ID that the application's resource manager looks up, or by a resource object
 * built from XML attributes. LoadDataFromXml reads the FileSource and ResourceID attributes. If an
 * ID is present it stores the ID; otherwise it builds a URL, file, network share, OneDrive,
 * SharePoint, Graph or hub resource. It then reads child elements for URL request details and
 * MaxItems. The DataResource getter prefers a stored ID over a built object. Validate reads that
 * getter and rejects a missing resource, a negative MaxItems, and empty or incomplete columns.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Net.Http;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Common;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime
{
    public abstract class ResourceBasedReloadableListElement : ReloadableListElement
    {
        /// <summary>
        /// Set only from the ResourceID attribute. While it is non-empty, the DataResource getter
        /// looks the resource up again on every access whenever the resource manager check passes.
        /// </summary>
        private string _resourceId;
        /// <summary>
        /// Holds a resource built from XML or assigned through the setter. It is returned when no
        /// ID is stored or when the resource manager check fails.
        /// </summary>
        private Resource _internalResource;

        /// <summary>
        /// Must be publicly visible in order to get serialized.
        /// </summary>
        public Resource DataResource
        {
            get
            {
                // The ID wins only when this CheckAccess call succeeds. Otherwise the getter falls
                // back to _internalResource, which loading by ID does not set.
                if (_resourceId.IsNotNullOrEmpty() && RuntimeApplication.Current.CheckAccess(false, RA.ResourceManager))
                {
                    return RuntimeApplication.Current.ResourceManager.GetResourceByID(_resourceId);
                }

                return _internalResource;
            }
            set
            {
                // Assigning clears the ID so that a resource manager lookup cannot shadow the
                // assigned object. LoadDataFromXml sets _resourceId directly, so loading by ID
                // leaves any earlier object in _internalResource.
                _resourceId = null;
                _internalResource = value;
            }
        }

        protected override void Validate()
        {
            // This goes through the getter, so with an ID stored it performs a resource manager
            // lookup, and a lookup returning null fails here. Messages name the type without its
            // suffix, e.g. a type FooListElement is reported as Foo.
            if (DataResource == null)
            {
                throw new InvalidOperationException("No valid Resource found for {0}.".ReplaceWith(GetType().Name.Replace("ListElement", string.Empty)));
            }

            if (MaxItems < 0)
            {
                throw new InvalidOperationException("MaxItems not valid for {0} data source.".ReplaceWith(GetType().Name.Replace("ListElement", string.Empty)));
            }

            if (Columns.Count == 0)
            {
                throw new InvalidOperationException("No columns are defined for {0} data source.".ReplaceWith(GetType().Name.Replace("ListElement", string.Empty)));
            }

            // A column needs both a Name and an ElementName. A single whitespace-only value in
            // either rejects the whole data source.
            if (Columns.Any(c => c.Name.IsNullOrWhiteSpace() || c.ElementName.IsNullOrWhiteSpace()))
            {
                throw new InvalidOperationException("At least one column is not valid for {0} data source.".ReplaceWith(GetType().Name.Replace("ListElement", string.Empty)));
            }
        }

        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            // The TryParse result is ignored. A missing or unrecognised FileSource leaves
            // fileSource at the enum's default value, and the branches below are compared against
            // that value.
            Enum.TryParse(element.AttributeValueOrDefault("FileSource"), out FileSourceType fileSource);
            string resourceId = element.AttributeValueOrDefault("ResourceID", string.Empty);

            // A non-empty ResourceID takes precedence over every FileSource branch, and none of
            // the per-source attributes are read in that case.
            if (!string.IsNullOrEmpty(resourceId))
            {
                _resourceId = resourceId;
            }
            else if (fileSource == FileSourceType.URL)
            {
                string url = element.AttributeValueOrDefault("UrlPath");
                string connectionId = element.AttributeValueOrDefault("ConnectionId");

                DataResource = new UrlResource(url) { ConnectionId = connectionId };
            }
            else if (fileSource == FileSourceType.File)
            {
                string source = element.AttributeValueOrDefault("Source");

                // File access is checked before FileManager is used, and the stored path is
                // converted to a local path before the FileResource is built.
                RuntimeApplication.Current.CheckAccess(RA.FileManager);
                source = RuntimeApplication.Current.FileManager.ConvertToLocalPath(source);

                DataResource = new FileResource(source);
            }
            else if (fileSource == FileSourceType.NetworkShareFileDirect)
            {
                string source = element.AttributeValueOrDefault("Source");
                string connectionId = element.AttributeValueOrDefault("ConnectionId");

                DataResource = new NetworkShareFileDirectResource(source) { ConnectionId = connectionId };
            }
            else if (fileSource == FileSourceType.OneDrive)
            {
                string source = element.AttributeValueOrDefault("Source");
                string connectionId = element.AttributeValueOrDefault("ConnectionId");

                DataResource = new OneDriveResource(source) { ConnectionId = connectionId };
            }
            else if (fileSource == FileSourceType.SharePoint)
            {
                string source = element.AttributeValueOrDefault("Source");
                string connectionId = element.AttributeValueOrDefault("ConnectionId");

                DataResource = new SharePointResource(source) { ConnectionId = connectionId };
            }
            else if (fileSource == FileSourceType.Office365)
            {
                string source = element.AttributeValueOrDefault("Source");
                string connectionId = element.AttributeValueOrDefault("ConnectionId");

                DataResource = new MicrosoftGraphResource(source) { ConnectionId = connectionId };
            }
            else if (fileSource == FileSourceType.Hub)
            {
                string source = element.AttributeValueOrDefault("Source");
                // The 'Source' attribute goes to the constructor, while the 'FullPath' attribute
                // ends up in the resource's Source property.
                string sourceVersion = element.AttributeValueOrDefault("FullPath");    // Attribute is named 'FullPath' because of compatibility reasons.

                DataResource = new HubResource(source) { Source = sourceVersion };
            }

            foreach (XElement childElement in element.Elements())
            {
                // Body, Headers and HttpMethod children apply only when FileSource is URL and the
                // current DataResource is a UrlResource. For any other source these children are
                // ignored.
                if (fileSource == FileSourceType.URL)
                {
                    if (this.DataResource is UrlResource ur)
                    {
                        if (childElement.Name.LocalName.Equals("Body", StringComparison.InvariantCulture))
                        {
                            ur.Body = childElement.Value ?? string.Empty;
                            continue;
                        }

                        if (childElement.Name.LocalName.Equals("Headers", StringComparison.InvariantCulture))
                        {
                            foreach (XElement headerElement in childElement.Elements())
                            {
                                // Each child of Headers becomes one header: its local element name
                                // is the header name and its text is the value.
                                ur.Headers.Add(headerElement.Name.LocalName, headerElement.Value ?? string.Empty);
                            }
                            continue;
                        }

                        if (childElement.Name.LocalName.Equals("HttpMethod", StringComparison.InvariantCulture))
                        {
                            // The HttpMethod constructor throws on empty text, so an empty
                            // HttpMethod element fails the whole load.
                            ur.HttpMethod = new HttpMethod(childElement.Value);
                            continue;
                        }
                    }
                }

                // Reached for every child except the three request elements that the continue
                // statements skip under a URL source.
                if (childElement.Name.LocalName.Equals("MaxItems", StringComparison.Ordinal))
                {
                    // AsInteger is given 100 as its fallback for text it cannot use as a number.
                    MaxItems = (childElement?.Value ?? string.Empty).AsInteger(100);
                }
            }
        }
    }
}
