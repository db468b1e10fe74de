/*
 * An error list that also accepts exceptions: an InvalidOperationException adds only its message,
 * any other exception adds its full ToString text with type and stack trace, and a null exception
 * adds nothing.
 */
using System;
using System.Runtime.Serialization;

namespace Obdenix.ExtensionKit
{
    [DataContract]
    public class ErrorCollection : MessageCollection
    {
        public void Add(Exception exception)
        {
            if (exception is InvalidOperationException)
            {
                Add(new Message() { Text = exception.Message });
            }
            else if (exception is not null)
            {
                Add(new Message() { Text = exception.ToString() });
            }
        }

        /// <summary>
        /// Same rules as the overload above, with a numeric code attached.
        /// </summary>
        public void Add(Exception exception, int code)
        {
            if (exception is InvalidOperationException)
            {
                Add(new Message() { Text = exception.Message, Code = code });
            }
            else if (exception is not null)
            {
                Add(new Message() { Text = exception.ToString(), Code = code });
            }
        }
    }
}
