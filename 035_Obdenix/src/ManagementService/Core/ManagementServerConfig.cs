using System.IO;
using Newtonsoft.Json.Linq;

namespace Obdenix.ManagementService.Core;

/// <summary>
/// Settings of the management service kept in ManagementServer\ManagementServerConfig.json.
/// </summary>
public static class ManagementServerConfig
{
    private static readonly object _lock = new();

    internal static string FilePath { get; set; } = StringConstants.ManagementServerDir + "ManagementServerConfig.json";

    /// <summary>
    /// Whether the box user is asked to change the password; false until set.
    /// </summary>
    public static bool PromptForPasswordChange
    {
        get => (bool?)Read()["PromptForPasswordChange"] ?? false;
        set
        {
            lock (_lock)
            {
                var config = Read();
                config["PromptForPasswordChange"] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
                File.WriteAllText(FilePath, config.ToString());
            }
        }
    }

    private static JObject Read()
    {
        lock (_lock)
        {
            return File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
        }
    }
}
