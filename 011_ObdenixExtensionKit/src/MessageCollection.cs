/*
 * A list of messages with shortcuts for adding text with or without a code; these shortcuts ignore
 * blank or null text.
 */
using System.Collections;
using System.Runtime.Serialization;

namespace Obdenix.ExtensionKit
{
    [DataContract]
    public class MessageCollection : ItemCollection<Message>, IEnumerable
    {
        public void Add(string message)
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                Add(new Message() { Text = message });
            }
        }

        public void Add(string message, int code)
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                Add(new Message() { Text = message, Code = code });
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => base.GetEnumerator();
    }
}
