/*
 * Carries an Event Hub message's timestamp and text into Lua, where AzureEventHubMessageUserData
 * exposes the two context strings as read-only script properties.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    public class AzureEventHubMessageContext
    {
        public string Timestamp { get;}

        public string Text { get; }

        public AzureEventHubMessageContext(string timestamp, string text)
        {
            Timestamp = timestamp;
            Text = text;
        }
    }

    public class AzureEventHubMessageUserData : ComplexElementUserData<AzureEventHubMessageContext>
    {
        [MoonSharpVisible(true)]
        public string Timestamp
        {
            // Yields an empty string instead of nil when the context or its timestamp is null.
            get { return Value?.Timestamp??string.Empty; }
        }

        [MoonSharpVisible(true)]
        public string Text
        {
            get { return Value?.Text ?? string.Empty; }
        }

        public AzureEventHubMessageUserData(AzureEventHubMessageContext value) : base(value)
        {
        }
    }
}
