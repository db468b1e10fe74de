using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Logging;
using Obdenix.Runtime;
using Obdenix.Runtime.Scripting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

namespace Obdenix.Runtime.Web.Core
{
    /// <summary>
    /// Lua `obdenixHub` global: checks the connection to the runtime's <see cref="RuntimeApplication.ObdenixHubUrl"/>
    /// and sends alerts to it. Failures are logged and never break the calling script.
    /// </summary>
    internal sealed class WebObdenixHubUserData : DynamicUserData<object>
    {
        public WebObdenixHubUserData()
            : base(new object()) { }

        /// <summary>True when GET {url}/api/HubConnectionManager/GetHubInfo with the group key succeeds and the answer
        /// carries no errors. Never throws - a timeout or dead URL gives false.</summary>
        [MoonSharpVisible(true)]
        public bool CheckConnection()
        {
            string url = RuntimeApplication.Current.ObdenixHubUrl;
            // With no URL set, no request is sent and the result is false.
            if (string.IsNullOrEmpty(url)) return false;
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get,
                    url.TrimEnd('/') + "/api/HubConnectionManager/GetHubInfo");
                request.Headers.Add("UserGroupKey", RuntimeApplication.Current.ObdenixHubUserGroupKey ?? string.Empty);
                // A synchronous Send blocks the script thread for up to the 5-second timeout.
                using var response = _http.Send(request);
                if (!response.IsSuccessStatusCode) return false;
                // An answer that doesn't parse counts as not recognized.
                using var reader = new StreamReader(response.Content.ReadAsStream());
                using var body = System.Text.Json.JsonDocument.Parse(reader.ReadToEnd());
                // A missing Errors member, or one that is not an array, counts as success.
                return !body.RootElement.TryGetProperty("Errors", out var errors)
                    || errors.ValueKind != System.Text.Json.JsonValueKind.Array
                    || errors.GetArrayLength() == 0;
            }
            catch (Exception) { return false; }
        }

        [MoonSharpVisible(true)]
        public string GetUrl() => RuntimeApplication.Current.ObdenixHubUrl ?? string.Empty;

        [MoonSharpVisible(true)]
        public void SetUrl(string url) => RuntimeApplication.Current.ObdenixHubUrl = url;

        [MoonSharpVisible(true)]
        public void SetGroupKey(string groupKey) => RuntimeApplication.Current.ObdenixHubUserGroupKey = groupKey;

        /// <summary>
        /// Priorities are 0 for info, 1 for warning and 2 for problem.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool SendInfo(string message) => Notify(message, 0);

        [MoonSharpVisible(true)]
        public bool SendWarning(string message) => Notify(message, 1);

        [MoonSharpVisible(true)]
        public bool SendProblem(string message) => Notify(message, 2);

        /// <summary>Device identity for the Hub: the configured <see cref="RuntimeApplication.HostName"/>, with
        /// <see cref="System.Net.Dns.GetHostName"/> as the fallback.</summary>
        private static string BoxName()
        {
            // An empty configured name counts as unset.
            var configured = RuntimeApplication.Current.HostName;
            if (!string.IsNullOrEmpty(configured)) return configured;
            try { return System.Net.Dns.GetHostName(); }
            catch (System.Net.Sockets.SocketException) { return string.Empty; }
        }

        // Sends the message with its priority, the box name and the BoxID from the runtime properties.
        private static bool Notify(string message, int priority)
        {
            string url = RuntimeApplication.Current.ObdenixHubUrl;
            if (string.IsNullOrEmpty(url)) return false;
            try
            {
                string body = System.Text.Json.JsonSerializer.Serialize(new
                {
                    BoxName = BoxName(),
                    Message = message ?? string.Empty,
                    Priority = priority,
                    BoxID = WebRuntimeProperties.Values.GetValueOrDefault("BoxID", string.Empty),
                });
                using var request = new HttpRequestMessage(HttpMethod.Post, url.TrimEnd('/') + "/api/NotificationManager/Notify") { Content = new StringContent(body, Encoding.UTF8, "application/json") };
                request.Headers.Add("UserGroupKey", RuntimeApplication.Current.ObdenixHubUserGroupKey ?? string.Empty);
                using var response = _http.Send(request);
                if (!response.IsSuccessStatusCode)
                {
                    Log.Warning($"The Hub refused the alert: {response.StatusCode}.");
                    return false;
                }
                // An Errors member in the body means the alert did not get through.
                using var reader = new StreamReader(response.Content.ReadAsStream());
                using var answer = System.Text.Json.JsonDocument.Parse(reader.ReadToEnd());
                if (answer.RootElement.TryGetProperty("Errors", out var errors)
                    && errors.ValueKind == System.Text.Json.JsonValueKind.Array
                    && errors.GetArrayLength() > 0)
                {
                    // Only the first error is logged.
                    Log.Warning($"The Hub refused the alert: {errors[0]}.");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Warning("Could not send the alert to the Hub: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Declared after the methods that use it; a static field is set before any static or
        /// instance member runs, so the order here does not matter.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
    }
}
