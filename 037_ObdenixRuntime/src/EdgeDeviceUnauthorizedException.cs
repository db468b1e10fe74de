/*
 * Exception thrown when an edge device answers the credential line with anything but "Authorized";
 * the connect routine closes the connection and rethrows it.
 */
using System;

namespace Obdenix.Runtime
{
    [Serializable]
    public class EdgeDeviceUnauthorizedException : Exception
    {
        public EdgeDeviceUnauthorizedException()
        {
        }

        public EdgeDeviceUnauthorizedException(string message)
            : base(message)
        {
        }

        public EdgeDeviceUnauthorizedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
