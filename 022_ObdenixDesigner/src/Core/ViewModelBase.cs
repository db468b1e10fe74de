using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// The base of the Designer's view models: raises <see cref="PropertyChanged"/> for the
    /// properties the views bind to.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void RaisePropertyChanged(params string[] propertyNames)
        {
            foreach (string propertyName in propertyNames)
            {
                RaisePropertyChanged(propertyName);
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Sets the field and raises <see cref="PropertyChanged"/> when the value differs.
        /// </summary>
        /// <returns>True when the value changed.</returns>
        protected bool SetProperty<T>(T value, ref T field, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>Raises an event of the view model (e.g. a command's "executed" event) with this as sender.</summary>
        public void RaiseEventHandler(EventHandler handler)
        {
            handler?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseEventHandler<T>(EventHandler<T> handler, T args)
        {
            handler?.Invoke(this, args);
        }

        public void RaiseEventHandler(TreeViewItemEventHandler handler, TreeViewItemEventArgs args)
        {
            handler?.Invoke(this, args);
        }
    }
}
