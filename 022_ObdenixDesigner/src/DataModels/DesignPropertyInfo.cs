/*
 * Base class for design-time objects that report each edit with its old and new values and list
 * their property-grid entries. Both SetProperty overrides save the old field value, let InfoObject
 * store the new one, and raise DesignPropertyChanged only when a change really happened.
 */
using System.Collections;
using System.Collections.Generic;

namespace Obdenix.Designer.DataModels
{
    public abstract class DesignPropertyInfo : InfoObject, IPropertyGridBrowsable
    {   
        protected DesignPropertyInfo()
        {
        }
        
        public event DesignPropertyChangedEventHandler DesignPropertyChanged;

        public void RaiseDesignPropertyChanged(string propertyName, object oldValue, object newValue)
        {
            DesignPropertyChanged?.Invoke(this, new DesignPropertyChangedEventArgs(propertyName, oldValue, newValue));
        }

        public override bool SetProperty<T>(T value, ref T field, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            var oldValue = field;
            if (!base.SetProperty(value, ref field, propertyName))
                return false;

            // This is raised after the base has stored the value and raised PropertyChanged, so
            // handlers of both events see the new value.
            RaiseDesignPropertyChanged(propertyName, oldValue, value);
            return true;
        }
        
        public override bool SetProperty<T>(
            T value, ref T field, string propertyName, bool raiseEventForHasChanges)
        {
            var oldValue = field;
            if (!base.SetProperty(value, ref field, propertyName, raiseEventForHasChanges)) 
                return false;

            RaiseDesignPropertyChanged(propertyName, oldValue, value);
            return true;
        }

        /// <summary>
        /// Returns an empty list unless a subclass overrides it. The multiple-selection variant
        /// falls back to this list, with isDragging set to false.
        /// </summary>
        public virtual IList GetPropertiesForGrid(bool isDragging = false)
        {
            return new List<string>();
        }

        public virtual IList GetPropertiesForGridInMultipleSelection()
        {
            return GetPropertiesForGrid();
        }
    }
}
