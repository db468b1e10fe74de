/*
 * Converts between the two supported keyboard layouts and their eight-character layout key
 * strings; each method mirrors the other for English and German only.
 */
namespace Obdenix.Common.Types
{
    public static class KeyboardLayoutHelper
    {
        /// <summary>
        /// Any other layout, including None, yields null.
        /// </summary>
        public static string GetLayoutKey(KeyboardLayout language)
        {
            switch (language)
            {
                case KeyboardLayout.English:
                    return "00000409";
                case KeyboardLayout.German:
                    return "00000407";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and a null or unknown key gives None. Since
        /// GetLayoutKey(None) returns null, None does not round trip.
        /// </summary>
        public static KeyboardLayout GetKeyboardLayout(string languageKey)
        {
            switch (languageKey)
            {
                case "00000409":
                    return KeyboardLayout.English;
                case "00000407":
                    return KeyboardLayout.German;
                default:
                    return KeyboardLayout.None;
            }
        }
    }
}
