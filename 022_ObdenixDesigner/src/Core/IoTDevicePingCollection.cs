using System;
using System.Collections.ObjectModel;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Discovered devices, unique by name and IP address, persisted to user settings.
    /// </summary>
    internal class IoTDevicePingCollection : ObservableCollection<IoTDevicePing>
    {
        #region Methods

        /// <summary>
        /// Keeps the existing entry and copies only LastPing and Type onto it.
        /// </summary>
        public void AddOrUpdateLastPingAndType(IoTDevicePing item)
        {
            Add(item, index =>
            {
                this[index].LastPing = item.LastPing;
                this[index].Type = item.Type;
            });
        }

        public void AddOrUpdate(IoTDevicePing item)
        {
            Add(item, index => this[index] = item);
        }

        public void AddOrIgnore(IoTDevicePing item)
        {
            Add(item, null);
        }

        /// <summary>
        /// A matching entry is one with equal Name and IPAddress; on a match updateAction runs (or
        /// nothing if null) and no item is added. Items with a null Name are always appended.
        /// </summary>
        public void Add(IoTDevicePing item, System.Action<int> updateAction)      
        {
            item.ThrowIfNull("item");

            if (item.Name != null)
            {
                // Existing entries with a null Name or IPAddress simply do not match.
                var idx = this.IndexOf(device => string.Equals(device.Name, item.Name) && string.Equals(device.IPAddress, item.IPAddress));
                if (idx > -1)
                {
                    if (updateAction != null)
                    {
                        updateAction.Invoke(idx);
                    }

                    return;
                }
            }

            this.Add(item);
        }

        public void ClearAndSave()
        {
            this.Clear();
            // Clears before saving so an empty list is persisted.
            Save();
        }

        public void Save()
        {
            SettingsHelper.SaveLastDiscoveredDevices(this);
        }

        /// <summary>
        /// Unreadable settings are logged and yield an empty list instead of failing startup.
        /// </summary>
        public static IoTDevicePingCollection CreateFromUserData()
        {
            try
            {
                return SettingsHelper.ReadLastDiscoveredDevices();
            }
            catch(Exception ex)
            {
                LogHelper.Error(ex);
                return new IoTDevicePingCollection();
            }
        }
        #endregion
    }
}
