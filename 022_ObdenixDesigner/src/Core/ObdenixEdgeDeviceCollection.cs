using System;
using System.Collections.ObjectModel;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Known edge devices, unique by name and IP address, persisted to user settings.
    /// </summary>
    internal class ObdenixEdgeDeviceCollection : ObservableCollection<ObdenixEdgeDevice>
    {
        #region Methods

        public void AddOrUpdate(ObdenixEdgeDevice item)
        {
            Add(item, index => this[index] = item);
        }

        public void AddOrIgnore(ObdenixEdgeDevice item)
        {
            Add(item, null);
        }

        /// <summary>
        /// A Name and IPAddress match triggers updateAction and skips adding; items with a null
        /// Name are appended without a check.
        /// </summary>
        public void Add(ObdenixEdgeDevice item, System.Action<int> updateAction)        
        {
            item.ThrowIfNull("item");

            if (item.Name != null)
            {
                // Existing entries with a null Name or IPAddress are compared without being dereferenced.
                var idx = this.IndexOf(device => Equals(device.Name, item.Name) && Equals(device.IPAddress, item.IPAddress));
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
            SettingsHelper.SaveObdenixEdgeDevices(this);
        }

        /// <summary>
        /// Falls back to an empty collection after logging when the stored data cannot be read.
        /// </summary>
        public static ObdenixEdgeDeviceCollection CreateFromUserData()
        {
            try
            {
                return SettingsHelper.ReadObdenixEdgeDevices();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                return new ObdenixEdgeDeviceCollection();
            }
        }
        #endregion
    }
}
