using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Key and value pairs that a view binds to. Changes made inside
    /// <see cref="BeginDisableNotifications"/> are announced once, as a reset, when it ends.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : ObservableCollection<KeyValuePair<TKey, TValue>>
    {
        private int _notificationsDisabled;

        public void AddRange(IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        public IDisposable BeginDisableNotifications()
        {
            _notificationsDisabled++;
            return new NotificationScope(this);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_notificationsDisabled == 0)
            {
                base.OnCollectionChanged(e);
            }
        }

        private sealed class NotificationScope : IDisposable
        {
            private ObservableDictionary<TKey, TValue> _owner;

            public NotificationScope(ObservableDictionary<TKey, TValue> owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                if (_owner != null && --_owner._notificationsDisabled == 0)
                {
                    _owner.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }

                _owner = null;
            }
        }
    }
}
