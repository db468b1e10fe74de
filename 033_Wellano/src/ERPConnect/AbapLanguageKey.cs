/*
 * Converts between one-character and two-character ABAP language keys using a fixed table held in
 * two dictionaries. The static constructor fills the one-to-two map and derives the reverse map
 * from it, so both directions hold the same pairs. The two converters trim and length-check their
 * input before a case-sensitive lookup, and GetOneCharKey sends anything longer than one character
 * through TwoToOneCharKey.
 */
using System.Collections.Generic;
using Wellano.Common;

namespace ERPConnect
{
    /// <summary>
    ///     ABAP Language keys.
    /// </summary>
    /// <remarks>
    ///     See <a href="https://help.sap.com/doc/abapdocu_751_index_htm/7.51/en-US/abenlanguage_key_glosry.htm">ABAP
    ///         documentation</a> for more information.
    /// </remarks>
    public static class AbapLanguageKey
    {
        /// <summary>
        /// Reverse of OneToTwoMap, keyed by the two-character key; it is filled only in the static
        /// constructor.
        /// </summary>
        private static readonly Dictionary<string, string> TwoToOneMap;
        private static readonly Dictionary<string, string> OneToTwoMap;

        /// <summary>
        /// Runs once before the class is first used. TwoToOneMap.Add throws on a repeated key, so
        /// every two-character value in the table must be distinct or type initialisation fails.
        /// </summary>
        static AbapLanguageKey()
        {
            TwoToOneMap = new(41);

            OneToTwoMap = new Dictionary<string, string>(41)
            {
                {"0", "SR"},
                {"1", "ZH"},
                {"2", "TH"},
                {"3", "KO"},
                {"4", "RO"},
                {"5", "SL"},
                {"6", "HR"},
                {"7", "MS"},
                {"8", "UK"},
                {"9", "ET"},
                {"A", "AR"},
                {"B", "HE"},
                {"C", "CS"},
                {"D", "DE"},
                {"E", "EN"},
                {"F", "FR"},
                {"G", "EL"},
                {"H", "HU"},
                {"I", "IT"},
                {"J", "JA"},
                {"K", "DA"},
                {"L", "PL"},
                {"M", "ZF"},
                {"N", "NL"},
                {"O", "NO"},
                {"P", "PT"},
                {"Q", "SK"},
                {"R", "RU"},
                {"S", "ES"},
                {"T", "TR"},
                {"U", "FI"},
                {"V", "SV"},
                {"W", "BG"},
                {"X", "LT"},
                {"Y", "LV"},
                {"Z", "Z1"},
                {"a", "AF"},
                {"b", "IS"},
                {"c", "CA"},
                {"d", "SH"},
                {"i", "ID"}
            };

            // Inverts each pair, e.g. {"D", "DE"} becomes {"DE", "D"}, so both maps end up with
            // the same 41 entries.
            foreach (var pair in OneToTwoMap)
                TwoToOneMap.Add(pair.Value, pair.Key);
        }

        /// <exception cref="ArgumentNullOrEmptyException">
        ///     The <see cref="oneCharKey" /> parameter is <see langword="null" />
        ///     or empty.
        /// </exception>
        public static string OneToTwoCharKey(string oneCharKey)
        {
            if (string.IsNullOrEmpty(oneCharKey))
                throw new ArgumentNullOrEmptyException(nameof(oneCharKey));
            // Trimming comes after the null/empty check, so an all-space string passes that check
            // and then fails the length check with an ArgumentException.
            oneCharKey = oneCharKey.Trim();

            if (oneCharKey.Length != 1)
                throw new ArgumentException("parameter must have length of 1 character (without spaces)");

            //for ERP 6.0 and 4.7, however value "7" will be mapped to "MS" aswell (for backward compailibty)
            if (OneToTwoMap.TryGetValue(oneCharKey, out var value))
                return value;

            throw new ArgumentException("unknown 1-character language key");
        }

        /// <exception cref="ArgumentNullOrEmptyException">
        ///     The <see cref="twoCharKey" /> parameter is <see langword="null" />
        ///     or empty.
        /// </exception>
        public static string TwoToOneCharKey(string twoCharKey)
        {
            if (string.IsNullOrEmpty(twoCharKey))
                throw new ArgumentNullOrEmptyException(nameof(twoCharKey));

            twoCharKey = twoCharKey.Trim();

            if (twoCharKey.Length != 2)
                throw new ArgumentException("parameter must have length of 2 characters (without spaces)");

            // The default string comparer is ordinal and case-sensitive: "DE" returns "D", but
            // "de" falls through to the exception.
            if (TwoToOneMap.TryGetValue(twoCharKey, out var value))
                return value;

            throw new ArgumentException("no matching 1-character language key found");
        }

        /// <summary>
        /// Unlike the converters, a null or empty key is not an error here and yields "E". A
        /// one-character key is returned as given, without trimming or checking it against the
        /// table.
        /// </summary>
        public static string GetOneCharKey(string languageKey)
        {
            // No key specified defaults to ENGLISH!
            if (string.IsNullOrEmpty(languageKey))
                return "E";
            // Assume one character language key is correct:
            if (languageKey.Length == 1)
                return languageKey;
            // Longer keys are trimmed inside TwoToOneCharKey, so "DE " gives "D", while a
            // three-letter key throws.
            return TwoToOneCharKey(languageKey);
        }
    }
}
