/*
 * Exception with the standard constructor set: none, a message, a message with inner exception,
 * and the protected serialization constructor that rebuilds it from SerializationInfo; it adds no
 * fields.
 */
using System;
using System.Runtime.Serialization;

namespace Obdenix.Common.Exceptions
{
    [Serializable]
    public class DataElementNotSupportedException : Exception
    {
        public DataElementNotSupportedException()
        {
        }

        public DataElementNotSupportedException(string message)
            : base(message)
        {
        }

        public DataElementNotSupportedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected DataElementNotSupportedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
