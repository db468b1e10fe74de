/*
 * Parses an extension definition's version strings into Version objects with fallbacks, so both
 * methods return non-null versions.
 */
using System;
using Obdenix.ExtensionKit;

namespace Obdenix.Designer
{
    internal static class ExtensionDefinitionExtensions
    {
        public static Version GetCurrentVersionOrDefault(this ExtensionDefinition value) 
        {
            Version value_ = null;
            if (value != null)
            {
                Version.TryParse(value.Version, out value_);
            }

            if (value_ == null)
            {
                // A null definition and a missing or unparsable Version string all end up here.
                value_ = new Version(0, 0, 0, 1);
            }

            return value_;
        }

        public static (Version Current, Version Minimum) GetCurrentAndMinimumVersionsOrDefault(this ExtensionDefinition value) 
        {
            Version current = null;
            Version minimum = null;
            if (value != null)
            {
                Version.TryParse(value.Version, out current);
                Version.TryParse(value.MinVersion, out minimum);
            }

            if (minimum == null)
            {
                minimum = new Version(0, 0, 0, 0);
            }

            if (current == null)
            {
                current = new Version(0, 0, 0, 0);
            }

            // The minimum is capped at the current version: current 1.2 with minimum 2.0 returns
            // 1.2 for both, with the minimum a separate cloned instance.
            if (minimum > current)
            {
                minimum = (current.Clone() as Version);
            }

            return (current, minimum);
        }
    }
}
