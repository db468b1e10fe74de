/*
 * Exception that RestClient's Basic-auth delete, post, file upload and read calls throw on a 401
 * reply. Some other calls raise IoTDeviceUnauthorizedException instead.
 */
using System;

namespace Obdenix.Designer.RestClient
{
    [Serializable]
    internal class UnauthorizedRequestException : Exception
    {
        public UnauthorizedRequestException() : base()
        {
        }

        public UnauthorizedRequestException(string messsage) : base(messsage)
        {
        }

        public UnauthorizedRequestException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
