/*
 * Looks up localized strings from the resource manager in a settable process-wide culture, falling
 * back to en-US when the lookup yields null or empty. The formatting overloads all call the
 * single-key lookup first and only run string.Format when it returned text.
 * TryGetEnglishTranslation works in reverse: it scans the current culture's resource set for an
 * entry whose value equals the given text and returns that key's en-US string.
 */
using System;
using System.Collections;
using System.Globalization;
using Obdenix.HUB.Common.Resource;

namespace Obdenix.HUB.Common.Resources;

public static class ResourcesHelper
{
    /// <summary>
    /// Static and settable, so one assignment changes the culture that every later lookup in the
    /// process uses; it starts as en-US.
    /// </summary>
    public static CultureInfo CurrentCulture { get; set; } = CultureInfo.GetCultureInfo("en-us");

    public static string GetValue(string resourceKey)
    {
        var value = Resource.Resources.ResourceManager.GetString(resourceKey, CurrentCulture);

        // A null or empty result, as for a key the current culture lacks, is retried once in
        // en-US; the result can still be null if en-US lacks the key too.
        if (string.IsNullOrEmpty(value))
        {
            // fallback to en-US culture
            var englishCulture = CultureInfo.GetCultureInfo("en-us");
            value = Resource.Resources.ResourceManager.GetString(resourceKey, englishCulture);
        }

        return value;
    }

    public static string GetValue(string resourceKey, object arg)
    {
        var value = GetValue(resourceKey);

        // A null or empty lookup is returned unformatted, since string.Format rejects a null
        // format. Otherwise formatting uses the thread's culture, not CurrentCulture: key text
        // "Saved {0} items" with arg 3 gives "Saved 3 items".
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        value = string.Format(value, arg);

        return value;
    }

    public static string GetValue(string resourceKey, object arg1, object arg2)
    {
        var value = GetValue(resourceKey);

        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        value = string.Format(value, arg1, arg2);

        return value;
    }

    public static string GetValue(string resourceKey, object arg1, object arg2, object arg3)
    {
        var value = GetValue(resourceKey);

        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        value = string.Format(value, arg1, arg2, arg3);

        return value;
    }

    public static string GetValue(string resourceKey, object arg1, object arg2, object arg3, object arg4)
    {
        var value = GetValue(resourceKey);

        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        value = string.Format(value, arg1, arg2, arg3, arg4);

        return value;
    }

    public static string GetValue(string resourceKey, object[] formatArgs)
    {
        var value = GetValue(resourceKey);

        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        value = string.Format(value, formatArgs);

        return value;
    }

    public static bool TryGetEnglishTranslation(string value, out string englishValue)
    {
        // When the current culture is already en-US, the input is its own translation.
        if (CurrentCulture.Equals(CultureInfo.GetCultureInfo("en-us")))
        {
            englishValue = value;
            return true;
        }

        // Loads the resource set, creating it if needed and falling back to parent cultures when
        // this culture has no resources of its own.
        var resourceSet = Resource.Resources.ResourceManager.GetResourceSet(CurrentCulture, true, true);

        if (string.IsNullOrEmpty(value))
        {
            englishValue = string.Empty;
            return false;
        }

        if (resourceSet is null)
        {
            englishValue = value;
            return false;
        }

        // Linear scan that compares each string value with the input by the thread's culture
        // rules; the first matching entry in enumeration order decides the key, so duplicate texts
        // resolve to whichever comes first.
        foreach (DictionaryEntry entry in resourceSet)
        {
            if (!(entry.Value is string resourceValue))
            {
                continue;
            }
            if (!(entry.Key is string resourceKey))
            {
                continue;
            }
            if (resourceValue.Equals(value, StringComparison.CurrentCulture))
            {
                var englishCulture = CultureInfo.GetCultureInfo("en-us");
                englishValue = Resource.Resources.ResourceManager.GetString(resourceKey, englishCulture);
                return true;
            }
        }

        // No entry matched, so the input is handed back with false.
        englishValue = value;
        return false;
    }
}
