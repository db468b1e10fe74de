using System;
using System.Collections.ObjectModel;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Known devices, unique by name and IP address, persisted to user settings.
    /// </summary>
    internal class ObdenixDeviceCollection : ObservableCollection<ObdenixDevice>
    {
        #region Methods

        public void AddOrUpdate(ObdenixDevice item)
        {
            Add(item, index => this[index] = item);
        }

        public void AddOrIgnore(ObdenixDevice item)
        {
            Add(item, null);
        }

        /// <summary>
        /// On a Name and IPAddress match updateAction runs and nothing is appended; a null Name
        /// always appends. AddOrUpdate replaces the entry, AddOrIgnore keeps it.
        /// </summary>
        public void Add(ObdenixDevice item, System.Action<int> updateAction)        
        {
            item.ThrowIfNull("item");

            if (item.Name != null)
            {
                // Existing entries with a null Name or IPAddress simply do not match.
                var idx = this.IndexOf(device => string.Equals(device.Name, item.Name) && Equals(device.IPAddress, item.IPAddress));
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
            Save();
        }

        public void Save()
        {
            SettingsHelper.SaveObdenixDevices(this);
        }

        /// <summary>
        /// Read failures are logged and replaced by an empty collection.
        /// </summary>
        public static ObdenixDeviceCollection CreateFromUserData()
        {
            try
            {
                return SettingsHelper.ReadObdenixDevices();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                return new ObdenixDeviceCollection();
            }
        }
        #endregion
    }
}
