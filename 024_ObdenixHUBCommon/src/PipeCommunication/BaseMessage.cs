namespace Obdenix.HUB.Common.PipeCommunication
{
    /// <summary>
    /// Envelope shared by pipe requests and responses; MessageType carries the request kind and
    /// Content holds the payload object serialized with it.
    /// </summary>
    public class BaseMessage
    {
        public string MessageType { get; set; }

        public object Content { get; set; }
    }

    public class PipeServerRequest : BaseMessage
    {
    }

    public class PipeServerResponse : BaseMessage
    {
        /// <summary>
        /// On the server, MessageType is copied from the request onto every response, so a client
        /// can match a reply to the kind of request it sent.
        /// </summary>
        public bool IsSuccessful { get; set; }
        public bool HasError { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// In case the HTTP response is not successful this property should indicate the status code.
        /// </summary>
        public int? StatusCode { get; set; }

        /// <summary>
        /// The media type of Content or FileBytes, as the web server sends it on (e.g. "text/html").
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// When set, FileBytes holds a file the web server returns as it is, named FileName and, with
        /// ShowFileInBrowser, shown inline.
        /// </summary>
        public bool IsFile { get; set; }
        public byte[] FileBytes { get; set; }
        public string FileName { get; set; }
        public bool ShowFileInBrowser { get; set; }
    }
}
