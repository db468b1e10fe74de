/*
 * Extends the standard property-change event arguments with the value before and after the change.
 * Both values are set once in the constructor, and only subclasses can set them afterwards.
 */
using System.ComponentModel;

namespace Obdenix.Designer.DataModels
{
    public class DesignPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public virtual object OldValue { get; protected set; }
        public virtual object NewValue { get; protected set; }

        public DesignPropertyChangedEventArgs(string propertyName, object oldValue, object newValue) : base(
            propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
