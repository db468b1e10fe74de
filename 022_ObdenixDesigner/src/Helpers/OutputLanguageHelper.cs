/*
 * Builds a lookup from localized display names to culture tags such as "de-DE", reading each
 * display name through ResourcesHelper on every call.
 */
using System.Collections.Generic;

namespace Obdenix.Designer.Helpers;

public static class OutputLanguageHelper
{
    public static Dictionary<string, string> GetLanguageItems()
    {
        // A fresh dictionary is built each call; if two resource values were identical, the
        // initializer's Add would throw ArgumentException on the duplicate key.
        return new Dictionary<string, string>
        {
            { ResourcesHelper.GetValue("_General_LanguageTag_EN"), "en-US" },
            { ResourcesHelper.GetValue("_General_LanguageTag_DE"), "de-DE" },
            { ResourcesHelper.GetValue("_General_LanguageTag_FR"), "fr-FR" },
            { ResourcesHelper.GetValue("_General_LanguageTag_ES"), "es-ES" }
        };
    }
}
