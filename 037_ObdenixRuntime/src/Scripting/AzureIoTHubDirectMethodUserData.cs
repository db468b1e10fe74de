/*
 * Passes a direct method's JSON payload to Lua scripts through a read-only DataAsJson property on
 * the user data wrapper.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    public class AzureIoTHubDirectMethodContext
    {
        public string DataAsJson { get; }

        public AzureIoTHubDirectMethodContext(string dataAsJson)
        {
            DataAsJson = dataAsJson;
        }
    }

    public class AzureIoTHubDirectMethodUserData : ComplexElementUserData<AzureIoTHubDirectMethodContext>
    {
        [MoonSharpVisible(true)]
        public string DataAsJson
        {
            // Falls back to an empty JSON object "{}" when the context or payload is null, so a
            // missing payload still reads as JSON.
            get { return Value?.DataAsJson??"{}"; }
        }

        public AzureIoTHubDirectMethodUserData(AzureIoTHubDirectMethodContext value) : base(value)
        {
        }
    }
}
