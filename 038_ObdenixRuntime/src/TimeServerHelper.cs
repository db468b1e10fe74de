/*
 * Reports whether the time server is usable: preview mode returns true without asking, otherwise
 * the management service's reply is parsed and its boolean "state" field returned.
 */
using System;
using System.Threading.Tasks;
using Obdenix.Common.Logging;
using Newtonsoft.Json.Linq;

namespace Obdenix.Runtime
{
    internal static class TimeServerHelper
    {
        public static async Task<bool> CheckTimeserverAsync()
        {
            if (!App.Preview)
            {
                try
                {
                    var response = await RuntimePage.Current.ManagementServiceClient.CallGetTimeServerStatusAsync().ConfigureAwait(false);
                    var status = JObject.Parse(response);
                    return status.Value<bool>("state");
                }
                catch
                {
                    // Any failure, including a reply that is not a JSON object, reads as false.
                    return false;
                }
            }
            return true;
        }
    }
}
