using System;
using System.Collections.Generic;
using System.Linq;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Keeps one style per custom font: a control whose font style uses a custom font (a font
    /// resource of the package) and sets exactly what a style earlier in the package sets (the
    /// same family, weight, size ...) is pointed at that earlier style, so the internal style IDs
    /// of equal fonts are merged (on adding a control and before saving).
    /// </summary>
    internal static class CustomFontHelper
    {
        /// <summary>Points the control (and the controls inside it) at the package's first equal font style.</summary>
        public static void CheckForExistingCustomFont(StyleInfoCollection styles, ControlInfo model)
        {
            if (styles == null || model == null)
            {
                return;
            }

            var firstStyleByFont = GetFirstStyleByFont(styles);
            ReplaceFont(styles, firstStyleByFont, model);
        }

        /// <summary>Points every control on the screens at the package's first equal font style.</summary>
        public static void CheckForExistingCustomFont(StyleInfoCollection styles, ScreenInfoCollection screens)
        {
            if (styles == null || screens == null)
            {
                return;
            }

            var firstStyleByFont = GetFirstStyleByFont(styles);
            foreach (var control in screens.SelectMany(s => s.Controls))
            {
                ReplaceFont(styles, firstStyleByFont, control);
            }
        }

        private static void ReplaceFont(StyleInfoCollection styles, Dictionary<string, StyleInfo> firstStyleByFont, ControlInfo model)
        {
            if (model is IFontBasedControl fontBased && !string.IsNullOrEmpty(fontBased.Font))
            {
                var style = styles.FirstOrDefault(s => s.Name == fontBased.Font);
                var key = style == null ? null : GetFontKey(style);
                if (key != null && firstStyleByFont.TryGetValue(key, out var first) && first != style)
                {
                    fontBased.Font = first.Name;
                }
            }

            foreach (var subControl in model.GetSubControls())
            {
                ReplaceFont(styles, firstStyleByFont, subControl);
            }
        }

        private static Dictionary<string, StyleInfo> GetFirstStyleByFont(StyleInfoCollection styles)
        {
            var result = new Dictionary<string, StyleInfo>(StringComparer.Ordinal);
            foreach (var style in styles)
            {
                var key = GetFontKey(style);
                if (key != null)
                {
                    result.TryAdd(key, style);
                }
            }

            return result;
        }

        /// <summary>
        /// All setters of a style whose font family is a custom font, in a fixed order; null for
        /// other styles.
        /// </summary>
        private static string GetFontKey(StyleInfo style)
        {
            var family = style.Setters?.FirstOrDefault(s => s.Property == "FontFamily")?.Value;
            if (family == null || !(family.StartsWith("~CF://", StringComparison.Ordinal) || family.StartsWith("ts-pbmxdata:", StringComparison.Ordinal)))
            {
                return null;
            }

            return string.Join("|", style.Setters.Select(s => s.Property + "=" + s.Value).OrderBy(s => s, StringComparer.Ordinal));
        }
    }
}
