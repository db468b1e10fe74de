/*
 * Shared runtime settings: timeout and reload intervals, the custom URI scheme names, file names,
 * default visualization ids and the accent colour used as a brush.
 */
using System.Windows.Media;

namespace Obdenix.Runtime;

internal static class Constants
{
    public const int TimeoutInSeconds = 4;
    public const int MinReloadIntervalInSeconds = 4;
    public const string UriSchemePbmx = "ts-pbmx";
    public const string UriSchemePbmxData = "ts-pbmxdata";
    public const string CredentialsFileName = "Connections.pbcx";

    public const string DefaultVisualizationName = "Initial-Obdenix-Box-Screen.pbmx";

    public static string DefaultVisualizationId { get; set; } = "b8dbaa27-6044-4569-8902-e621cd9c99ac";
    public static string DefaultVisualizationIdLegacy { get; set; } = "b8dbaa27-6044-4569-8902-e621cd9c99ab";
    public static string SystemAccentColorValue = "#FF0078D7";
    /// <summary>
    /// Static field initializers run in declaration order, so the colour and brush are built from
    /// the string above once; assigning a new SystemAccentColorValue later changes neither.
    /// </summary>
    public static Color SystemAccentColor = (Color)ColorConverter.ConvertFromString(SystemAccentColorValue);
    public static SolidColorBrush SystemAccentColorBrush = new SolidColorBrush(SystemAccentColor);
    public const string EnvironmentsJsonFileName = "RuntimeWpf.json";
}
