/*
 * Gives the status of a recorded session event, serialized to JSON by member name.
 */
using System.Text.Json.Serialization;

namespace Obdenix.Runtime.SessionRecording
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum SessionEventStatus
    {
        Info,
        Started,
        Completed,
        Failed
    }
}
