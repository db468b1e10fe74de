using System;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Result of a token request, with optional expiry details.
    /// </summary>
    public class TokenRequestResult
    {
        public string? Token { get; set; }

        /// <summary>
        /// Expiry time in UTC, if known (null otherwise).
        /// </summary>
        public DateTime? ExpiresUtc { get; set; }

        /// <summary>
        /// Where the expiry was determined from, or null if unknown.
        /// </summary>
        public string? ExpirySource { get; set; }

        /// <summary>
        /// When this token was acquired (UTC).
        /// </summary>
        public DateTime AcquiredUtc { get; set; }
    }

    /// <summary>
    /// Raised when a token cannot be obtained; the inner exception carries the underlying cause.
    /// </summary>
    public class TokenRequestException : Exception
    {
        public TokenRequestException(string message) : base(message)
        {
        }

        public TokenRequestException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
