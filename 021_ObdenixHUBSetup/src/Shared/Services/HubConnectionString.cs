using System.IO;
using System.Text.Json.Nodes;

namespace Obdenix.HUB.Setup.Shared.Services
{
    /// <summary>
    /// Reads an install's <c>ConnectionStrings:ObdenixConnection</c> out of its appsettings.json,
    /// falling back to null on any read/parse failure.
    /// </summary>
    public static class HubConnectionString
    {
        /// <summary>
        /// The connection string from <paramref name="appSettingsPath"/>, or null when the file is
        /// missing, unreadable, or has no <c>ConnectionStrings:ObdenixConnection</c> value.
        /// </summary>
        public static string? TryRead(string appSettingsPath)
        {
            try
            {
                // An empty path is treated as a missing file and never reaches File.Exists.
                if (string.IsNullOrEmpty(appSettingsPath) || !File.Exists(appSettingsPath)) return null;
                var json = File.ReadAllText(appSettingsPath);
                if (string.IsNullOrWhiteSpace(json)) return null;

                var node = JsonNode.Parse(json);
                // A non-string ObdenixConnection value makes GetValue throw, and the catch below
                // turns that into null.
                var cs = node?["ConnectionStrings"]?["ObdenixConnection"]?.GetValue<string>();
                return string.IsNullOrWhiteSpace(cs) ? null : cs;
            }
            catch
            {
                return null;
            }
        }
    }
}
