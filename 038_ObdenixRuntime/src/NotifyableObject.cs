/*
 * Base for objects that report changes through INotifyPropertyChanged. SetProperty writes a new
 * value into the caller's backing field and raises PropertyChanged for one or several names only
 * when EqualityComparer<T>.Default says the value differs.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Obdenix.Runtime
{
    public abstract class NotifyableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void RaisePropertyChanged(params string[] propertyNames)
        {
            // Skips the loop when nobody listens; otherwise each name gets its own event, in the
            // order given.
            if (PropertyChanged != null)
            {
                foreach (var name in propertyNames)
                {
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
                }
            }
        }

        public void RaiseEventHandler(System.EventHandler handler)
        {
            handler?.Invoke(this, System.EventArgs.Empty);
        }

        public virtual void SetProperty<T>(T value, ref T field, string propertyName)
        {
            // Equal values raise nothing: setting 5 over 5 leaves the field and listeners alone,
            // while changing null to "" counts as a change.
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                RaisePropertyChanged(propertyName);
            }
        }

        public virtual void SetProperty<T>(T value, ref T field, params string[] propertyNames)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                RaisePropertyChanged(propertyNames);
            }
        }
    }
}
