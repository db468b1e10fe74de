/*
 * Caches box user access tokens in memory, keyed by an HMAC of address, user name and password
 * under a random key created once per process, so raw credentials are not kept as keys. Callers
 * read with GetAccessToken, store a new token response with UpdateAccessToken and drop an entry
 * with InvalidateAccessToken.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using Obdenix.HUB.BoxConnection.Shared.Models;

namespace Obdenix.HUB.BoxConnection.Factories;

internal class BoxesTokenAuthFactory : IBoxesTokenAuthFactory
{
    private readonly ConcurrentDictionary<string, (string? Token, DateTime TokenExpires, DateTime CacheExpires)> _tokens = new ();
    private static readonly TimeSpan MaxCacheLifetime = TimeSpan.FromMinutes(2);
    private static readonly byte[] SecretKey = RandomNumberGenerator.GetBytes(32);

    public string? GetAccessToken(string userName, string password, string address)
    {
        var key = CreateCacheKey(address, userName, password);
        var timestamp = DateTime.UtcNow;
        // A hit needs more than a minute of token life left and an entry younger than two minutes:
        // an entry stored at 10:00 for a token expiring at 10:30 is served only until 10:02.
        return _tokens.TryGetValue(key, out var token) && token.TokenExpires > timestamp.AddMinutes(1) &&
               token.CacheExpires > timestamp
            ? token.Token
            : null;
    }

    public void UpdateAccessToken(string userName, string password, string address, BoxUserTokenResponse boxUserToken)
    {
        var key = CreateCacheKey(address, userName, password);
        _tokens[key] = (boxUserToken.Token, boxUserToken.Expires, DateTime.UtcNow.Add(MaxCacheLifetime));
    }

    public void InvalidateAccessToken(string userName, string password, string address)
    {
        _tokens.TryRemove(CreateCacheKey(address, userName, password), out _);
    }

    private static string CreateCacheKey(string address, string username, string password)
    {
        var normalized = $"{address}|{username}|{password}";
        var bytes = Encoding.UTF8.GetBytes(normalized);

        using var hmac = new HMACSHA256(SecretKey);
        return Convert.ToBase64String(hmac.ComputeHash(bytes));
    }
}
