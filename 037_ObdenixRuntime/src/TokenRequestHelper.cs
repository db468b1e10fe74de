using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Protocol-free helper for token requests. Asks a token-issuing endpoint, pulls the
    /// token out of the answer and works out when it needs to be requested again.
    ///
    /// It opens its own <see cref="HttpClient"/> for every request.
    ///
    /// Only plain client-credentials-style token requests are supported: form body or
    /// raw JSON body, own Content-Type, a JSON answer with an access_token at some
    /// &lt;dot.path&gt;. No refresh_token, no code flow, no PKCE, no certificate auth,
    /// no HTTP Basic assembly (write it as header/value if you need it).
    /// </summary>
    public static class TokenRequestHelper
    {
        /// <summary>Safety margin for a token's own expiry: renewed this long before it dies.</summary>
        static readonly TimeSpan ExpiryBuffer = TimeSpan.FromSeconds(30);

        /// <summary>Top-level keys of the answer tried for "seconds until the token dies", first wins.</summary>
        static readonly string[] ExpiresInNames = { "expires_in", "expiresIn" };

        /// <summary>Top-level keys of the answer tried for "the token dies at this point in time", first wins.</summary>
        static readonly string[] ExpiresAtNames = { "validUntil", "valid_until", "expires", "expires_at", "expiresAt", "expiration" };

        /// <summary>
        /// Carries out a single token request and returns the token with its expiry.
        /// </summary>
        /// <param name="tokenUrl">Absolute URL of the token endpoint.</param>
        /// <param name="httpMethod">Method of the request - GET when empty.</param>
        /// <param name="headers">Request headers. A Content-Type row is not added to the request but wins over the guessed one.</param>
        /// <param name="body">Request body, sent verbatim; empty or null means no body. Not sent with GET.</param>
        /// <param name="tokenPath">&lt;dot.path&gt; of the token inside the JSON answer; empty is a plain text answer.</param>
        /// <param name="acceptUntrustedCertificates">Accepts any server certificate - for self-signed test endpoints.</param>
        /// <param name="cancellationToken">Cancellation of the request.</param>
        /// <exception cref="TokenRequestException">The request failed or the answer carried no token - the message is user-facing.</exception>
        public static async Task<TokenRequestResult> RequestTokenAsync(
            string tokenUrl,
            string httpMethod,
            IEnumerable<KeyValuePair<string, string>> headers,
            string body,
            string tokenPath,
            bool acceptUntrustedCertificates,
            CancellationToken cancellationToken = default)
        {
            // The trimmed URL is used, but the message shows the input as given.
            if (string.IsNullOrWhiteSpace(tokenUrl) || !Uri.TryCreate(tokenUrl.Trim(), UriKind.Absolute, out Uri target))
                throw new TokenRequestException("The token URL \"" + (tokenUrl ?? string.Empty) + "\" is not a valid absolute URL.");

            // No cookie state is kept between requests, and gzip or deflate answers are decoded
            // before being read as text.
            using var handler = new HttpClientHandler
            {
                UseCookies = false,
                AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate
            };
            ApplyCertificatePolicy(handler, acceptUntrustedCertificates);

            using var client = new HttpClient(handler);
            using var request = new HttpRequestMessage(
                string.IsNullOrWhiteSpace(httpMethod) ? HttpMethod.Get : new HttpMethod(httpMethod.Trim().ToUpperInvariant()),
                target);

            string contentTypeRow = null;
            foreach (var header in headers ?? Enumerable.Empty<KeyValuePair<string, string>>())
            {
                if (string.IsNullOrWhiteSpace(header.Key))
                    continue;

                // Content-Type belongs to the content headers, so it is held back; with several
                // rows the last wins, and it is dropped when no body is sent.
                if (header.Key.Trim().Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    contentTypeRow = header.Value;
                else
                    request.Headers.TryAddWithoutValidation(header.Key.Trim(), header.Value ?? string.Empty);
            }

            // GET never carries a body, even when one is configured.
            if (request.Method != HttpMethod.Get && !string.IsNullOrEmpty(body))
            {
                request.Content = new StringContent(body, Encoding.UTF8);
                // This replaces StringContent's default text/plain; charset=utf-8, so a charset
                // appears only when the configured row carries one. A malformed row throws
                // FormatException, not TokenRequestException.
                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentTypeRow ?? GuessContentType(body));
            }

            HttpResponseMessage response;
            try
            {
                // Only HttpRequestException is wrapped; cancellation and timeouts propagate as
                // TaskCanceledException.
                response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException e)
            {
                throw new TokenRequestException("The token URL could not be reached: " + GetInnermostMessage(e), e);
            }

            using (response)
            {
                // The body is read before the status check so error messages can quote it.
                var responseText = response.Content != null
                    ? await response.Content.ReadAsStringAsync().ConfigureAwait(false)
                    : string.Empty;

                if (!response.IsSuccessStatusCode)
                    throw new TokenRequestException(
                        $"The token URL answered {(int)response.StatusCode} {response.ReasonPhrase}{FormatResponseSnippet(responseText)}");

                // The clock is read after the answer arrives, so expires_in counts from receipt.
                return ReadTokenResponse(responseText, tokenPath, DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Pulls the token and its expiry out of a token answer. Pure and clock-free
        /// (the clock is a parameter) so it tests the same way everywhere.
        ///
        /// Without a path the whole answer is the token, trimmed - the minority that
        /// hand out a bare string. With a path the answer has to be JSON and the value
        /// found there becomes the token.
        ///
        /// Expiry, first match wins, no hierarchy:
        /// the token's own exp claim when the token is a JWT, otherwise a
        /// response field - expires_in as a lifetime in seconds, validUntil/expires/etc.
        /// as an absolute point in time (local times come back as UTC). Nothing found
        /// leaves the expiry empty.
        /// </summary>
        /// <exception cref="TokenRequestException">The answer has no token at &lt;path&gt; - the message is user-facing.</exception>
        public static TokenRequestResult ReadTokenResponse(string responseText, string tokenPath, DateTime nowUtc)
        {
            string answer = (responseText ?? string.Empty).Trim();

            JToken root = null;
            // Only answers led by a brace, bracket or quote are parsed, so a bare number or word
            // stays plain text; a parse failure leaves root null and the raw text is still usable
            // without a path.
            if (answer.StartsWith("{", StringComparison.Ordinal) || answer.StartsWith("[", StringComparison.Ordinal) || answer.StartsWith("\"", StringComparison.Ordinal))
            {
                try
                {
                    root = JToken.Parse(answer);
                }
                catch (JsonException)
                {
                    root = null;
                }
            }

            string token;
            if (string.IsNullOrWhiteSpace(tokenPath))
            {
                // no path: the minority of endpoints that answer with a bare string
                token = root is JValue value && value.Type == JTokenType.String
                    ? value.Value<string>()
                    : answer;
            }
            else
            {
                if (root == null)
                    throw new TokenRequestException("The answer of the token URL is not JSON, so \"" + tokenPath + "\" cannot be read from it" + FormatResponseSnippet(answer));

                var selected = root.SelectToken(tokenPath.Trim());
                // Objects and arrays are rejected, so the path must end at a scalar; a number
                // there becomes its text form, e.g. 123 gives "123".
                if (selected == null || selected.Type == JTokenType.Null || selected is JContainer)
                    throw new TokenRequestException("The answer of the token URL has no value at \"" + tokenPath + "\"" + FormatResponseSnippet(answer));

                token = selected.Value<string>();
            }

            // Also catches a path that leads to an empty or whitespace string.
            if (string.IsNullOrWhiteSpace(token))
                throw new TokenRequestException("The token URL answered without a token.");

            var result = new TokenRequestResult
            {
                Token = token.Trim(),
                AcquiredUtc = nowUtc
            };

            // A JWT's own exp outranks any response field, even when the answer also carries
            // expires_in.
            if (TryReadJwtExpiry(result.Token, out DateTime jwtExpiry))
            {
                result.ExpiresUtc = jwtExpiry;
                result.ExpirySource = "exp";
            }
            else if (root is JObject rootObject && TryReadResponseExpiry(rootObject, nowUtc, out DateTime responseExpiry, out string responseExpirySource))
            {
                result.ExpiresUtc = responseExpiry;
                result.ExpirySource = responseExpirySource;
            }

            return result;
        }

        /// <summary>
        /// Whether the endpoint has to be asked for a fresh token. Pure.
        /// </summary>
        /// <param name="mode">When the token is renewed.</param>
        /// <param name="token">Token on hand - empty always needs renewal.</param>
        /// <param name="expiresUtc">Expiry of that token, or null when unknown.</param>
        /// <param name="acquiredUtc">When the token was received.</param>
        /// <param name="renewIntervalMinutes">Interval for FixedInterval - floored at one minute.</param>
        /// <param name="isReload">Whether this is a reload - only that resolves BeforeEveryReload.</param>
        /// <param name="nowUtc">Current UTC time.</param>
        public static bool NeedsRenewal(TokenRenewMode mode, string token, DateTime? expiresUtc, DateTime acquiredUtc, int renewIntervalMinutes, bool isReload, DateTime nowUtc)
        {
            // Empty means renew regardless of mode or expiry.
            if (string.IsNullOrEmpty(token))
                return true;

            switch (mode)
            {
                case TokenRenewMode.BeforeEveryReload:
                    // Expiry is ignored here: a reload always renews, any other check never does,
                    // even for a dead token.
                    return isReload;

                case TokenRenewMode.FixedInterval:
                    // Zero or negative intervals are raised to one minute.
                    return nowUtc >= acquiredUtc.AddMinutes(Math.Max(1, renewIntervalMinutes));

                default: // OnExpiry and anything unknown
                    // With an expiry of 12:00:00 renewal starts at 11:59:30; an unknown expiry
                    // never triggers renewal in this mode.
                    return expiresUtc.HasValue && nowUtc >= expiresUtc.Value - ExpiryBuffer;
            }
        }

        /// <summary>
        /// Reads the exp claim (seconds since epoch, UTC) out of a JWT and converts it.
        /// False when the token is no JWT or carries no exp - expiry then comes from the
        /// response fields.
        /// </summary>
        public static bool TryReadJwtExpiry(string token, out DateTime expiresUtc)
        {
            expiresUtc = default;

            var segments = token?.Split('.');
            // Only three-part tokens are treated as JWTs; five-part tokens return false.
            if (segments == null || segments.Length != 3)
                return false;

            try
            {
                var payload = segments[1].Replace('-', '+').Replace('_', '/');
                // Restores the base64 padding that base64url drops; a 10-character payload gets 2
                // '=' to reach 12, and a length already divisible by 4 gets none.
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');

                var claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
                var exp = claims["exp"];
                // An exp sent as a string counts as no exp.
                if (exp == null || (exp.Type != JTokenType.Integer && exp.Type != JTokenType.Float))
                    return false;

                expiresUtc = DateTimeOffset.FromUnixTimeSeconds((long)exp.Value<double>()).UtcDateTime;
                return true;
            }
            catch (Exception)
            {
                // Any decoding, JSON or range failure means "not a readable JWT", so the response
                // fields get their turn.
                return false;
            }
        }

        /// <summary>
        /// Expiry from the response body - expires_in as a lifetime in seconds, validUntil/
        /// expires/etc. as a point in time (local times come back as UTC). False when
        /// neither a known name nor a matching value is there.
        /// </summary>
        static bool TryReadResponseExpiry(JObject root, DateTime nowUtc, out DateTime expiresUtc, out string source)
        {
            expiresUtc = default;
            source = null;

            foreach (var name in ExpiresInNames)
            {
                // Names match case-insensitively, and every lifetime name is tried before any
                // point-in-time name.
                var value = root.GetValue(name, StringComparison.OrdinalIgnoreCase);
                double seconds;
                // Numbers and numeric strings both pass, since the value's text is parsed. Zero or
                // negative lifetimes fall through to the next name and then to the absolute names.
                // expires_in 3600 received at 10:00:00 gives 11:00:00.
                if (value != null && double.TryParse(value.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds) && seconds > 0)
                {
                    expiresUtc = nowUtc.AddSeconds(seconds);
                    source = name;
                    return true;
                }
            }

            foreach (var name in ExpiresAtNames)
            {
                var value = root.GetValue(name, StringComparison.OrdinalIgnoreCase);
                if (value == null)
                    continue;

                // Json.NET's default parsing turns ISO-looking strings into Date tokens, so most
                // textual expiry values arrive here rather than at the string parse below;
                // offset-bearing values come back with Kind Local, which ToUtc converts.
                if (value.Type == JTokenType.Date)
                {
                    expiresUtc = ToUtc(value.Value<DateTime>());
                    source = name;
                    return true;
                }

                if (value.Type == JTokenType.Integer || value.Type == JTokenType.Float)
                {
                    // positive numbers count as epoch seconds, or epoch millis when very large
                    if (value.Value<double>() > 0)
                    {
                        var number = (long)value.Value<double>();
                        // Values above 100000000000 are read as milliseconds: 1700000000 stays
                        // seconds, while 1700000000000 is taken as milliseconds for the same
                        // instant. Fractions are truncated first.
                        expiresUtc = number > 100000000000 ? DateTimeOffset.FromUnixTimeMilliseconds(number).UtcDateTime : DateTimeOffset.FromUnixTimeSeconds(number).UtcDateTime;
                        source = name;
                        return true;
                    }
                }

                // Text without an offset is taken as UTC; negative numbers from above also land
                // here.
                if (DateTimeOffset.TryParse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out DateTimeOffset parsed))
                {
                    expiresUtc = parsed.UtcDateTime;
                    source = name;
                    return true;
                }
            }

            return false;
        }

        /// <summary>Kind-aware conversion - Kind Unspecified counts as UTC.</summary>
        static DateTime ToUtc(DateTime value)
        {
            switch (value.Kind)
            {
                case DateTimeKind.Utc:
                    return value;
                case DateTimeKind.Local:
                    return value.ToUniversalTime();
                default:
                    // Only the Kind changes; the clock value is kept as is.
                    return DateTime.SpecifyKind(value, DateTimeKind.Utc);
            }
        }

        /// <summary>
        /// JSON for brace-led bodies, form-urlencoded for key=value shapes, plain text as
        /// fallback. Only used when no Content-Type row is configured - an explicitly
        /// configured one always wins.
        /// </summary>
        static string GuessContentType(string body)
        {
            var trimmed = body.TrimStart();
            if (trimmed.StartsWith("{", StringComparison.Ordinal) || trimmed.StartsWith("[", StringComparison.Ordinal))
                return "application/json";

            // "grant_type=x&scope=y" counts as a form, but any space falls back to text/plain.
            if (trimmed.Contains('=') && !trimmed.Contains(' '))
                return "application/x-www-form-urlencoded";

            return "text/plain";
        }

        /// <summary>Snippet of the answer for error messages - ": ..." or "." for an empty answer.</summary>
        static string FormatResponseSnippet(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return ".";

            var trimmed = text.Trim();
            // Capped at 200 characters so large error pages don't flood the message.
            return ": " + (trimmed.Length > 200 ? trimmed.Substring(0, 200) + "..." : trimmed);
        }

        static string GetInnermostMessage(Exception e)
        {
            // The innermost message names the actual cause, such as a DNS or socket error, instead
            // of the generic wrapper text.
            while (e.InnerException != null)
                e = e.InnerException;

            return e.Message;
        }

        /// <summary>
        /// True makes the handler accept any server certificate (self-signed test
        /// endpoints), false leaves the handler's default untouched.
        /// </summary>
        public static void ApplyCertificatePolicy(HttpClientHandler handler, bool acceptUntrustedCertificates)
        {
            // A null handler is ignored without error.
            if (handler == null || !acceptUntrustedCertificates)
                return;

            // Replaces any callback already set on the handler.
            handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
        }
    }
}
