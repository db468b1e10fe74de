/*
 * Wraps one named list on a SharePointAPI connection and caches the Fields and Items it last
 * loaded. Loading fields clears Items, and every item load reloads the fields first, so Items,
 * when set, was built from the current Fields.
 */
using System;
using System.Collections.Generic;

namespace Obdenix.Runtime.SharePoint
{
    public class SharePointList
    {
        private readonly SharePointAPI _manager;

        public string Name { get; }
        public Dictionary<string, SharePointField> Fields { get; private set; }
        public Dictionary<string, SharePointItem> Items { get; private set; }

        public SharePointList(SharePointAPI manager, string name)
        {
            _manager = manager ?? throw new ArgumentNullException(nameof(manager));
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public Dictionary<string, SharePointField> LoadFields(bool includeHiddenFields = false, Func<SharePointField, bool> filter = null)
        {
            Fields = _manager.GetListFields(Name, includeHiddenFields, filter);
            // Drops items loaded against the previous field set; LoadItems refills Items straight
            // after this call.
            Items = null;

            return Fields;
        }

        public Dictionary<string, SharePointItem> LoadItems(bool includeHiddenFields = false, Func<SharePointField, bool> filter = null)
        {
            return LoadItems(-1, -1, includeHiddenFields, filter);
        }

        public Dictionary<string, SharePointItem> LoadItems(int rowsCount, int offset, bool includeHiddenFields = false, Func<SharePointField, bool> filter = null)
        {
            return Items = _manager.GetListItemsCustomColumns(Name, LoadFields(includeHiddenFields, filter), rowsCount, offset);
        }

        /// <summary>
        /// Reuses cached Fields without fetching them again, calling LoadFields only if none are
        /// loaded yet, and passes no row count or offset.
        /// </summary>
        public Dictionary<string, SharePointItem> Reload()
        {
            return Items = _manager.GetListItemsCustomColumns(Name, Fields ?? LoadFields());
        }
    }
}
