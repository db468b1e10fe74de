using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    ///   Collection of MicrosoftSharepointListInfo objects.
    /// </summary>
    public class MicrosoftSharepointListInfoCollection : InfoObjectCollection<MicrosoftSharepointListInfo>
    {
        /// <summary>
        ///   Returns a MicrosoftSharepointListInfo from this collection by a given id.
        /// </summary>
        /// <param name="id">The id of the desired MicrosoftSharepointListInfo object.</param>
        public MicrosoftSharepointListInfo this[string id]
        {
            // Returns the list whose Id equals the given id, using the same base lookup as the
            // other info collections.
            get { return GetByStringSelector(id, s => s.Id, true); }
        }

        /// <summary>
        ///   Creates a clone of this collection.
        /// </summary>
        protected override object CloneOverride()
        {
            // Items are cloned one by one, so the new collection shares no item instances with
            // this one.
            var cloned = new MicrosoftSharepointListInfoCollection();
            foreach (var info in this)
            {
                cloned.Add(info.Clone() as MicrosoftSharepointListInfo);
            }
            return cloned;
        }
    }
}
