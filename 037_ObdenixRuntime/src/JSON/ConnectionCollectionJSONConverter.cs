/*
 * Reads and writes a ConnectionCollection as one JSON object whose property names are connection
 * ids and whose values are serialized connections. ReadJson resolves each entry's concrete
 * Connection type from its ElementTypeName field and adds it to a fresh collection, logging and
 * skipping entries that fail. WriteJson emits the reverse mapping, keyed by each connection's Id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Runtime.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Runtime.Json
{
    public class ConnectionCollectionJsonConverter : JsonConverter<ConnectionCollection>
    {

        public override ConnectionCollection ReadJson(JsonReader reader, Type objectType, ConnectionCollection existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // A new instance of the requested type is built and existingValue is ignored, so
            // reading replaces rather than merges.
            var set = Activator.CreateInstance(objectType) as ConnectionCollection;
            if (set == null)
                throw new NotSupportedException($"The credentials collection json converter does not support objects of type {objectType}.");

            var observableObject = JsonConvert.DeserializeObject<Dictionary<string, JToken>>(JObject.Load(reader).ToString());

            string[] ids = observableObject?.Keys?.ToArray() ?? Array.Empty<string>();
            var duplicateIds = from x in ids
                               group x by x into g
                               let count = g.Count()
                               where count >= 2
                               select g;
            // An id seen twice aborts the whole load: the still-empty collection is returned after
            // one critical log entry.
            if (duplicateIds.Any())
            {
                Log.Critical("Cannot load credentials with duplicate ids.");
                return set;
            }

            foreach (var pair in observableObject)
            {
                try
                {
                    var connectionObject = pair.Value as JObject;
                    if (connectionObject == null)
                        throw new Exception($"Could not read credential set (id: {pair.Key} from Connections.pbcx");
                    var elementType = connectionObject.Value<string>("ElementTypeName");
                    elementType = elementType.Replace("Designer", "Runtime");
                    // Maps a designer type name to its runtime counterpart, e.g.
                    // "X.Designer.FooInfo" becomes "X.Runtime.Foo"; every occurrence is replaced,
                    // not just a prefix or suffix.
                    elementType = elementType.Replace("Info", "");
                    var type = elementType != null ? System.Type.GetType(elementType) : null;

                    var model = JsonHelper.DeserializeModel(connectionObject.ToString(), type) as Connection;
                    // The dictionary key, not any id inside the JSON body, becomes the
                    // connection's Id.
                    model.Id = pair.Key;
                    if (string.IsNullOrEmpty(model.Id))
                        throw new Exception($"Could not deserialize credential set (id: {pair.Key} from Connections.pbcx");

                    set.Add(model);
                }
                catch (Exception e)
                {
                    // Failures are per entry: the message is logged and the loop moves on, so one
                    // bad connection does not stop the rest from loading.
                    Log.Critical(e.Message);
                }
            }

            return set;
        }

        public override void WriteJson(JsonWriter writer, ConnectionCollection value, JsonSerializer serializer)
        {
            var output = new Dictionary<string, JObject>();
            foreach (var set in value)
            {
                // Each connection goes through JsonConvert with default settings, not the passed
                // serializer; two connections with the same Id make Dictionary.Add throw.
                output.Add(set.Id, JObject.Parse(JsonConvert.SerializeObject(set)));
            }

            JObject.FromObject(output).WriteTo(writer);
        }
    }
}
