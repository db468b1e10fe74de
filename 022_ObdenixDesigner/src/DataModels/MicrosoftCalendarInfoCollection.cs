using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    ///   Collection of MicrosoftCalendarInfo objects.
    /// </summary>
    public class MicrosoftCalendarInfoCollection : InfoObjectCollection<MicrosoftCalendarInfo>
    {
        /// <summary>
        ///   Returns a MicrosoftCalendarInfo from this collection by a given id.
        /// </summary>
        /// <param name="id">The id of the desired MicrosoftCalendarInfo object.</param>
        public MicrosoftCalendarInfo this[string id]
        {
            // Looks up the calendar whose Id equals the given id, using the same base lookup as
            // the other info collections.
            get { return GetByStringSelector(id, s => s.Id, true); }
        }

        /// <summary>
        ///   Creates a clone of this collection.
        /// </summary>
        protected override object CloneOverride()
        {
            // Items are cloned one by one, so the new collection shares no item instances with
            // this one.
            var cloned = new MicrosoftCalendarInfoCollection();
            foreach (var info in this)
            {
                cloned.Add(info.Clone() as MicrosoftCalendarInfo);
            }
            return cloned;
        }
    }
}
