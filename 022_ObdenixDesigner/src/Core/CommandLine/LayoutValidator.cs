using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Obdenix.Designer.Core.CommandLine
{
    /// <summary>
    /// Layout checks of a package as stored (its Obdenix.json): a control that does not lie within
    /// the package's screen size (ScreenSize.Width x ScreenSize.Height) is not fully shown on the
    /// device. The compile command reports each finding under the LAYOUT category.
    /// </summary>
    internal static class LayoutValidator
    {
        internal sealed class LayoutFinding
        {
            public string Code { get; set; } = string.Empty;

            public string Message { get; set; } = string.Empty;

            public string SourceType { get; set; } = string.Empty;
        }

        public static List<LayoutFinding> Validate(string packageJson)
        {
            var findings = new List<LayoutFinding>();
            if (string.IsNullOrWhiteSpace(packageJson) || JToken.Parse(packageJson) is not JObject package)
                return findings;

            var screenWidth = ReadNumber(package["ScreenSize"]?["Width"]);
            var screenHeight = ReadNumber(package["ScreenSize"]?["Height"]);
            if (screenWidth is not > 0 || screenHeight is not > 0 || package["Screens"] is not JArray screens)
                return findings;

            foreach (var screen in screens.Children<JObject>())
            {
                var screenName = (string)screen["Title"] ?? (string)screen["Name"] ?? string.Empty;
                if (screen["Controls"] is not JArray controls)
                    continue;

                foreach (var control in controls.Children<JObject>())
                {
                    var left = ReadNumber(control["Left"]) ?? 0;
                    var top = ReadNumber(control["Top"]) ?? 0;
                    var width = ReadNumber(control["Width"]) ?? 0;
                    var height = ReadNumber(control["Height"]) ?? 0;

                    if (left < 0 || top < 0 || left + width > screenWidth || top + height > screenHeight)
                    {
                        findings.Add(new LayoutFinding
                        {
                            Code = "CONTROL_OUTSIDE_SCREEN",
                            Message = string.Format(CultureInfo.InvariantCulture,
                                "Control '{0}' on screen '{1}' (left {2}, top {3}, width {4}, height {5}) does not lie within the screen size {6}x{7}. " +
                                "FIX: move or resize the control so that it lies within the screen.",
                                (string)control["Name"] ?? string.Empty, screenName, left, top, width, height, screenWidth, screenHeight),
                            SourceType = (string)control["ControlTypeName"] ?? string.Empty
                        });
                    }
                }
            }

            return findings;
        }

        private static double? ReadNumber(JToken token)
        {
            return token != null && token.Type is JTokenType.Integer or JTokenType.Float ? token.Value<double>() : null;
        }
    }
}
