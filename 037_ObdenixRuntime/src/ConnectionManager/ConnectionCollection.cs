/*
 * Holds connections, finds them by Id, and cleans them all up concurrently, logging each failure
 * instead of throwing.
 */
using Obdenix.Runtime.Json;

using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Obdenix.Common.Logging;

namespace Obdenix.Runtime.ConnectionManager
{
    [JsonConverter(typeof(ConnectionCollectionJsonConverter))]
    public class ConnectionCollection : DataCollection<Connection>
    {
        public Connection this[string id]
        {
            get
            {
                return this.GetByStringSelector(id, c => c.Id);
            }
        }

        public bool ContainsId(string id)
        {
            // A null or empty id returns false without a lookup.
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            return this[id] != null;
        }

        public async Task CleanupAsync()
        {
            // Every CleanupAsync starts here while the map is built, so the cleanups run
            // concurrently. Connection names must be distinct, because ToDictionary throws on a
            // duplicate key.
            var taskMap = this.ToDictionary(c => c.Name, c => c.CleanupAsync());

            try
            {
                await Task.WhenAll(taskMap.Values);
            }
            catch
            {
                // WhenAll surfaces only one exception, so each task is checked and every faulted
                // cleanup is logged by name. Canceled tasks are not faulted and are not logged,
                // and nothing is rethrown.
                foreach (var pair in taskMap)
                {
                    var key = pair.Key;
                    var task = pair.Value;

                    if (task.IsFaulted)
                    {
                        var exception = task.Exception.GetBaseException();
                        Log.Error($"Error to cleanup the connection '{key}'.", exception);
                    }
                }
            }
        }
    }

}
