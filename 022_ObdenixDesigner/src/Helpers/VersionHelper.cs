/*
 * Reads product versions stored either as a plain dotted string or as a JSON object with "runtime"
 * and "designer" entries, and fetches the latest designer version from the version file URI. Both
 * public readers go through one parser: it tries the plain form first, then JSON, and falls back
 * to the raw text when the JSON cannot be read.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Core.Versioning;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Helpers;

public static class VersionHelper
{
    #region public methods

    public static ProductVersion ReadRuntimeVersion(string versionObjectString)
    {
        return ReadVersion(versionObjectString, "runtime");
    }

    public static ProductVersion ReadDesignerVersion(string versionObjectString)
    {
        return ReadVersion(versionObjectString, "designer");
    }

    private static ProductVersion ReadVersion(string versionObjectString, string key)
    {
        var val = string.Empty;

        try
        {
            var parts = versionObjectString.Split('.');
            // Exactly five dot-separated parts, such as "1.2.3.4.5", count as a plain version
            // string; anything else is parsed as JSON.
            if (parts.Length == 5)
            {
                // version string
                val = versionObjectString;
            }
            else
            {
                // version object in json format
                var versionObject = JObject.Parse(versionObjectString);
                // When the key is missing, Value returns null, and that null is passed to
                // ProductVersion as it is.
                val = versionObject.Value<string>(key);
            }
        }
        catch (Newtonsoft.Json.JsonReaderException)
        {
            // version object in sharpshooter v1 was a string.
            // maybe the project is created with an old version of the designer.
            val = versionObjectString;
        }

        return new ProductVersion(val);
    }

    public static async Task<ProductVersion> ReadLatestDesignerVersionAsync()
    {
        // The file is read without returning to the caller's context and is then parsed with the
        // "designer" key.
        return ReadDesignerVersion(await RestHelper.ReadFileAsync(Constants.GetVersionFileUri()).ConfigureAwait(false));
    }

    #endregion
}
