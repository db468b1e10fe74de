/*
 * Exception adding no fields, with the usual constructors for no message, a message, a message
 * with an inner exception, and deserialization from SerializationInfo and StreamingContext.
 */
using System;
using System.Runtime.Serialization;

namespace Obdenix.Common.Exceptions
{
    [Serializable]
    public class DataTypeNotMatchingDialogException : Exception
    {
        public DataTypeNotMatchingDialogException()
        {
        }

        public DataTypeNotMatchingDialogException(string message)
            : base(message)
        {
        }

        public DataTypeNotMatchingDialogException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected DataTypeNotMatchingDialogException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
