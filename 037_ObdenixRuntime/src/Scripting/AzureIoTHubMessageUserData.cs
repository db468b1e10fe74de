/*
 * Carries an IoT Hub message's timestamp, topic and text into Lua. Each string is exposed as a
 * read-only property that yields an empty string instead of nil. The user data also fills its
 * member cache on construction, keyed by its type name.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    public class AzureIoTHubMessageContext
    {
        public string Timestamp { get;}

        public string Topic { get; }

        public string Text { get; }

        public AzureIoTHubMessageContext(string timestamp, string topic, string text)
        {
            Timestamp = timestamp;
            Topic = topic;
            Text = text;
        }
    }

    public class AzureIoTHubMessageUserData : ComplexElementUserData<AzureIoTHubMessageContext>
    {
        [MoonSharpVisible(true)]
        public string Timestamp
        {
            get { return Value?.Timestamp??string.Empty; }
        }

        [MoonSharpVisible(true)]
        public string Topic
        {
            get { return Value?.Topic ?? string.Empty; }
        }

        [MoonSharpVisible(true)]
        public string Text
        {
            get { return Value?.Text ?? string.Empty; }
        }

        public AzureIoTHubMessageUserData(AzureIoTHubMessageContext value) : base(value)
        {
            // UpdateMemberCache runs only while CachedMembersUsed is false.
            if (!CachedMembersUsed)
                UpdateMemberCache();
        }

        protected override string GetCacheKey()
        {
            // The key is the runtime type name, so every instance of one type shares the same key.
            return this.GetType().Name ?? "";
        }
    }
}
