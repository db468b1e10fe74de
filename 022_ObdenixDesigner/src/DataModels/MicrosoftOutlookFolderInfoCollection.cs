using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    ///   Collection of MicrosoftOutlookFolderInfo objects.
    /// </summary>
    public class MicrosoftOutlookFolderInfoCollection : InfoObjectCollection<MicrosoftOutlookFolderInfo>
    {
        /// <summary>
        ///   Returns a MicrosoftOutlookFolderInfo from this collection by a given id.
        /// </summary>
        /// <param name="id">The id of the desired MicrosoftOutlookFolderInfo object.</param>
        public MicrosoftOutlookFolderInfo this[string id]
        {
            // Returns the folder whose Id equals the given id, using the same base lookup as the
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
            var cloned = new MicrosoftOutlookFolderInfoCollection();
            foreach (var info in this)
            {
                cloned.Add(info.Clone() as MicrosoftOutlookFolderInfo);
            }
            return cloned;
        }
    }
}
