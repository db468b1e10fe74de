using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Obdenix.Runtime.Json;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Gets a bearer token through a configurable HTTP request. The token is cached and fetched
    /// again according to RenewMode.
    /// </summary>
    public class WebAuthTokenRequest : HeaderBasedWebAuth
    {
        // Token cache
        private string _token;
        private DateTime? _expiresUtc;
        private DateTime _acquiredUtc;

        /// <summary>Endpoint to request token from. May contain {{expressions}}.</summary>
        public string TokenUrl { get; set; }

        /// <summary>HTTP method used for the token request. Default: POST.</summary>
        public string TokenHttpMethod { get; set; } = "POST";

        /// <summary>Headers for the token request. Values may contain {{expressions}}.</summary>
        [JsonConverter(typeof(PasswordDictionaryJsonConverter))]
        public Dictionary<string, string> TokenHeaders { get; set; }
            = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>Body of the token request. May contain {{expressions}}.</summary>
        [JsonConverter(typeof(PasswordJsonConverter))]
        public string TokenBody { get; set; }

        /// <summary>
        /// Optional JSONPath (e.g. "$.access_token") to extract the token from the
        /// response body. If empty, the full response body is used as token.
        /// </summary>
        public string TokenPath { get; set; }

        /// <summary>When / how often the token is requested again.</summary>
        public TokenRenewMode RenewMode { get; set; }

        /// <summary>Interval in minutes for RenewModes where this applies.</summary>
        public int RenewIntervalMinutes { get; set; } = 30;

        /// <summary>Accept untrusted (e.g. self-signed) TLS certificates. Default: false.</summary>
        [JsonIgnore]
        public bool AcceptUntrustedCertificates { get; set; }

        // Always blocking variant for legacy callers. Async callers should use GetTokenAsync.
        [JsonIgnore]
        public override string Parameter
        {
            // Blocks the calling thread until the lock is free and any running request has
            // finished.
            get => GetTokenAsync(false, false).ConfigureAwait(false).GetAwaiter().GetResult();
            set { /* read-only for token request */ }
        }

        /// <summary>
        /// One request at a time. Concurrent callers wait, then usually receive the token the first
        /// caller cached.
        /// </summary>
        private readonly SemaphoreSlim _renewLock = new SemaphoreSlim(1, 1);

        // {{expression}}-Auswertungen je Quelltext cachen, damit pro Token-Abruf
        // nicht jedes Mal ein temporäres Skriptobjekt neu geparst wird.
        private readonly Dictionary<string, PreparedText> _preparedTexts = new Dictionary<string, PreparedText>();

        /// <summary>
        /// Requests the token. Thread-safe: runs under a lock,
        /// renewal decisions are cached.
        /// </summary>
        public async Task<string> GetTokenAsync(bool forceRenew, bool isReload = false)
        {
            await _renewLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // forceRenew skips the renewal check and always requests a new token.
                if (!forceRenew && !TokenRequestHelper.NeedsRenewal(
                        RenewMode, _token, _expiresUtc, _acquiredUtc,
                        RenewIntervalMinutes, isReload, DateTime.UtcNow))
                {
                    return _token;
                }

                var headers = new List<KeyValuePair<string, string>>();
                // Null TokenHeaders count as none. Header values are evaluated before the URL and
                // the body.
                foreach (var kvp in TokenHeaders ?? new Dictionary<string, string>())
                {
                    headers.Add(new KeyValuePair<string, string>(kvp.Key, await EvalAsync(kvp.Value).ConfigureAwait(false)));
                }

                var tokenUrl = await EvalAsync(TokenUrl).ConfigureAwait(false);
                var tokenBody = await EvalAsync(TokenBody).ConfigureAwait(false);

                var result = await TokenRequestHelper.RequestTokenAsync(
                    tokenUrl,
                    TokenHttpMethod,
                    headers,
                    tokenBody,
                    TokenPath,
                    AcceptUntrustedCertificates).ConfigureAwait(false);

                // The cache changes only after a successful request. On any exception the previous
                // token stays, and the lock is still released in finally.
                _token = result.Token;
                _expiresUtc = result.ExpiresUtc;
                _acquiredUtc = result.AcquiredUtc;
                string msg = result.ExpiresUtc.HasValue
                    ? $"Token request: new token received, valid until {result.ExpiresUtc.Value.ToLocalTime():G} (read from \"{result.ExpirySource}\")."
                    : "Token request: new token received, no expiry found.";
                Obdenix.Common.Logging.Log.Info(msg);

                return _token;
            }
            catch (TokenRequestException ex)
            {
                // Only TokenRequestException is logged here. Other exceptions propagate unlogged.
                Obdenix.Common.Logging.Log.Error("Token request: " + ex.Message);
                throw;
            }
            finally
            {
                _renewLock.Release();
            }
        }

        private async Task<string> EvalAsync(string text)
        {
            // Text without code or parameters, including null and empty text, is returned
            // unchanged.
            if (string.IsNullOrEmpty(text) || !ScriptHelper.ContainsCodeOrParameter(text))
            {
                return text;
            }
            // Only reached from GetTokenAsync under _renewLock, so this dictionary needs no lock
            // of its own. It holds one entry per distinct source text.
            if (!_preparedTexts.TryGetValue(text, out var prepared))
            {
                prepared = await ScriptHelper.PrepareEvalTextAsync(text, true).ConfigureAwait(false);
                _preparedTexts[text] = prepared;
            }
            return await ScriptHelper.EvalPreparedTextAsync(prepared).ConfigureAwait(false);
        }

        public WebAuthTokenRequest()
        {
            Scheme = "Bearer";
        }
    }
}
