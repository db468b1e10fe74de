using System;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// A device refused or failed an update; the message is the reason the device gave.
    /// </summary>
    [Serializable]
    public class IoTDeviceUpdateException : Exception
    {
        public IoTDeviceUpdateException() : base()
        {
        }

        public IoTDeviceUpdateException(string message) : base(message)
        {
        }

        public IoTDeviceUpdateException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
