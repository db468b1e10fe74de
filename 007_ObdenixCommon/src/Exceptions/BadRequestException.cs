/*
 * Exception carrying nothing beyond its type and the default message.
 */
using System;

namespace Obdenix.Common.Exceptions
{
    [Serializable]
    public class BadRequestException : Exception
    {
        public BadRequestException()
        {
        }       
    }
}
