using System.Collections.Generic;

namespace Obdenix.Runtime.Web.Core;

/// <summary>
/// Builds the registry key for a control event binding.
/// Content-derived prefix ensures unchanged bindings keep their delegate instance (preventing the
/// apply-on-event feedback loop). The occurrence suffix distinguishes multiple bindings that share
/// the same XML and differ only by element index (<c>index</c> keyword) — e.g. two cards each
/// bound to <c>card.HandleChange(index)</c>.
/// </summary>
internal static class ControlEventKeys
{
    /// <summary>
    /// Returns a registry key for the given raw event scripts string.
    /// <paramref name="occurrenceCounters"/> must be the same dictionary for the entire page render;
    /// the 2nd-identical XML element gets suffix :1, the 3rd gets :2, etc.
    /// </summary>
    public static string ForScripts(string rawEventScripts, Dictionary<string, int> occurrenceCounters)
    {
        // 32-bit FNV-1a, so the key stays the same across processes.
        uint fnvHash = 2166136261u;
        // The hash is computed by hand because string.GetHashCode is randomised per process. Each
        // char is hashed as one UTF-16 code unit.
        foreach (var character in rawEventScripts)
        {
            // Unchecked uint arithmetic wraps, so the multiply is taken modulo 2^32.
            fnvHash = (fnvHash ^ character) * 16777619u;
        }

        var hash = fnvHash.ToString("x8");
        // The first occurrence has no suffix, so a single binding keeps the same key. Different
        // scripts that collide on the hash are also counted as repeats.
        var occurrence = occurrenceCounters.GetValueOrDefault(hash);
        occurrenceCounters[hash] = occurrence + 1;
        return occurrence == 0 ? $"evt:{hash}" : $"evt:{hash}:{occurrence}";
    }
}
