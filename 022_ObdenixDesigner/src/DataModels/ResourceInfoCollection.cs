/*
 * Holds a package's resources and answers lookups by ID, by path prefix, by file name and by
 * source value. The string indexer matches GetSourceValue, so the layered lookups try the ID
 * first, then the Path, then the source value. ToXml first reconciles old-style resources from the
 * context package, then writes each resource element once per ID, skipping Lua scripts. Replace
 * keeps the old item's ID and Name on its replacement, so ID-based references still resolve.
 */
using Obdenix.Designer.Helpers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using System.Xml;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
    public class ResourceInfoCollection : InfoObjectCollection<ResourceInfo>
    {
        /// <summary>
        /// Finds resource by source value (e.g. URL)
        /// </summary>
        public new ResourceInfo this[string path]
        {
            get
            {
                // Compares against each resource's GetSourceValue, which for file-direct resources
                // is the FilePath and by default is the Path.
                return GetByStringSelector(path, r => r.GetSourceValue());
            }
        }

        protected override object CloneOverride()
        {
            var res = new ResourceInfoCollection();
            foreach (ResourceInfo resource in this)
            {
                // Each resource is cloned, so the new collection shares no items with this one.
                res.Add(resource.Clone() as ResourceInfo);
            }
            return res;
        }

        public IEnumerable<ResourceInfo> GetListByPath(string path)
        {
            // Both the given form and the form with '/' turned into '\' are tried, so "img/"
            // matches "img/a.png" and "img\a.png". The results come one at a time as the caller
            // enumerates them.
            var unixPath = path.Replace('/', '\\');

            foreach (ResourceInfo resource in this)
            {
                if (resource.Path.StartsWith(path) || resource.Path.StartsWith(unixPath))
                {
                    yield return resource;
                }
            }
        }

        public IEnumerable<T> GetListByPath<T>(string path) where T : ResourceInfo
        {
            foreach (ResourceInfo resource in GetListByPath(path))
            {
                // An exact type test, so subclasses of T are left out; asking for
                // CloudResourceInfo does not return MicrosoftGraphResourceInfo items.
                if (resource.GetType() == typeof(T))
                {
                    yield return resource as T;
                }

            }
        }

        public IEnumerable<ResourceInfo> GetListByPath(string path, Func<ResourceInfo, bool> predicate)
        {
            foreach (ResourceInfo resource in GetListByPath(path))
            {
                // A null predicate yields nothing.
                if (predicate?.Invoke(resource) ?? false)
                {
                    yield return resource;
                }
            }
        }

        public IEnumerable<T> GetListByPath<T>(string path, Func<ResourceInfo, bool> predicate) where T : ResourceInfo
        {
            foreach (T resource in GetListByPath<T>(path))
            {
                if (predicate?.Invoke(resource) ?? false)
                {
                    yield return resource;
                }
            }
        }

        public ResourceInfo GetById(string resourceId)
        {
            // Blank IDs return null instead of matching resources with empty IDs.
            if (!string.IsNullOrWhiteSpace(resourceId))
            {
                return this.FirstOrDefault(r => r.ID == resourceId);
            }
            return null;
        }

        public ResourceInfo GetByIdOrPathOrSourceValue(ResourceInfo resource)
        {
            var fromCollection = GetById(resource.ID);
            if (fromCollection == null)
            {
                var path = resource.Path;
                // An empty Path is skipped here so it cannot match other resources whose Path is
                // also empty.
                if (!string.IsNullOrEmpty(path))
                {
                    fromCollection = this.FirstOrDefault(r => r.Path == path);
                }

                if (fromCollection == null)
                {
                    fromCollection = this[resource.GetSourceValue()];
                }
            }
            return fromCollection;
        }

        public ResourceInfo GetByIdOrPathOrSourceValue(string data)
        {
            var fromCollection = GetById(data);
            if (fromCollection == null)
            {
                // Unlike the overload above, this one compares the Path even when data is empty.
                fromCollection = this.FirstOrDefault(r => r.Path == data);
            }

            if (fromCollection == null)
            {
                fromCollection = this[data];
            }
            return fromCollection;
        }

        public string GetResourceFilename(ResourceInfo resource)
        {
            switch (resource)
            {
                // This case must stay before the CloudResourceInfo case, because
                // MicrosoftGraphResourceInfo derives from it and would otherwise take its
                // FileName.
                case MicrosoftGraphResourceInfo m:
                    return Path.GetFileName(m.CloudResourceIndentifier);
                case FileResourceInfo _:
                case CloudResourceInfo _:
                case NetworkShareFileDirectResourceInfo _:
                    return resource.FileName;
                case HubResourceInfo h:
                    return Path.GetFileName(h.FullPath);
            }

            // Other types fall back to Name; a null resource matches no case and returns null.
            return resource?.Name;
        }

        public ResourceInfo GetByResourcePathAndFilename(ResourceInfo resource, string fileName)
        {
            if (resource == null || fileName.IsNullOrWhiteSpace())
            {
                return null;
            }

            // URL resources have no folder to share, so they are matched by Name, ignoring case,
            // among resources of the same type.
            if (resource is UrlResourceInfo)
            {
                return this.FirstOrDefault(r => r.Type == resource.Type && string.Equals(r.Name, fileName, StringComparison.OrdinalIgnoreCase));
            }

            var folderPath = resource.Path ?? string.Empty;
            var i = folderPath.LastIndexOf('/');
            // For Path "img/icons/a.png" and fileName "b.png", i is 9, so the target becomes
            // "img/icons/b.png". A Path with no '/' gives just "b.png".
            var path = i < 0 ? string.Empty : folderPath.Substring(0, i + 1);
            var targetPath = path + fileName;

            // Only a resource of the same Type matches, with the path compared ignoring case.
            return this.FirstOrDefault(r => r.Type == resource.Type && string.Equals(r.Path, targetPath, StringComparison.OrdinalIgnoreCase));
        }

        public ResourceInfo GetByFileName(string fileName)
        {
            // Compares exactly, case included, and returns the first match.
            return this.FirstOrDefault(r => r.FileName == fileName);
        }

        public ResourceInfo GetByFileName(string path, string fileName)
        {
            return GetListByPath(path).FirstOrDefault(r => r.FileName == fileName);
        }

        public void ToXml(XmlTextWriter writer)
        {
            // Runs before the Count check, because AdjustResource can add resources and so make an
            // empty collection non-empty.
            foreach (var entry in PackageHelper.GetSpecialOldStyleResources(ObjectContext.Get<PackageInfo>()))
            {
                AdjustResource(entry.Item1, entry.Item2);
            }
            if (this.Count > 0)
            {
                writer.WriteStartElement("Resources");
                var ids = new List<string>();
                foreach (var resource in this)
                {
                    // Only the first resource with a given ID is written; resources with blank IDs
                    // are never treated as duplicates.
                    if (resource.ID.IsNotNullOrWhiteSpace())
                    {
                        if (ids.Contains(resource.ID))
                        {
                            continue;
                        }
                        ids.Add(resource.ID);
                    }

                    // Resources whose Path ends in ".lua", in any case, are left out of the
                    // element.
                    if (!(resource.Path?.EndsWith(".lua", StringComparison.OrdinalIgnoreCase) ?? false))
                    {
                        resource.ToXmlElement(writer);
                    }
                }
                writer.WriteEndElement();
            }
        }

        public override ResourceInfo Replace(ResourceInfo currentItem, ResourceInfo newItem)
        {
            var currentID = currentItem.ID;
            var currentName = currentItem.Name;
            var result = base.Replace(currentItem, newItem);
            // The replacement takes over the old ID and Name, so ResourceID attributes written by
            // ResourceInfo.ToXml still point to it.
            newItem.ID = currentID;
            newItem.Name = currentName;
            return result;
        }
        /// <summary>
        /// Matches the given resource against the collection by ID, then by source value, through
        /// the source-value indexer. On a match with a non-blank ID, that ID is copied onto the
        /// given resource. Otherwise the resource is added, and it is also recorded in the context
        /// list "ResourcesTemporarilyAdded" when that list exists.
        /// </summary>
        private void AdjustResource(ResourceInfo associatedResource, string reloadInterval)
        {
            var resourcesTemporarilyAdded = ObjectContext.Get<List<ResourceInfo>>("ResourcesTemporarilyAdded");

            if (associatedResource != null)
            {
                var el = this[associatedResource.ID ?? "§"];
                if (el == null)
                {
                    el = this[associatedResource.GetSourceValue() ?? "§"];
                }

                if (el != null && el.ID.IsNotNullOrWhiteSpace())
                {
                    associatedResource.ID = el.ID;
                }
                else
                {
                    Add(associatedResource);
                    resourcesTemporarilyAdded?.Add(associatedResource);
                }
            }
        }
    }
}
