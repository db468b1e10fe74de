/*
 * Base for the box JSON messages; MessageType is read first to choose the concrete type to
 * deserialize.
 */
using Newtonsoft.Json;

namespace Obdenix.HUB.BoxConnection.Models;

public class UsagesBaseMessage
{
    public virtual UsagesMessageType MessageType { get; set; }

    public string ToJson() => JsonConvert.SerializeObject(this);
    public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
}
