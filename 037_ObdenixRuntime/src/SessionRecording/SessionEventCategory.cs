/*
 * Categorizes recorded session events; JsonStringEnumConverter writes member names to JSON, so
 * renaming a member changes the serialized output.
 */
using System.Text.Json.Serialization;

namespace Obdenix.Runtime.SessionRecording
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum SessionEventCategory
    {
        Session,
        Interaction,
        Screen,
        DataSource,
        Dataflow,
        Flow,
        ConditionalFormatting,
        Timer,
        Script,
        Error,
        ReloadData,
        ReloadQuery
    }
}
