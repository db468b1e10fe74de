using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Common.Exceptions;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Who wrote a chat message.
    /// </summary>
    public enum ChatRole
    {
        User,
        Assistant
    }

    /// <summary>
    /// Client of the AI service that chats about a project and creates, initialises or edits packages (pbmx) in
    /// server-side jobs. Requests and replies are JSON with snake_case names; the project travels as base64.
    /// </summary>
    public static class AIApiHelper
    {
        /// <summary>
        /// Address of the AI service; every route below is relative to it.
        /// </summary>
        public static string BaseUrl { get; set; } = "https://functions.example/api/ai/";

        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(2);

        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            PropertyNameCaseInsensitive = true
        };

        public class ChatHistoryItem
        {
            public string Role { get; set; }

            public string Content { get; set; }

            public string ToolUseId { get; set; }

            public string ToolName { get; set; }

            /// <summary>The raw JSON of the tool's parameters.</summary>
            public string ToolInput { get; set; }
        }

        /// <summary>
        /// An action the model asks the client to run in the live UI.
        /// </summary>
        public class ClientActionRequest
        {
            public string Id { get; set; }

            public string Type { get; set; }

            public JsonElement Params { get; set; }
        }

        public class ChatApiResponse
        {
            /// <summary>"chat", "edit", "init" or "client_action".</summary>
            public string Intent { get; set; }

            public string Reply { get; set; }

            public string EditPrompt { get; set; }

            public ClientActionRequest ClientAction { get; set; }

            public List<string> SuggestedReplies { get; set; }
        }

        public class CreateChatApiResponse
        {
            /// <summary>"chat", "create" or "client_action".</summary>
            public string Intent { get; set; }

            public string Reply { get; set; }

            public string CreatePrompt { get; set; }

            public ClientActionRequest ClientAction { get; set; }

            public List<string> SuggestedReplies { get; set; }
        }

        public record AiAttachment(string FileName, string MediaType, byte[] Data)
        {
            public string Base64Data => Data == null ? null : Convert.ToBase64String(Data);

            public string ContentType => MediaType;
        }

        public class GenerateAttachmentDto
        {
            public string FileName { get; set; }

            public string Base64Data { get; set; }

            public string ContentType { get; set; }
        }

        private class AttachmentDto
        {
            public string FileName { get; set; }

            public string MediaType { get; set; }

            public string Data { get; set; }
        }

        private class JobStartResponse
        {
            public string JobId { get; set; }
        }

        private class JobStatusResponse
        {
            /// <summary>"queued", "running", "completed", "failed" or "cancelled".</summary>
            public string Status { get; set; }

            public string Message { get; set; }

            public string Error { get; set; }
        }

        /// <summary>
        /// Chats about the open project (sent as its pbmx bytes).
        /// </summary>
        public static Task<ChatApiResponse> ChatAsync(HttpClient httpClient, byte[] pbmxBytes, IEnumerable<ChatHistoryItem> history,
            string sessionId, CancellationToken cancellationToken, IReadOnlyList<AiAttachment> attachments = null)
        {
            return PostAsync<ChatApiResponse>(httpClient, "chat", new
            {
                pbmx = Convert.ToBase64String(pbmxBytes),
                history = history?.ToList(),
                sessionId,
                attachments = ToDtos(attachments)
            }, cancellationToken);
        }

        /// <summary>
        /// Chats about a project still to be created.
        /// </summary>
        public static Task<CreateChatApiResponse> CreateChatAsync(HttpClient httpClient, IEnumerable<ChatHistoryItem> history, string userHash,
            string sessionId, CancellationToken cancellationToken, IReadOnlyList<AiAttachment> attachments = null)
        {
            return PostAsync<CreateChatApiResponse>(httpClient, "create-chat", new
            {
                history = history?.ToList(),
                usrHash = userHash,
                sessionId,
                attachments = ToDtos(attachments)
            }, cancellationToken);
        }

        /// <summary>
        /// Starts a job that creates a new project; the body carries the prompt, theme, size and what already exists.
        /// </summary>
        public static Task<string> StartGenerateJobAsync(HttpClient httpClient, object body, CancellationToken cancellationToken)
        {
            return StartJobAsync(httpClient, "jobs/generate", body, cancellationToken);
        }

        /// <summary>
        /// Starts a job that prepares the open project for AI editing.
        /// </summary>
        public static Task<string> StartInitJobAsync(HttpClient httpClient, byte[] pbmxBytes, string userHash, string build, bool isDebug,
            string chatSessionId, CancellationToken cancellationToken)
        {
            return StartJobAsync(httpClient, "jobs/init", new
            {
                pbmx = Convert.ToBase64String(pbmxBytes),
                usrHash = userHash,
                version = build,
                isDebug,
                chatSessionId
            }, cancellationToken);
        }

        /// <summary>
        /// Starts a job that applies <paramref name="prompt"/> to the open project.
        /// </summary>
        public static Task<string> StartEditJobAsync(HttpClient httpClient, byte[] pbmxBytes, string prompt, string userHash, string build,
            bool isDebug, string chatSessionId, CancellationToken cancellationToken, IEnumerable<ChatHistoryItem> conversation = null)
        {
            return StartJobAsync(httpClient, "jobs/edit", new
            {
                pbmx = Convert.ToBase64String(pbmxBytes),
                prompt,
                usrHash = userHash,
                version = build,
                isDebug,
                chatSessionId,
                conversation = conversation?.ToList()
            }, cancellationToken);
        }

        /// <summary>
        /// Polls the job until it completes, reporting each new status message; a failed or cancelled job throws.
        /// </summary>
        public static async Task PollUntilCompleteAsync(HttpClient httpClient, string jobId, Action<string> onStatus,
            CancellationToken cancellationToken)
        {
            string lastMessage = null;
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();
                using var response = await httpClient.GetAsync(Url($"jobs/{Uri.EscapeDataString(jobId)}"), cancellationToken).ConfigureAwait(false);
                var status = await ReadAsync<JobStatusResponse>(response, cancellationToken).ConfigureAwait(false);
                if (!string.IsNullOrEmpty(status?.Message) && status.Message != lastMessage)
                {
                    lastMessage = status.Message;
                    onStatus?.Invoke(status.Message);
                }

                switch (status?.Status?.ToLowerInvariant())
                {
                    case "completed":
                        return;
                    case "failed":
                        throw new MessageException(status.Error ?? status.Message ?? "The AI job failed.");
                    case "cancelled":
                        throw new OperationCanceledException();
                }

                await Task.Delay(PollInterval, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Asks the server to cancel the job; called after the local token is already cancelled, so it takes none.
        /// </summary>
        public static async Task CancelJobAsync(HttpClient httpClient, string jobId)
        {
            using var response = await httpClient.PostAsync(Url($"jobs/{Uri.EscapeDataString(jobId)}/cancel"), null).ConfigureAwait(false);
        }

        /// <summary>
        /// Downloads the package a completed job produced.
        /// </summary>
        public static async Task<byte[]> DownloadPbmxAsync(HttpClient httpClient, string jobId, CancellationToken cancellationToken)
        {
            using var response = await httpClient.GetAsync(Url($"jobs/{Uri.EscapeDataString(jobId)}/result"), cancellationToken).ConfigureAwait(false);
            await EnsureSuccessAsync(response, cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
        }

        private static async Task<string> StartJobAsync(HttpClient httpClient, string route, object body, CancellationToken cancellationToken)
        {
            var started = await PostAsync<JobStartResponse>(httpClient, route, body, cancellationToken).ConfigureAwait(false);
            if (string.IsNullOrEmpty(started?.JobId))
            {
                throw new MessageException("The AI service did not start a job.");
            }

            return started.JobId;
        }

        private static List<AttachmentDto> ToDtos(IReadOnlyList<AiAttachment> attachments)
        {
            return attachments == null || attachments.Count == 0
                ? null
                : attachments.Select(a => new AttachmentDto { FileName = a.FileName, MediaType = a.MediaType, Data = a.Base64Data }).ToList();
        }

        private static async Task<T> PostAsync<T>(HttpClient httpClient, string route, object body, CancellationToken cancellationToken)
        {
            using var response = await httpClient.PostAsJsonAsync(Url(route), body, JsonOptions, cancellationToken).ConfigureAwait(false);
            return await ReadAsync<T>(response, cancellationToken).ConfigureAwait(false);
        }

        private static async Task<T> ReadAsync<T>(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            await EnsureSuccessAsync(response, cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadFromJsonAsync<T>(JsonOptions, cancellationToken).ConfigureAwait(false);
        }

        private static async Task EnsureSuccessAsync(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            if (!response.IsSuccessStatusCode)
            {
                var text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                throw new MessageException(string.IsNullOrWhiteSpace(text) ? $"The AI service answered {(int)response.StatusCode} {response.ReasonPhrase}." : text);
            }
        }

        private static Uri Url(string route)
        {
            return new Uri(new Uri(BaseUrl), route);
        }
    }
}
