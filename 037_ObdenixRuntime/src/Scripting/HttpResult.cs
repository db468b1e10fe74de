/*
 * Holds the outcome of an HTTP call as a status, an error text and content. Each setter overwrites
 * all three properties, so the object reflects only the last call.
 */
namespace Obdenix.Runtime.Scripting
{
    using Newtonsoft.Json;

    public class HttpResult
    {
        public int Status { get; protected set; }

        public string Error { get; protected set; } = string.Empty;

        public string Content { get; protected set; } = string.Empty;

        /// <summary>
        /// Set error state
        /// </summary>
        /// <param name="error"></param>
        public void SetError(string error)
        {
            // Status 0 marks the error state, and a null message becomes "ERROR" so Error is never
            // empty here.
            Status = 0;
            Error = error ?? "ERROR";
            Content = string.Empty;
        }

        /// <summary>
        /// Set success state
        /// </summary>
        /// <param name="status"></param>
        /// <param name="content"></param>
        public void SetSuccess(int status, string content)
        {
            Status = status;
            Error = string.Empty;
            // Content is never null after either setter, and an empty Error marks success.
            Content = content ?? string.Empty;
        }
    }
}
