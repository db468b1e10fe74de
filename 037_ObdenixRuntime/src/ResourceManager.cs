/*
 * Keeps resources by ID and the items subscribed to each one. Registering the first item for a
 * resource runs its Setup, which starts loading. Each load then calls
 * TriggerCallbacksForResourceUpdate, which decides per item whether to push the update.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;

namespace Obdenix.Runtime
{
    public class ResourceManager : IResourceManager
    {
        /// <summary>
        /// Resource ID mapped to its subscribed items and their options; the inner Dictionary is a
        /// plain, non-concurrent collection.
        /// </summary>
        private readonly ConcurrentDictionary<string, Dictionary<IResourceItem, ResourceCallbackOptions>> _itemMap;
        private readonly ConcurrentDictionary<string, Resource> _resxMap;


        public ResourceManager()
        {
            _resxMap = new ConcurrentDictionary<string, Resource>();
            _itemMap = new ConcurrentDictionary<string, Dictionary<IResourceItem, ResourceCallbackOptions>>();
        }

        public IEnumerable<Resource> Resources => _resxMap?.Values;

        /// <summary>
        /// If the ID already exists, TryAdd keeps the existing entry.
        /// </summary>
        public void AddResource(Resource resource)
        {
            if (resource != null && resource.ID.IsNotNullOrWhiteSpace())
            {
                resource.SetResourceManager(this);
                _resxMap.TryAdd(resource.ID, resource);
            }
        }

        /// <summary>
        /// Removes the resource only while no item is registered for it.
        /// </summary>
        public void RemoveResourceIfUnused(string resourceID)
        {
            if (!_itemMap.ContainsKey(resourceID))
            {
                RemoveResource(resourceID);
            }
        }

        public void RemoveResource(string resourceID)
        {
            // The resource is cleaned up and detached from this manager before it is removed from
            // both maps.
            if (resourceID.IsNotNullOrWhiteSpace() && _resxMap.TryGetValue(resourceID, out var resx))
            {
                resx.Cleanup();
                resx.SetResourceManager(null);
                _resxMap.TryRemove(resourceID, out _);
                _itemMap.TryRemove(resourceID, out _);
            }
        }

        public Resource GetResourceByID(string resourceID)
        {
            if (resourceID.IsNotNullOrWhiteSpace() && _resxMap.TryGetValue(resourceID, out var resx))
            {
                return resx;
            }

            return null;
        }

        /// <summary>
        /// First an exact, case-sensitive match on Source. Then a fallback: a resource whose Name
        /// equals the file name, ignoring case, and whose Source is in the same directory. For
        /// example, "C:\data\a.csv" matches Name "A.CSV" with Source "C:\data\x.csv".
        /// </summary>
        public Resource GetResourceBySource(string source, bool tryResourceNameIfFailing = true)
        {
			Resource resx = null;

			if (source.IsNotNullOrWhiteSpace()) 
				resx = _resxMap.Values.FirstOrDefault(r => r.Source == source);
			
			if (resx == null && tryResourceNameIfFailing)
            {
				string name = System.IO.Path.GetFileName(source);
				resx = _resxMap.Values.FirstOrDefault(r =>
				{
					if (r.Name != null && r.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
					{
						string path_1 = System.IO.Path.GetDirectoryName(source);
						string path_2 = System.IO.Path.GetDirectoryName(r.Source);
						return path_1.Equals(path_2, StringComparison.InvariantCultureIgnoreCase);
					}
					else
					{
						return false;
					}
				});
			}
			return resx;
        }

        /// <summary>
        /// URL resources are matched by Name and exact type. All others are matched by swapping the
        /// file name in the given resource's Source.
        /// </summary>
        public Resource GetByResourcePathAndFilename(Resource resource, string fileName)
        {
            if (resource is UrlResource)
            {
                return _resxMap.Values.FirstOrDefault(r => 
                                        r.Name.Equals(fileName, StringComparison.OrdinalIgnoreCase) 
                                        && r.GetType() == resource.GetType());
            }

            var source = ReplaceFileName(resource.Source, fileName);
            return GetResourceBySource(source);
        }

        /// <summary>
        /// For example, ("C:/x/a.txt", "b.txt") gives "C:/x/b.txt". A new name containing a
        /// separator is returned as is. A path without a separator gives null.
        /// </summary>
        public static string ReplaceFileName(string path, string newFileName)
        {
            if (string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(newFileName))
                return null;

            if (newFileName.Contains('/') || newFileName.Contains('\\'))
                return newFileName; // := absolute path

            int idx = Math.Max(path.LastIndexOf('/'), path.LastIndexOf('\\'));
            if (idx < 0)
                return null;

            return path.Substring(0, idx + 1) + newFileName;
        }

        public void Clear()
        {
            foreach (var resx in _resxMap.Values)
            {
                resx.Cleanup();
                resx.SetResourceManager(null);
                _resxMap.TryRemove(resx.ID, out _);
                _itemMap.TryRemove(resx.ID, out _);
            }
        }

        public Resource RegisterItemForCallback(string resourceID, IResourceItem item)
        {
            return RegisterItemForCallback(resourceID, item, ResourceCallbackOptions.Default);
        }

        public Resource RegisterItemForCallback(string resourceID, IResourceItem item, ResourceCallbackOptions options)
        {
            if (resourceID.IsNotNullOrWhiteSpace() && item != null && _resxMap.TryGetValue(resourceID, out var resx))
            {
                bool resourceSetup = false;

                // Local caching can only be switched on here, never off.
                if (!resx.CopyToLocalCache && options?.CopyToLocalCache == true)
                {
                    // We need to update copy to local cache if the item requests it and resource originally did not.
                    // Additional request is not neccessary because the resource is already loaded
                    resx.CopyToLocalCache = true;
                }

                // An item already registered keeps its original options and gets no extra update.
                if (_itemMap.TryGetValue(resourceID, out var itemsMap))
                {
                    if (itemsMap.ContainsKey(item))
                    {
                        return resx;
                    }
                }
                else
                {
                    itemsMap = new Dictionary<IResourceItem, ResourceCallbackOptions>();
                    var storedMap = _itemMap.GetOrAdd(resourceID, itemsMap);
                    // GetOrAdd with a reference check picks the caller whose map was stored, so
                    // only that caller runs Setup for this resource.
                    resourceSetup = ReferenceEquals(storedMap, itemsMap);
                    itemsMap = storedMap;
                    if (!resourceSetup && itemsMap.ContainsKey(item))
                    {
                        return resx;
                    }
                }

                itemsMap.Add(item, options ?? ResourceCallbackOptions.Default);

                if (resourceSetup)
                {
                    resx.Setup();
                }

                // Update item immediately if resource is already loaded.
                if (resx.IsLoaded)
                {
                    // Not awaited; an item added after the first load gets the current content
                    // right away.
                    item.UpdateResourceAsync(resx);
                }

                return resx;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Removing the last item drops the map entry, so a later registration runs Setup again.
        /// The resource itself stays until RemoveResourceIfUnused or RemoveResource is called.
        /// </summary>
        public void UnregisterItemForCallback(string resourceID, IResourceItem item)
        {
            if (resourceID.IsNotNullOrWhiteSpace() && item != null && _itemMap.TryGetValue(resourceID, out var itemsMap))
            {
                if (itemsMap.ContainsKey(item))
                {
                    itemsMap.Remove(item);

                    if (itemsMap.Count == 0)
                    {
                        _itemMap.TryRemove(resourceID, out _);
                    }
                }
            }
        }

        public void TriggerCallbacksForResourceUpdate(ResourceCallbackContext context, Resource resource)
        {
            if (context != null && resource != null && resource.ID.IsNotNullOrWhiteSpace() 
                && _itemMap.TryGetValue(resource.ID, out var itemsMap))
            {
                foreach (var kv in itemsMap)
                {
                    var item = kv.Key;

                    var options = kv.Value;

                    // Changed content always updates the item. If UpdateIfContentChanged is false,
                    // every load updates it. Otherwise the item is updated only when
                    // UpdateIfResourceIDChanged is set and the item reports a changed ID.
                    if (context.ContentChanged || !options.UpdateIfContentChanged)
                    {
                        item.UpdateResourceAsync(resource);
                    }
                    else if (options.UpdateIfResourceIDChanged && item.HasResourceIDChanged())
                    {
                        item.UpdateResourceAsync(resource);
                    }
                }
            }
        }


        public Resource GetOrUseNewInstance(Resource instance)
        {
            TryGetOrUseNewInstance(instance, out var resource);
            return resource;
        }

        /// <summary>
        /// Finds an existing resource by Source, ignoring case. If none exists, it hands back the
        /// given instance and returns false without adding it.
        /// </summary>
        public bool TryGetOrUseNewInstance(Resource instance, out Resource resource)
        {
            resource = this.Resources?.FirstOrDefault(r => r.Source.Equals(instance.Source, StringComparison.OrdinalIgnoreCase));

            if (resource == null)
            {
                resource = instance;
                return false;
            }

            return true;
        }
    }
}
