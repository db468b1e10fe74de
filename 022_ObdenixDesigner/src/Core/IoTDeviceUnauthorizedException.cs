using System;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// A box or edge refused the request: its credentials or token are not valid, or the user may
    /// not do this. Callers tell it apart from other failures to ask for credentials again or to
    /// show the "not authorized" message.
    /// </summary>
    [Serializable]
    public class IoTDeviceUnauthorizedException : Exception
    {
        public IoTDeviceUnauthorizedException() : base()
        {
        }

        public IoTDeviceUnauthorizedException(string message) : base(message)
        {
        }

        public IoTDeviceUnauthorizedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
