/*
 * Exception for a missing connection; the Type overload puts the type's short name into
 * "Connection for {name} not found".
 */
using System;

namespace Obdenix.Common.Exceptions
{
    [Serializable]
    public class ConnectionNotFoundException : Exception
    {
        private const string BasicMessage = "Connection for {0} not found";
        public ConnectionNotFoundException()
        {
        }

        public ConnectionNotFoundException(Type type)
            : base(string.Format(BasicMessage, type.Name))
        {
        }
    }
}
