using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Obdenix.HUB.Data.Repositories
{
    /// <summary>
    /// Repository for admin-managed Web Runtime devices (<see cref="ObdenixLinkDevice"/>).
    /// </summary>
    public class WebRuntimeDeviceRepository : Repository<ObdenixLinkDevice>
    {
        // Minimum interval between two LastSeen writes for the same device.
        private static readonly TimeSpan LastSeenWriteInterval = TimeSpan.FromHours(1);

        // 6-char pairing alphabet: excludes ambiguous glyphs (0/O, 1/I/L). Unique-probed; widens on rare exhaustion.
        private const string PairingCodeAlphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private const int PairingCodeLength = 6;

        public WebRuntimeDeviceRepository(ObdenixHubDataBaseContext context) : base(context)
        {
        }

        /// <summary>
        /// Finds the device row for the given device key, or null if no such device exists (not yet enrolled).
        /// </summary>
        public Task<ObdenixLinkDevice> FindByKeyAsync(string deviceKey)
        {
            // Null or empty keys return null without a database query.
            if (string.IsNullOrEmpty(deviceKey))
            {
                return Task.FromResult<ObdenixLinkDevice>(null);
            }
            return Context.ObdenixLinkDevices.FirstOrDefaultAsync(d => d.DeviceKey == deviceKey);
        }

        /// <summary>
        /// Race-safe self-enrollment of a device key. Returns the existing row unmodified when another request already enrolled
        /// this key (concurrent first call).
        /// </summary>
        public async Task<ObdenixLinkDevice> EnrollAsync(string deviceKey, string ipAddress, string userAgent)
        {
            DateTime now = DateTime.UtcNow;
            ObdenixLinkDevice device = new ObdenixLinkDevice
            {
                DeviceKey = deviceKey,
                PairingCode = await GenerateUniquePairingCodeAsync().ConfigureAwait(false),
                IsLicensed = false,
                FirstSeen = now,
                LastSeen = now,
                LastIpAddress = Truncate(ipAddress, 64),
                LastUserAgent = Truncate(userAgent, 512)
            };

            try
            {
                // The insert is only staged here; the unique constraint on the device key can fail
                // only when SaveChangesAsync sends it to the database.
                await Context.ObdenixLinkDevices.AddAsync(device).ConfigureAwait(false);
                await Context.SaveChangesAsync().ConfigureAwait(false);
                return device;
            }
            catch (DbUpdateException)
            {
                // Unique-key race with a sibling request: drop our pending insert and return whatever actually won (the row
                // carries that winner's pairing code, so the code the device sees never mismatches the persisted one).
                Context.Entry(device).State = Microsoft.EntityFrameworkCore.EntityState.Detached;
                // Detaching first keeps the failed insert from being re-sent by a later
                // SaveChangesAsync on this shared context.
                ObdenixLinkDevice existing = await FindByKeyAsync(deviceKey).ConfigureAwait(false);
                if (existing != null)
                {
                    return existing;
                }
                // No row exists for the key, so the failure was not the enrollment race and is
                // rethrown unchanged.
                throw;
            }
        }

        /// <summary>
        /// Records that the device was seen; written at most once per
        /// <see cref="LastSeenWriteInterval"/>, so the proxy hot path does not hammer the database.
        /// An unknown device is ignored.
        /// </summary>
        public async Task TouchAsync(int webRuntimeDeviceId, string ipAddress, string userAgent)
        {
            var now = DateTime.UtcNow;
            var device = await Context.ObdenixLinkDevices
                .FirstOrDefaultAsync(d => d.ObdenixLinkDeviceId == webRuntimeDeviceId)
                .ConfigureAwait(false);
            if (device == null || now - device.LastSeen < LastSeenWriteInterval) return;

            device.LastSeen = now;
            device.LastIpAddress = Truncate(ipAddress, 64);
            device.LastUserAgent = Truncate(userAgent, 512);
            await Context.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns every enrolled device (admin "Web Runtime Devices" view), licensed devices first, then by most recent activity.
        /// </summary>
        public Task<List<ObdenixLinkDevice>> GetAllAsync()
        {
            // Ordering descending on the bool puts true (licensed) before false.
            return Context.ObdenixLinkDevices
                .OrderByDescending(d => d.IsLicensed)
                .ThenByDescending(d => d.LastSeen)
                .ToListAsync();
        }

        /// <summary>
        /// Gets a single device row by its web runtime device id, or null for an unknown id.
        /// </summary>
        public Task<ObdenixLinkDevice> GetByIdAsync(int webRuntimeDeviceId)
        {
            return Context.ObdenixLinkDevices.FirstOrDefaultAsync(d => d.ObdenixLinkDeviceId == webRuntimeDeviceId);
        }

        /// <summary>
        /// All currently-licensed device keys, for rebuilding the runtime device-key set from the DB.
        /// </summary>
        public Task<List<string>> GetLicensedDeviceKeysAsync()
        {
            return Context.ObdenixLinkDevices.Where(d => d.IsLicensed).Select(d => d.DeviceKey).ToListAsync();
        }

        /// <summary>
        /// Number of currently-licensed devices (seat usage for the admin license panel).
        /// </summary>
        public Task<int> CountLicensedAsync()
        {
            return Context.ObdenixLinkDevices.CountAsync(d => d.IsLicensed);
        }

        /// <summary>
        /// Sets the administrative license flag for a device. Returns false when the id is unknown.
        /// </summary>
        public async Task<bool> SetLicensedAsync(int webRuntimeDeviceId, bool licensed)
        {
            ObdenixLinkDevice device = await GetByIdAsync(webRuntimeDeviceId).ConfigureAwait(false);
            if (device == null)
            {
                return false;
            }
            // Changes are only tracked here; the caller must call SaveChanges for the flag and
            // LicensedAt to persist.
            device.IsLicensed = licensed;
            // Revoking a license clears LicensedAt, so it is set only while the device is licensed
            // and re-licensing stamps a new time.
            device.LicensedAt = licensed ? DateTime.UtcNow : (DateTime?)null;
            return true;
        }

        /// <summary>
        /// Sets the administrative friendly label for a device. Returns false when the id is unknown.
        /// </summary>
        public async Task<bool> RenameAsync(int webRuntimeDeviceId, string name)
        {
            ObdenixLinkDevice device = await GetByIdAsync(webRuntimeDeviceId).ConfigureAwait(false);
            if (device == null)
            {
                return false;
            }
            // Null stays null and whitespace-only names become empty; the 200 cap applies after
            // trimming. Saving is left to the caller.
            device.Name = Truncate(name?.Trim(), 200);
            return true;
        }

        /// <summary>
        /// Deletes unlicensed devices that have not been seen since <paramref name="cutoffUtc"/>. Licensed
        /// devices are never purged. Returns the number of rows removed.
        /// </summary>
        public Task<int> PurgeUnlicensedOlderThanAsync(DateTime cutoffUtc)
        {
            // ExecuteDeleteAsync runs directly in the database, skipping the change tracker, so
            // entities already loaded in this context are not marked deleted.
            return Context.ObdenixLinkDevices
                .Where(d => !d.IsLicensed && d.LastSeen < cutoffUtc)
                .ExecuteDeleteAsync();
        }

        private async Task<string> GenerateUniquePairingCodeAsync()
        {
            // Start at 6 chars; widen on repeated collisions.
            for (int attempt = 0; attempt < 8; attempt++)
            {
                // Integer division widens the code after four misses: attempts 0-3 give length 6,
                // attempts 4-7 give length 7.
                int length = PairingCodeLength + (attempt / 4); // 6,6,6,6,7,7,7,7
                string code = GeneratePairingCode(length);
                bool exists = await Context.ObdenixLinkDevices.AnyAsync(d => d.PairingCode == code).ConfigureAwait(false);
                if (!exists)
                {
                    return code;
                }
            }
            // After eight misses a 10-char code is returned without a uniqueness check, so this
            // path depends on collisions being very unlikely at that length.
            return GeneratePairingCode(10);
        }

        private static string GeneratePairingCode(int length)
        {
            char[] code = new char[length];
            for (int i = 0; i < length; i++)
            {
                // The alphabet has 32 symbols, so a 6-char code has 32^6 = 1,073,741,824
                // combinations; RandomNumberGenerator gives an unbiased index with an exclusive
                // upper bound.
                code[i] = PairingCodeAlphabet[RandomNumberGenerator.GetInt32(0, PairingCodeAlphabet.Length)];
            }
            return new string(code);
        }

        private static string Truncate(string value, int maxLength)
        {
            // Null and empty pass through unchanged; longer strings are cut to maxLength chars,
            // e.g. a 600-char user agent keeps its first 512.
            return string.IsNullOrEmpty(value) || value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }
    }
}
