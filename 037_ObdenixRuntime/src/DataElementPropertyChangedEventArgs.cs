using System.ComponentModel;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Property change of a data element, telling whether the value really changed and whether the
    /// element's refresh script is to run.
    /// </summary>
    public class DataElementPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public DataElementPropertyChangedEventArgs(string propertyName, bool hasChanges = true, bool triggerRefreshScript = true)
            : base(propertyName)
        {
            HasChanges = hasChanges;
            TriggerRefreshScript = triggerRefreshScript;
        }

        public bool HasChanges { get; set; }

        public bool TriggerRefreshScript { get; set; }
    }
}
