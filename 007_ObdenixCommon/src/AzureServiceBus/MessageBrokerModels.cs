using System.Text.Json.Serialization;

namespace Obdenix.Common.AzureServiceBus.Models;

/// <summary>
/// The answer the box sends back over the message broker for one action; it carries the same
/// fields as a pipe server response, with the content as text.
/// </summary>
public class MessageBrokerResponse
{
    public string MessageActionName { get; set; }
    public int StatusCode { get; set; }
    public bool IsSuccessful { get; set; }
    public bool HasError { get; set; }
    public string ErrorMessage { get; set; }
    public string Content { get; set; }
    public string ContentType { get; set; }
    public bool IsFile { get; set; }
    public byte[] FileBytes { get; set; }
    public string FileName { get; set; }
    public (string, string)[] Properties { get; set; }
}

/// <summary>
/// Body of the request that asks the hub for the connection string of the box's queue.
/// </summary>
public class ConnectionStringRequestModel
{
    public string BoxCloudID { get; set; }
}

/// <summary>
/// The hub's answer with the queue connection string; the names follow the hub's camel-case JSON.
/// </summary>
public class ConnectionStringResponseModel
{
    [JsonPropertyName("data")]
    public ConnectionStringData Data { get; set; }

    [JsonPropertyName("errors")]
    public string[] Errors { get; set; }

    public class ConnectionStringData
    {
        [JsonPropertyName("queueConnectionString")]
        public string QueueConnectionString { get; set; }
    }
}
