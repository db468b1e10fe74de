/*
 * Reads key=value flags from a fixed setup.config file once per process and answers typed
 * questions from that cache. A missing file or key makes the RunOnBox flags default to true and
 * InitialVersion null. Each getter blocks on the asynchronous read.
 */
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Obdenix.Common.Helpers
{
    public static class SetupConfigHelper
    {
        private static string _setupConfigPath = Path.Combine("c:\\ProgramData\\Obdenix\\LocalState", "setup.config");
        /// <summary>
        /// Null until the first read; ReadConfigFileAsync assigns it before reading the file, so
        /// later calls return at the null check.
        /// </summary>
        private static Dictionary<string, string> _configDictionary;
        public static bool GetRunOnBox()
        {
            ReadConfigFileAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            if (!_configDictionary.ContainsKey("RunOnBox"))
                return true;
            // A key that is present but not "true" or "false" parses to false, unlike a missing
            // key, which gives true.
            bool.TryParse(_configDictionary["RunOnBox"], out var success);
            return success;
        }


        public static bool GetRunOnObdenixBox()
        {
            ReadConfigFileAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            if (!_configDictionary.ContainsKey("RunOnObdenixBox"))
                return true;
            bool.TryParse(_configDictionary["RunOnObdenixBox"], out var success);
            return success;
        }

        public static ProductVersion TryGetInitialVersion()
        {
            try
            {
                ReadConfigFileAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                if (_configDictionary.ContainsKey("InitialVersion"))
                {
                    // An unparsable version returns null just as a missing key does; any
                    // exception, such as from reading the file, is logged and also gives null.
                    return !ProductVersion.TryParse(_configDictionary["InitialVersion"], out var result) ? null : result;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Could not read 'InitialVersion' from setup.config.\r\n" + ex.ToString());
                return null;
            }
        }

        private static async Task ReadConfigFileAsync()
        {
            if (_configDictionary != null)
                return;

            _configDictionary = new Dictionary<string, string>();

            if (!File.Exists(_setupConfigPath))
                return;

            using (var fs = File.Open(_setupConfigPath, FileMode.Open, FileAccess.Read))
            using (StreamReader sr = new StreamReader(fs))
            {
                var content = await sr.ReadToEndAsync().ConfigureAwait(false);
                var lines = content.Split('\n');
                foreach (var line in lines)
                {
                    try
                    {
                        // Only '\r' is trimmed and no spaces are removed, so "RunOnBox = true"
                        // yields the key "RunOnBox " and the value " true".
                        var split = line.Trim('\r').Split('=');
                        if (split.Length == 1)
                        {
                            // A line without '=' becomes a key with an empty value; an empty line
                            // adds the key "". A second occurrence of the same key makes Add
                            // throw, which is logged while the first value is kept.
                            _configDictionary.Add(split[0], string.Empty);
                        }
                        else if (split.Length == 2)
                        {
                            _configDictionary.Add(split[0], split[1]);
                        }
                        else
                        {
                            Log.Error("Could not parse setup.config line: '" + line + "'. A maximum of one '=' is allowed.");
                        }
                    }
                    catch
                    {
                        Log.Error("Could not parse setup.config line: '" + line + "' ");
                    }
                }
            }
        }
    }
}
