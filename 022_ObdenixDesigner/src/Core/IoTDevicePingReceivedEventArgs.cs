using System;

namespace Obdenix.Designer.Core
{
    public delegate void IoTDevicePingReceivedEventHandler(object sender, IoTDevicePingReceivedEventArgs e);

    /// <summary>
    /// One device's answer to the discovery broadcast.
    /// </summary>
    public class IoTDevicePingReceivedEventArgs : EventArgs
    {
        public string Name { get; set; }

        public string IPAddress { get; set; }

        public string MACAddress { get; set; }

        public IoTDeviceType Type { get; set; }
    }
}
