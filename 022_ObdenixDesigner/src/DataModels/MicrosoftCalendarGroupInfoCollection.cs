using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    ///   Collection of MicrosoftCalendarGroupInfo objects.
    /// </summary>
    public class MicrosoftCalendarGroupInfoCollection : InfoObjectCollection<MicrosoftCalendarGroupInfo>
    {
        /// <summary>
        ///   Returns a MicrosoftCalendarGroupInfo from this collection by a given id.
        /// </summary>
        /// <param name="id">The id of the desired MicrosoftCalendarGroupInfo object.</param>
        public MicrosoftCalendarGroupInfo this[string id]
        {
            // Looks up the item whose Id equals the given id; what a missing id returns depends on
            // the third argument passed to the base lookup.
            get { return GetByStringSelector(id, s => s.Id, true); }
        }

        /// <summary>
        ///   Creates a clone of this collection.
        /// </summary>
        protected override object CloneOverride()
        {
            // Each item is cloned on its own, so edits to the copy do not reach items held by this
            // collection.
            var cloned = new MicrosoftCalendarGroupInfoCollection();
            foreach (var info in this)
            {
                cloned.Add(info.Clone() as MicrosoftCalendarGroupInfo);
            }
            return cloned;
        }
    }
}
