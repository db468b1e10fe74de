/*
 * A list of named parameter values with lookup by name.
 */
using Obdenix.Common;

namespace Obdenix.Runtime
{
    public class QueryListElementParameterCollection : DataCollection<QueryListElementParameter>
    {
        public QueryListElementParameter this[string name]
        {
            get { return GetByStringSelector(name, v => v.Name); }
        }

        protected override void InsertItem(int index, QueryListElementParameter item)
        {
            // Null items and items with blank names are dropped silently on both insert and
            // replace, so the name indexer never meets an unnamed entry.
            if (item != null && !item.Name.IsNullOrWhiteSpace())
            {
                base.InsertItem(index, item);
            }
        }

        protected override void SetItem(int index, QueryListElementParameter item)
        {
            if (item != null && !item.Name.IsNullOrWhiteSpace())
            {
                base.SetItem(index, item);
            }
        }
    }
}
