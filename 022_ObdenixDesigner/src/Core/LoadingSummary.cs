/*
 * Collects info, warning and error messages in the order they are added. The static Current slot
 * lets code reach one shared summary without passing it around.
 */
using System;
using System.Collections.Generic;

namespace Obdenix.Designer.Core
{
    public class LoadingSummary
    {
        /// <summary>
        /// ThreadStatic gives each thread its own slot, starting as null, so a summary set on one
        /// thread is not seen by another.
        /// </summary>
        [ThreadStatic]
        private static LoadingSummary _current;
        private readonly List<Message> _messages = new List<Message>();

        public static LoadingSummary Current { get => _current; set => _current = value; }

        public IReadOnlyList<Message> Messages => _messages;

        public bool HasMessages => _messages.Count > 0;

        public void AddInfo(string text)
        {
            _messages.Add(new Message(MessageType.Info, text));
        }
        public void AddWarning(string text)
        {
            _messages.Add(new Message(MessageType.Warning, text));
        }
        public void AddError(string text)
        {
            _messages.Add(new Message(MessageType.Error, text));
        }

        public enum MessageType
        {
            Info, Warning, Error
        }

        public record Message(MessageType Type, string Text);
    }
}
