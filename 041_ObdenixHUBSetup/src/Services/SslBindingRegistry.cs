/*
 * Looks up the certificate thumbprint and store name of an https IIS binding in the HTTP.sys SSL
 * binding keys under HKEY_LOCAL_MACHINE, read through the 64-bit registry view. TryRead builds the
 * direct key path with RegistryKeyPathFor and reads its values with TryReadCertValues. For SNI
 * bindings it falls back to scanning every SNI subkey for a matching HostnamePort value. Any
 * exception is logged and reported as false with both outputs null.
 */
using System;
using Microsoft.Win32;

namespace Obdenix.HUB.Setup.Services;

/// <summary>
/// Reads the certificate hash bound to an <b>https</b> IIS binding from the HTTP.sys
/// binding configuration in the registry.
///
/// Non-SNI (IP:port): SslBindingInfo\ip:port → SslCertHash / SslCertStoreName
/// SNI (hostname): SslSniBindingInfo\host:port → same values
/// </summary>
internal static class SslBindingRegistry
{
    private const string NonSniRoot =
        @"SYSTEM\CurrentControlSet\Services\HTTP\Parameters\SslBindingInfo";

    private const string SniRoot =
        @"SYSTEM\CurrentControlSet\Services\HTTP\Parameters\SslSniBindingInfo";

    /// <summary>
    /// SNI: <c>host:port</c>; otherwise <c>ip:port</c>, with <c>0.0.0.0</c> for all addresses.
    /// </summary>
    internal static string? RegistryKeyPathFor(Obdenix.HUB.Setup.Shared.Services.IisSiteBinding binding)
    {
        if (binding == null)
            return null;

        // A binding flagged SNI but without a host is looked up under the non-SNI root.
        if (binding.IsSni && !string.IsNullOrEmpty(binding.Host))
            return $@"{SniRoot}\{binding.Host}:{binding.Port}";

        var ip = string.IsNullOrEmpty(binding.IpAddress) || binding.IpAddress == "*"
            ? "0.0.0.0"
            : binding.IpAddress;
        return $@"{NonSniRoot}\{ip}:{binding.Port}";
    }

    internal static string? ThumbprintFromBytes(byte[]? hash)
    {
        if (hash == null || hash.Length == 0)
            return null;
        // Convert.ToHexString yields uppercase hex without separators; for example, bytes 0xAB,
        // 0x01 give "AB01".
        return Convert.ToHexString(hash);
    }

    public static bool TryRead(Obdenix.HUB.Setup.Shared.Services.IisSiteBinding binding,
        out string? thumbprint, out string? storeName)
    {
        thumbprint = null;
        storeName = null;
        try
        {
            var keyPath = RegistryKeyPathFor(binding);
            if (keyPath == null)
                return false;

            using var baseKey = RegistryKey.OpenBaseKey(
                RegistryHive.LocalMachine, RegistryView.Registry64);
            using (var key = baseKey.OpenSubKey(keyPath))
            {
                // A key that exists but has no usable hash falls through to the SNI scan rather
                // than failing at once.
                if (key != null && TryReadCertValues(key, out thumbprint, out storeName))
                    return true;
            }

            // Fall back to scanning the SNI entries by their HostnamePort value.
            if (binding.IsSni && !string.IsNullOrEmpty(binding.Host))
            {
                if (TryReadSniByHostnamePort(baseKey,
                        $"{binding.Host}:{binding.Port}", out thumbprint, out storeName))
                    return true;
            }
            return false;
        }
        catch (Exception ex)
        {
            LogService.LogWarning($"Could not read the https binding's certificate from the registry: {ex.Message}");
            // The outputs are reset because a failure can happen after TryReadCertValues or the
            // scan has already assigned them.
            thumbprint = null;
            storeName = null;
            return false;
        }
    }

    private static bool TryReadSniByHostnamePort(RegistryKey baseKey, string hostnamePort,
        out string? thumbprint, out string? storeName)
    {
        thumbprint = null;
        storeName = null;
        using var sniRoot = baseKey.OpenSubKey(SniRoot);
        if (sniRoot == null)
            return false;

        foreach (var subName in sniRoot.GetSubKeyNames())
        {
            try
            {
                using var key = sniRoot.OpenSubKey(subName);
                var hp = key?.GetValue("HostnamePort") as string;
                // Entries are matched on their HostnamePort value, compared case-insensitively,
                // not on the subkey name.
                if (hp == null || !string.Equals(hp, hostnamePort, StringComparison.OrdinalIgnoreCase))
                    continue;
                // key cannot be null here, since a non-null hp could only have come from an opened
                // key.
                if (TryReadCertValues(key!, out thumbprint, out storeName))
                    return true;
            }
            catch
            {
                // Malformed entry — keep scanning.
            }
        }
        return false;
    }

    private static bool TryReadCertValues(RegistryKey key, out string? thumbprint, out string? storeName)
    {
        // The hash is accepted as binary or as a non-blank hex string. The string form is trimmed
        // and uppercased to match ToHexString's output.
        thumbprint = key.GetValue("SslCertHash") is byte[] hashBytes
            ? ThumbprintFromBytes(hashBytes)
            : key.GetValue("SslCertHash") is string hashHex && !string.IsNullOrWhiteSpace(hashHex)
                ? hashHex.Trim().ToUpperInvariant()
                : null;

        storeName = key.GetValue("SslCertStoreName") as string;
        // A missing or blank store name defaults to "MY".
        if (string.IsNullOrWhiteSpace(storeName))
            storeName = "MY";

        // Success depends only on finding a thumbprint, because the store name always has a value
        // by now.
        return thumbprint != null;
    }
}
