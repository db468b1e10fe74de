/*
 * Exception that always takes a message; WindowsUserHelper throws it for unknown Windows accounts.
 */
using System;

namespace Obdenix.Common.Exceptions
{
    [Serializable]
    public class UserNotFoundException : Exception
    {
        public UserNotFoundException(string message)
            : base(message)
        {
        }
    }
}
