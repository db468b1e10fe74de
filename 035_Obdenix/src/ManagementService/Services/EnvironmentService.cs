using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading.Tasks;
using Obdenix.Common.Logging;
using Obdenix.Common.Services;

namespace Obdenix.ManagementService.Services
{
    internal static class EnvironmentService
    {
        private static bool _isInitialized;
        private static AsyncFileManager _asyncFileManager;

        #region File Variable Names

        private const string ObdenixEnvironmentVariableName = "OBDENIX";
            
        #endregion File Variable Names

        /// <summary>
        /// Loads the environment file once and recreates it if it cannot be read.
        /// </summary>
        public static async Task InitializeAsync(bool firstTry = true)
        {
            if (!_isInitialized)
            {
                _asyncFileManager = new AsyncFileManager(StringConstants.EnvironmentsJsonFilePath, true);
                try
                {
                    await _asyncFileManager.LoadConfigurationAsync();
                }
                catch (JsonReaderException e)
                {
                    if (File.Exists(StringConstants.EnvironmentsJsonFilePath))
                    {
                        if (firstTry)
                        {
                            File.Delete(StringConstants.EnvironmentsJsonFilePath);
                            Log.Critical($"Could not read {StringConstants.EnvironmentsJsonFilePath}. Try to recreate.\n", e);
                            await InitializeAsync(false);
                        }
                    }
                }

                // A new file is seeded with the OBDENIX variable of the user environment.
                if (_asyncFileManager.FileCreated)
                {
                    var obdenix = Environment.GetEnvironmentVariable(ObdenixEnvironmentVariableName, EnvironmentVariableTarget.User);
                    _asyncFileManager.SetVariable(ObdenixEnvironmentVariableName, obdenix);

                }
                // Migration runs on every first initialization, and _isInitialized is set only at
                // the end, so a throw allows a later retry.
                ObdenixPropertiesMigration.Migrate(_asyncFileManager);
                _isInitialized = true;
            }
        }

        /// <summary>
        /// Throws NullReferenceException if called before InitializeAsync.
        /// </summary>
        public static string GetEnvironmentVariable(string name)
        {
            return _asyncFileManager.GetVariable(name);
        }

        #region set

        public static void SetEnvironmentVariable(string name, string value)
        {
            try
            {
                _asyncFileManager.SetVariable(name, value);
               
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }
        #endregion set

    }
}
