using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Obdenix.HUB.Setup.Shared.Services
{
    /// <summary>
    /// Keeps the "Apps &amp; features" DisplayName of each registered Hub instance distinct: a sole
    /// instance keeps the plain product name, while two or more instances are disambiguated with their
    /// install path in brackets.
    /// </summary>
    public static class HubArpDisplayNames
    {
        /// <summary>Registry root of the registered Hub instances; each instance is a subkey named by its
        /// <c>InstallId</c>.</summary>
        public const string HubRegRoot = @"Software\Obdenix\Hub";

        public const string UninstallRegRoot = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Pure naming plan (testable without the registry): <c>InstallId</c> → the DisplayName an
        /// instance's ARP entry should carry. A sole instance (zero, or one, registered instances) keeps
        /// the plain <paramref name="productName"/>. Only with two or more instances registered does
        /// each entry get the install path disambiguator; an instance without a readable
        /// <c>InstallPath</c> keeps the plain product name.
        /// </summary>
        public static IReadOnlyDictionary<string, string> Plan(
            IReadOnlyList<HubRegistration>? hubs, string productName)
        {
            // Ids are compared without regard to case, matching how registry key names behave.
            var planned = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (hubs == null || string.IsNullOrWhiteSpace(productName)) return planned;

            var withIds = hubs.Where(h => !string.IsNullOrWhiteSpace(h.InstallId)).ToList();
            // Only entries with an id count towards multipleInstalls, so one valid instance plus
            // one without an id keeps the plain name.
            var multipleInstalls = withIds.Count > 1;

            foreach (var hub in withIds)
            {
                planned[hub.InstallId] = multipleInstalls && !string.IsNullOrWhiteSpace(hub.InstallPath)
                    ? productName + " (" + hub.InstallPath.TrimEnd('\\') + ")"
                    : productName;
            }

            return planned;
        }

        /// <summary>
        /// Re-applies the Plan against the machine: every registered instance whose <c>DisplayName</c>
        /// differs from its planned name is rewritten — but only when the current value is empty or still
        /// starts with the product name, so a display name the Hub never wrote is never clobbered.
        /// Returns the entries that were renamed; <paramref name="log"/> is an optional trace sink.
        /// </summary>
        public static IReadOnlyDictionary<string, string> Normalize(string productName, Action<string>? log = null)
        {
            var planned = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                foreach (var p in Plan(ReadRegisteredHubs(), productName))
                {
                    // Only entries that were actually rewritten are returned. Entries that are
                    // missing, already correct or foreign are left out.
                    if (TryWriteDisplayName(p.Key, p.Value, productName))
                    {
                        planned[p.Key] = p.Value;
                        log?.Invoke("Apps & Features entry renamed to '" + p.Value + "'.");
                    }
                }
            }
            catch (Exception ex)
            {
                // ARP cosmetics must never fail the caller.
                log?.Invoke("Could not update the Apps & Features display names: " + ex.Message);
            }

            return planned;
        }

        /// <summary>Every instance registered under HKLM\<see cref="HubRegRoot"/>, keyed by instance id.</summary>
        private static IReadOnlyList<HubRegistration> ReadRegisteredHubs()
        {
            var hubs = new List<HubRegistration>();
            // This is the default registry view of the running process.
            using var hubRoot = Registry.LocalMachine.OpenSubKey(HubRegRoot);
            if (hubRoot == null) return hubs;
            foreach (var installId in hubRoot.GetSubKeyNames())
            {
                using var key = hubRoot.OpenSubKey(installId);
                hubs.Add(new HubRegistration(installId, key?.GetValue("InstallPath") as string));
            }
            return hubs;
        }

        /// <summary>Rewrites one instance's ARP DisplayName; false when no entry exists, the current value
        /// doesn't start with the product name, or it already matches.</summary>
        private static bool TryWriteDisplayName(string installId, string desired, string productName)
        {
            using var entry = Registry.LocalMachine.OpenSubKey(UninstallRegRoot + @"\" + installId, writable: true);
            if (entry == null) return false;
            var current = entry.GetValue("DisplayName") as string;
            // The equality check is ordinal, so a difference only in case still triggers a
            // rewrite.
            if (string.Equals(current, desired, StringComparison.Ordinal)) return false;
            // An empty or missing DisplayName may be overwritten. A non-empty one must start with
            // the product name, so a bracketed name stays eligible for going back to the plain
            // name.
            if (!string.IsNullOrEmpty(current)
                && !current.StartsWith(productName, StringComparison.OrdinalIgnoreCase)) return false;
            entry.SetValue("DisplayName", desired, RegistryValueKind.String);
            return true;
        }

        /// <summary>One registered Hub instance for the naming Plan — the id its
        /// <c>Uninstall\{id}</c> key is named by, and its install path.</summary>
        public readonly struct HubRegistration
        {
            public HubRegistration(string installId, string? installPath)
            {
                InstallId = installId;
                InstallPath = installPath;
            }

            public string InstallId { get; }

            public string? InstallPath { get; }
        }
    }
}
