/*
 * Caches the fields and items of one named SharePoint list, fetched through SharePointAPI. Item
 * loads always fetch the field set first. Loading fields clears cached items, so both never
 * disagree.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Web;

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
            // Items fetched under the previous field set may no longer match these fields.
            Items = null;
            return Fields;
        }

        public Dictionary<string, SharePointItem> LoadItems(bool includeHiddenFields = false, Func<SharePointField, bool> filter = null)
        {
            // Passes -1 for both row count and offset to the paging overload.
            return LoadItems(-1, -1, includeHiddenFields, filter);
        }

        public Dictionary<string, SharePointItem> LoadItems(int rowsCount, int offset, bool includeHiddenFields = false, Func<SharePointField, bool> filter = null)
        {
            // Fields are reloaded on every call, so Fields reflects this call's hidden-field and
            // filter options.
            return Items = _manager.GetListItemsCustomColumns(Name, LoadFields(includeHiddenFields, filter), rowsCount, offset);
        }

        public Dictionary<string, SharePointItem> Reload()
        {
            // Reuses the cached fields and does no paging. If fields were never loaded, it loads
            // them with default options.
            return Items = _manager.GetListItemsCustomColumns(Name, Fields ?? LoadFields());
        }
    }

    public class SharePointListItem
    {
        /// <summary>
        /// Unique Id of the item 
        /// </summary>
        public string Guid { get; set; }
        /// <summary>
        /// Indicates if the item is hidden
        /// </summary>
        public bool Hidden { get; set; }
        /// <summary>
        /// The title of the item
        /// </summary>
        public string Title { get; set; }
    }
}
