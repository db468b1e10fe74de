/*
 * Reports whether each box is reachable, caching each answer for ten seconds and letting
 * concurrent callers for the same box share one fetch. GetStatesAsync starts one lookup per box
 * and collects the results by box id. Each lookup checks the cache first, then joins or starts the
 * in-flight fetch for that box id. A box counts as online when the info request returns without
 * throwing; both outcomes are cached.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Caching.Memory;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.BoxConnection.Models;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.Services
{
    public sealed record BoxStateResult(int BoxId, bool IsOnline, DateTimeOffset FetchedAt);

    public sealed class BoxStateFactory : IBoxStateFactory
    {

        private IMemoryCache _cache;
        private ObdenixBoxConnection _obdenixBoxConnection;

        /// <summary>
        /// GetOrAdd may build more than one Lazy under a race, but only the stored one is ever
        /// evaluated, so each box has at most one fetch running.
        /// </summary>
        private readonly ConcurrentDictionary<int, Lazy<Task<BoxStateResult>>> _inFlight = new();

        public BoxStateFactory(IMemoryCache cache, ObdenixBoxConnection obdenixBoxConnection)
        {
            _cache = cache;
            _obdenixBoxConnection = obdenixBoxConnection;
        }

        private async Task<BoxStateResult> GetStateAsync((Box box, UserGroupBox groupBox) boxItem)
        {
            if (_cache.TryGetValue(CacheKey(boxItem.box.BoxId), out BoxStateResult state))
                return state;

            var lazy = _inFlight.GetOrAdd(boxItem.box.BoxId, _ => new Lazy<Task<BoxStateResult>>(
                () => FetchAndCacheAsync(boxItem),
                isThreadSafe: true));

            try
            {
                return await lazy.Value.ConfigureAwait(false);
            }
            finally
            {
                // The entry is removed only once its task has finished, so callers still waiting
                // keep sharing it; later calls are then served from the cache entry the fetch
                // wrote.
                if (lazy != null &&
                    lazy.IsValueCreated &&
                    lazy.Value is { IsCompleted: true })
                {
                    _inFlight.TryRemove(boxItem.box.BoxId, out _);
                }
            }
        }

        public async Task<IReadOnlyDictionary<int, BoxStateResult>> GetStatesAsync(
            List<(Box box, UserGroupBox groupBox)> boxes)
        {
            var tasks = boxes.Select(GetStateAsync).ToArray();
            var results = await Task.WhenAll(tasks).ConfigureAwait(false);
            // A box listed twice yields two results with the same id, and ToDictionary then
            // throws.
            return results.ToDictionary(r => r.BoxId, r => r);
        }

        private async Task<BoxStateResult> FetchAndCacheAsync((Box box, UserGroupBox groupBox) boxItem)
        {
            try
            {

                var isOnline = false;
                await _obdenixBoxConnection.GetBoxInfoAsync(new BoxConnectionInfo(boxItem.box,
                    boxItem.groupBox));
                // This line is reached only if GetBoxInfoAsync did not throw; the info it returns
                // is not used.
                isOnline = true;

                var result = new BoxStateResult(boxItem.box.BoxId, isOnline, DateTimeOffset.UtcNow);
                _cache.Set(CacheKey(boxItem.box.BoxId), result,
                    TimeSpan.FromSeconds(10));
                return result;
            }
            catch
            {
                var result = new BoxStateResult(boxItem.box.BoxId, false, DateTimeOffset.UtcNow);
                _cache.Set(CacheKey(boxItem.box.BoxId), result,
                    TimeSpan.FromSeconds(10));
                return result;
            }
        }

        private static string CacheKey(int boxId) => $"box-state::{boxId}";
    }
}
