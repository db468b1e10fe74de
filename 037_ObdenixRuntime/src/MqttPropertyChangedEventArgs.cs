/*
 * Event arguments for an MQTT data change, carrying the topic, the message text and a titles
 * array, with true passed for both base-class flags.
 */
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using Obdenix.Common;

namespace Obdenix.Runtime
{
    public class MqttPropertyChangedEventArgs : DataElementPropertyChangedEventArgs
    {
        public string[] Titles { get; }

        public string Topic { get; }
        public string Message { get; }

        public MqttPropertyChangedEventArgs(string propertyName, string[] titles, string topic, string message)
            : base(propertyName, true, true)
        {
            Titles = titles;
            Topic = topic;
            Message = message;
        }
    }


}
