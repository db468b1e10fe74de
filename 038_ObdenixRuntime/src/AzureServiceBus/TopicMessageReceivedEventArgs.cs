using Newtonsoft.Json.Linq;

namespace Obdenix.Common.AzureServiceBus
{
    /// <summary>
    /// Carries one message received on a message broker topic, parsed from its JSON body.
    /// </summary>
    public class TopicMessageReceivedEventArgs : EventArgs
    {
        public TopicMessageReceivedEventArgs(JToken messageData)
        {
            MessageData = messageData;
        }

        public JToken MessageData { get; }
    }
}
