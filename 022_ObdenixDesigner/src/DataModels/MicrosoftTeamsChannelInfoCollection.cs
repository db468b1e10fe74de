using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    ///   Collection of MicrosoftTeamsChannelInfo objects.
    /// </summary>
    public class MicrosoftTeamsChannelInfoCollection : InfoObjectCollection<MicrosoftTeamsChannelInfo>
    {
        /// <summary>
        ///   Returns a MicrosoftTeamsChannelInfo from this collection by a given id.
        /// </summary>
        /// <param name="id">The id of the desired MicrosoftTeamsChannelInfo object.</param>
        public MicrosoftTeamsChannelInfo this[string id]
        {
            // Returns the channel whose Id equals the given id, using the same base lookup as the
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
            var cloned = new MicrosoftTeamsChannelInfoCollection();
            foreach (var info in this)
            {
                cloned.Add(info.Clone() as MicrosoftTeamsChannelInfo);
            }
            return cloned;
        }
    }
}
