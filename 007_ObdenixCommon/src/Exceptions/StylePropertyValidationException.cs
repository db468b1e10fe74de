/*
 * Exception adding no data of its own; it offers the empty, message, message-plus-inner-exception
 * and protected serialization constructors, each passing straight to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Obdenix.Common.Exceptions
{
    [Serializable]
    public class StylePropertyValidationException : Exception
    {
        public StylePropertyValidationException()
        {
        }

        public StylePropertyValidationException(string message)
            : base(message)
        {
        }

        public StylePropertyValidationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected StylePropertyValidationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
