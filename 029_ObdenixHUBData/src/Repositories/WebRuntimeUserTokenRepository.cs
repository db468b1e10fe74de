using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
    /// <summary>
    /// Per-user downstream bearer tokens for Obdenix Web Runtime.
    /// </summary>
    public sealed class WebRuntimeUserEntitlement
    {
        public int TokenId { get; init; }
        public int UserId { get; init; }
        public string UserName { get; init; }
        public bool IsLicensed { get; init; }
        public bool IsMappedToInstance { get; init; }
    }

    /// <summary>
    /// Keeps the web-runtime bearer tokens, one row per issued token, each tied to a user.
    /// </summary>
    public class WebRuntimeUserTokenRepository : Repository<ObdenixLinkUserToken>
    {
        public WebRuntimeUserTokenRepository(ObdenixHubDataBaseContext context) : base(context) { }

        /// <summary>
        /// How often <see cref="ObdenixLinkUserToken.LastSeen"/> is written back per token.
        /// </summary>
        private static readonly TimeSpan LastSeenWriteInterval = TimeSpan.FromHours(1);

        /// <summary>
        /// Prolongs the token TTL (sliding expiration). Throttled·only
        /// writes when <see cref="LastSeenWriteInterval"/> has elapsed since the last touch,
        /// so the proxy hot path does not hammer the database.
        /// </summary>
        public async Task TouchAsync(int tokenId, string ipAddress, string userAgent)
        {
            var now = DateTime.UtcNow;
            var token = await Context.ObdenixLinkUserTokens
                .FirstOrDefaultAsync(t => t.ObdenixLinkUserTokenId == tokenId)
                .ConfigureAwait(false);
            // Missing tokens are ignored silently. A touch within one hour of the last write is
            // dropped, so LastSeen can trail real use by up to an hour.
            if (token == null || now - token.LastSeen < LastSeenWriteInterval) return;

            token.LastSeen = now;
            // Cuts to 64 and 512 characters so over-long header values fit in storage instead of
            // failing the save.
            token.LastIpAddress = Truncate(ipAddress, 64);
            token.LastUserAgent = Truncate(userAgent, 512);
            await Context.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The caller supplies the raw key; it is stored as given. LastSeen starts at creation
        /// time, so the first touch within an hour writes nothing.
        /// </summary>
        public async Task<ObdenixLinkUserToken> CreateAsync(int userId, string tokenKey, string ipAddress, string userAgent)
        {
            var now = DateTime.UtcNow;
            var token = new ObdenixLinkUserToken
            {
                UserId = userId,
                TokenKey = tokenKey,
                CreatedAt = now,
                LastSeen = now,
                LastIpAddress = Truncate(ipAddress, 64),
                LastUserAgent = Truncate(userAgent, 512)
            };
            await Context.ObdenixLinkUserTokens.AddAsync(token).ConfigureAwait(false);
            await Context.SaveChangesAsync().ConfigureAwait(false);
            return token;
        }

        /// <summary>
        /// Looks up a bearer token by its raw key in a single round-trip.
        /// </summary>
        public Task<WebRuntimeUserEntitlement> FindEntitlementAsync(string tokenKey, string instanceId)
        {
            // A null or empty key returns null without a query, so an empty key can never match a
            // stored row.
            if (string.IsNullOrEmpty(tokenKey)) return Task.FromResult<WebRuntimeUserEntitlement>(null);
            return Context.ObdenixLinkUserTokens
                .Where(t => t.TokenKey == tokenKey)
                .Select(t => new WebRuntimeUserEntitlement
                {
                    TokenId = t.ObdenixLinkUserTokenId,
                    UserId = t.UserId,
                    UserName = t.User.UserName,
                    IsLicensed = t.User.IsObdenixLinkUserLicensed,
                    IsMappedToInstance = instanceId != null && t.User.UserGroupUsers.Any(
                        gu => gu.UserGroup.UserGroupObdenixLinkProjects.Any(
                            m => m.ObdenixLinkProject.ObdenixLinkInstances.Any(i => i.InstanceId == instanceId)))
                })
                .AsNoTracking()
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Removes every token of the user in one statement, bypassing the change tracker. Returns
        /// the row count, which is zero when none exist.
        /// </summary>
        public Task<int> DeleteByUserAsync(int userId)
        {
            return Context.ObdenixLinkUserTokens
                .Where(t => t.UserId == userId)
                .ExecuteDeleteAsync();
        }

        /// <summary>
        /// Drops all of a user's tokens except the one just issued and returns the dropped raw token
        /// keys, so any cached web-runtime entry keyed by them can be evicted on-node.
        /// </summary>
        public async Task<List<string>> DeleteOtherTokensOfUserAsync(int userId, int keepTokenId)
        {
            // Keys are read first so the caller can evict cache entries for them; the delete alone
            // would not return them.
            var keys = await Context.ObdenixLinkUserTokens
                .Where(t => t.UserId == userId && t.ObdenixLinkUserTokenId != keepTokenId)
                .Select(t => t.TokenKey)
                .AsNoTracking()
                .ToListAsync()
                .ConfigureAwait(false);

            // Nothing to drop, so the delete round-trip is skipped and the empty list is returned.
            if (keys.Count == 0) return keys;

            // Deletes by the keys read above, so a token created for this user in between
            // survives. If two rows share a key, both go.
            await Context.ObdenixLinkUserTokens
                .Where(t => keys.Contains(t.TokenKey))
                .ExecuteDeleteAsync()
                .ConfigureAwait(false);

            return keys;
        }

        /// <summary>
        /// Revokes a single raw token by its key. Returns the owning user id (for cache eviction) or
        /// <c>null</c> if no such token existed.
        /// </summary>
        public async Task<int?> DeleteByKeyAsync(string tokenKey)
        {
            if (string.IsNullOrEmpty(tokenKey)) return null;
            var token = await Context.ObdenixLinkUserTokens
                .FirstOrDefaultAsync(t => t.TokenKey == tokenKey)
                .ConfigureAwait(false);
            if (token == null) return null;

            // Tracked removal; the entity keeps its UserId after the save, so it can still be
            // returned.
            Context.ObdenixLinkUserTokens.Remove(token);
            await Context.SaveChangesAsync().ConfigureAwait(false);
            return token.UserId;
        }

        /// <summary>
        /// Returns every raw token key together with its owning user id, for global cache eviction.
        /// </summary>
        public async Task<List<KeyValuePair<string, int>>> GetAllTokenUsersAsync()
        {
            // Loads every token row with no filter; cost grows with the total token count.
            var rows = await Context.ObdenixLinkUserTokens
                .Select(t => new { t.TokenKey, t.UserId })
                .AsNoTracking()
                .ToListAsync()
                .ConfigureAwait(false);
            return rows.Select(r => new KeyValuePair<string, int>(r.TokenKey, r.UserId)).ToList();
        }

        /// <summary>
        /// Null and empty input come back unchanged.
        /// </summary>
        private static string Truncate(string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value) || value.Length <= maxLength) return value;
            return value.Substring(0, maxLength);
        }
    }
}
