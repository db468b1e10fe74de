/*
 * Device record that adds a type and a last-ping time, and can round-trip its name and IP address
 * through a positional string array.
 */
using System;

namespace Obdenix.Designer.Core
{
    internal class IoTDevicePing : IoTDevice
    {
        public IoTDeviceType Type { get; set; }

        public DateTime LastPing { get; set; }

        public string[] GetValues()
        {
            return new string[]
            {
                Name, IPAddress
            };
        }

        /// <summary>
        /// Index 0 sets Name and index 1 sets IPAddress. A null array or a missing entry leaves
        /// that property unchanged, and extra entries are ignored.
        /// </summary>
        public void SetValues(string[] values)
        {
            if (values != null)
            {
                if (values.Length > 0) Name = values[0];
                if (values.Length > 1) IPAddress = values[1];
            }
        }
    }
}
