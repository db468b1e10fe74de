using System;
using System.Linq;

namespace Obdenix.Designer.Helpers {
    static class LocalizableHelper {

        public const String LocalizationPrefix = "Loc ";

        /// <summary>
        /// Checks if the supplied string is a language reference string prefixed with 'Loc '
        /// and returns the falues to query in the ByResourceQuery object.
        /// Is the value a language reference query then it is stripped from its prefix.
        /// </summary>
        /// <param name="value">String</param>
        /// <param name="mandatory">Whether the value string is mandatory or not</param>
        /// <returns></returns>
        public static bool IsResourceQueryNeeded(ref string value, bool mandatory = true) {
            int resourcePrefixLength = LocalizableHelper.LocalizationPrefix.Length;
            if(mandatory) {
                // When mandatory, a null or empty value throws instead of returning false.
                if (value.GetOrThrowIfNullOrEmpty(nameof(value)).StartsWith(LocalizableHelper.LocalizationPrefix, StringComparison.OrdinalIgnoreCase)) {
                    // A bare "Loc " with nothing after it throws, because the stripped key would
                    // be empty.
                    value = (value.Length > resourcePrefixLength ? value.Substring(resourcePrefixLength) : null).GetOrThrowIfNull(nameof(value));
                    return true;
		        }
            } else {
                // Optional values that are null or empty just return false; matching ignores case,
                // so "loc key" also counts.
                if (value.IsNotNullOrEmpty() && value.StartsWith(LocalizableHelper.LocalizationPrefix, StringComparison.OrdinalIgnoreCase)) {
                    value = (value.Length > resourcePrefixLength ? value.Substring(resourcePrefixLength) : null).GetOrThrowIfNull(nameof(value));
                    return true;
                }
            }
            return false;
        }
    }
}
