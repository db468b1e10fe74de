using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    ///   Collection of MicrosoftToDoTaskInfo objects.
    /// </summary>
    public class MicrosoftToDoTaskInfoCollection : InfoObjectCollection<MicrosoftToDoTaskInfo>
    {
        /// <summary>
        ///   Returns a MicrosoftToDoTaskInfo from this collection by a given id.
        /// </summary>
        /// <param name="id">The id of the desired MicrosoftToDoTaskInfo object.</param>
        public MicrosoftToDoTaskInfo this[string id]
        {
            // Returns the task whose Id equals the given id, using the same base lookup as the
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
            var cloned = new MicrosoftToDoTaskInfoCollection();
            foreach (var info in this)
            {
                cloned.Add(info.Clone() as MicrosoftToDoTaskInfo);
            }
            return cloned;
        }
    }
}
