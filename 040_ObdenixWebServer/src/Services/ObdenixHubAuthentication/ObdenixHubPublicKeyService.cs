using Newtonsoft.Json;
using Obdenix.WebServer.Core;

namespace Obdenix.WebServer.Services.ObdenixHubAuthentication
{
    public class ObdenixHubPublicKey
    {
        public string Url { get; set; }

        public string PublicKey { get; set; }
    }

    public static class ObdenixHubPublicKeyService
    {
        private const string ObdenixHubPublicKeysFileName = "ObdenixHubPublicKeys.json";
        private static string _obdenixHubPublicKeysFilePath;
        /// <summary>
        /// Every read and write of this list happens while holding the semaphore, so calls never
        /// overlap.
        /// </summary>
        private static List<ObdenixHubPublicKey> _obdenixHubPublicKeys;
        /// <summary>
        /// A count of 1 makes the semaphore a single async lock across all methods.
        /// </summary>
        private static readonly SemaphoreSlim _obdenixHubPublicKeySemaphore = new(1, 1);

        /// <summary>
        /// Must run before any other method; until then the list and file path are null.
        /// </summary>
        public static async Task InitializeObdenixHubKeysAsync()
        {
            await _obdenixHubPublicKeySemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                _obdenixHubPublicKeysFilePath = Path.Combine(Constants.ObdenixUserLocalStateDir, ObdenixHubPublicKeysFileName);
                var fileInfo = new FileInfo(_obdenixHubPublicKeysFilePath);
                if (!fileInfo.Exists)
                {
                    // Creates an empty file so the first read succeeds; an empty file loads as an
                    // empty list.
                    await using var _ = File.Create(_obdenixHubPublicKeysFilePath);
                }

                await FetchObdenixHubPublicKeysAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
                _obdenixHubPublicKeys ??= new List<ObdenixHubPublicKey>();
            }
            finally
            {
                _obdenixHubPublicKeySemaphore.Release();
            }
        }

        /// <summary>
        /// Asynchronously adds or updates a Obdenix Hub public key.
        /// </summary>
        /// <param name="url">The URL of the Obdenix Hub.</param>
        /// <param name="publicKey">The public key to add or update.</param>
        public static async Task AddOrUpdateObdenixHubKeyAsync(string url, string publicKey)
        {
            url.ThrowIfNullOrEmpty(nameof(url));
            publicKey.ThrowIfNullOrEmpty(nameof(publicKey));
            await _obdenixHubPublicKeySemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var existingUser = _obdenixHubPublicKeys.FirstOrDefault(u => u.Url.Trim('\\').Equals(url.Trim('\\'), StringComparison.OrdinalIgnoreCase));
                if (existingUser != null)
                {
                    existingUser.PublicKey = publicKey;
                }
                else
                {
                    var newUser = new ObdenixHubPublicKey { Url = url, PublicKey = publicKey };
                    _obdenixHubPublicKeys.Add(newUser);
                }
                // Saves to disk, then reloads, so the list always matches the file content.
                await ObdenixHubPublicKeysPushChangesAsync().ConfigureAwait(false);
            }
            finally
            {
                _obdenixHubPublicKeySemaphore.Release();
            }
        }

        /// <summary>
        /// Asynchronously removes a Obdenix Hub public key by URL.
        /// </summary>
        /// <param name="url">The URL of the Obdenix Hub to remove.</param>
        public static async Task RemoveObdenixHubKeyAsync(string url)
        {
            url.ThrowIfNullOrEmpty(nameof(url));
            await _obdenixHubPublicKeySemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var existingUser = _obdenixHubPublicKeys.FirstOrDefault(u => u.Url.Trim('\\').Equals(url.Trim('\\'), StringComparison.OrdinalIgnoreCase));
                if (existingUser != null)
                {
                    _obdenixHubPublicKeys.Remove(existingUser);
                }

                // Writes the file even when no entry matched, so removing an unknown URL only
                // rewrites the same content.
                await ObdenixHubPublicKeysPushChangesAsync().ConfigureAwait(false);
            }
            finally
            {
                _obdenixHubPublicKeySemaphore.Release();
            }
        }

        /// <summary>
        /// Asynchronously retrieves the Obdenix Hub public key for a given URL.
        /// </summary>
        /// <param name="url">The URL of the Obdenix Hub.</param>
        /// <returns>The Obdenix Hub public key or <c>null</c> if not found.</returns>
        public static async Task<ObdenixHubPublicKey?> GetKeyAsync(string url)
        {
            url.ThrowIfNullOrEmpty(nameof(url));
            await _obdenixHubPublicKeySemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // Returns the stored object itself, so changing it changes the cached list without
                // saving it.
                return _obdenixHubPublicKeys.FirstOrDefault(u => u.Url.Trim('\\').Equals(url.Trim('\\'), StringComparison.OrdinalIgnoreCase));
            }
            finally
            {
                _obdenixHubPublicKeySemaphore.Release();
            }
        }

        /// <summary>
        /// Asynchronously retrieves all Obdenix Hub public keys.
        /// </summary>
        /// <returns>A list of Obdenix Hub public keys.</returns>
        public static async Task<List<ObdenixHubPublicKey>> GetAllKeysAsync()
        {
            await _obdenixHubPublicKeySemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // Returns a copy of the list, so callers can change it without touching the cache;
                // the entries are still shared.
                return _obdenixHubPublicKeys.ToList();
            }
            finally
            {
                _obdenixHubPublicKeySemaphore.Release();
            }
        }

        /// <summary>
        /// Asynchronously saves changes to the Obdenix Hub public keys.
        /// </summary>
        private static async Task ObdenixHubPublicKeysPushChangesAsync()
        {
            var json = JsonConvert.SerializeObject(_obdenixHubPublicKeys, Formatting.Indented);
            await File.WriteAllTextAsync(_obdenixHubPublicKeysFilePath, json).ConfigureAwait(false);
            await FetchObdenixHubPublicKeysAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Asynchronously fetches the Obdenix Hub public keys from the file system.
        /// </summary>
        private static async Task FetchObdenixHubPublicKeysAsync()
        {
            // Replaces the whole list with what is in the file, so edits made only in memory are
            // lost.
            var json = await File.ReadAllTextAsync(_obdenixHubPublicKeysFilePath).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(json))
            {
                _obdenixHubPublicKeys = new List<ObdenixHubPublicKey>();
                return;
            }

            _obdenixHubPublicKeys = JsonConvert.DeserializeObject<List<ObdenixHubPublicKey>>(json) ?? new List<ObdenixHubPublicKey>();
        }
    }
}
