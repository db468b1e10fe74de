/*
 * Returns fixed picker button and wheel-label texts in German, French or Spanish, chosen by the
 * culture's two-letter ISO language name. Any other language, or a null culture, gets English.
 * Each method looks up the language on its own, so the methods share no state and can be called in
 * any order.
 */
using System.Globalization;

namespace Obdenix.Controls.Helpers
{
    /// <summary>
    /// Provides localized texts for picker controls.
    /// Supports en, de, fr, es. Falls back to English.
    /// </summary>
    internal static class PickerLocalizationHelper
    {
        public static string GetSetText(CultureInfo culture)
        {
            // For a null culture the null-conditional gives null, which matches no case and so
            // falls to the English default.
            var language = culture?.TwoLetterISOLanguageName;

            // Only the language is compared, not the region, so de-AT and de-CH both return
            // "Setzen".
            return language switch
            {
                "de" => "Setzen",
                "fr" => "Définir",
                "es" => "Establecer",
                _ => "Set"
            };
        }

        public static string GetCancelText(CultureInfo culture)
        {
            var language = culture?.TwoLetterISOLanguageName;

            return language switch
            {
                "de" => "Abbrechen",
                "fr" => "Annuler",
                "es" => "Cancelar",
                _ => "Cancel"
            };
        }

        public static string GetHourLabel(CultureInfo culture)
        {
            var language = culture?.TwoLetterISOLanguageName;

            // Wheel labels are returned in upper case in every language, unlike the button texts
            // above.
            return language switch
            {
                "de" => "STUNDE",
                "fr" => "HEURE",
                "es" => "HORA",
                _ => "HOUR"
            };
        }

        public static string GetMinuteLabel(CultureInfo culture)
        {
            var language = culture?.TwoLetterISOLanguageName;

            // German, French and the English default all give the same "MINUTE"; only Spanish
            // returns a different word.
            return language switch
            {
                "de" => "MINUTE",
                "fr" => "MINUTE",
                "es" => "MINUTO",
                _ => "MINUTE"
            };
        }

        public static string GetSecondLabel(CultureInfo culture)
        {
            var language = culture?.TwoLetterISOLanguageName;

            return language switch
            {
                "de" => "SEKUNDE",
                "fr" => "SECONDE",
                "es" => "SEGUNDO",
                _ => "SECOND"
            };
        }
    }
}
