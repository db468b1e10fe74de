using Newtonsoft.Json;

namespace Obdenix.Common.Types
{
    /// <summary>
    /// Kind of usage message; Usage is the default value. Messages go as numbers, and the HUB's
    /// client (019) sends its authentication request with the number of Authentication, so a
    /// request and its response share that number.
    /// </summary>
    public enum UsagesMessageType
    {
        Usage,
        Log,
        Authentication,
        AuthenticationRequest = Authentication
    }

    /// <summary>
    /// Base of the JSON messages on the usages and logs TCP streams; MessageType tells them apart.
    /// </summary>
    public class UsagesBaseMessage
    {
        public virtual UsagesMessageType MessageType { get; set; }

        public string ToJson() => JsonConvert.SerializeObject(this);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }

    public class AuthenticationRequestMessage : UsagesBaseMessage
    {
        public override UsagesMessageType MessageType => UsagesMessageType.AuthenticationRequest;

        public string UserName { get; set; }

        public string Password { get; set; }

        public string AccessToken { get; set; }
    }
}
