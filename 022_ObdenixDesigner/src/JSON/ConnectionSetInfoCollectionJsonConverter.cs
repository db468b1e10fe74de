/*
 * Reads a JSON object whose property names are connection ids and whose values are connection
 * objects into a ConnectionInfoCollection, and writes the collection back in the same shape. On
 * read, the concrete type of each entry comes from its "ElementTypeName" value. An entry that
 * cannot be read is logged and skipped, so one bad connection does not stop the others from
 * loading. On write, each connection is serialized, its "Id" property is removed and the id
 * becomes the entry's key, so the id appears only once in the output.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Helpers;
using System;

namespace Obdenix.Designer.JSON;

internal class ConnectionSetInfoCollectionJsonConverter : JsonConverter<ConnectionInfoCollection>
{
    public override ConnectionInfoCollection ReadJson(JsonReader reader, Type objectType,
        ConnectionInfoCollection existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // objectType is created through its parameterless constructor. If the result is not a
        // ConnectionInfoCollection, `as` yields null and the NotSupportedException below is
        // thrown.
        var returnObj = Activator.CreateInstance(objectType) as ConnectionInfoCollection;

        if (returnObj == null)
            throw new NotSupportedException(ResourcesHelper.GetValue(
                "ConnectionSetInfoCollectionJsonConverter_TheConnectionCollectionJsonConverterDoesNotSupportObjectsOfType_0_",
                objectType));

        var connectionsObject = JObject.Load(reader);
        foreach (var jToken in connectionsObject)
            try
            {
                if (jToken.Value is not JObject item)
                    throw new Exception(ResourcesHelper.GetValue(
                        "ConnectionSetInfoCollectionJsonConverter_CouldNotReadConnectionWithId_0_", jToken.Key));
                var localConTypeStr = item.Value<string>("ElementTypeName");
                // A missing or unresolvable type name leaves localConType null, and it is still
                // passed to DeserializeModel. A resolved type that does not derive from
                // ConnectionInfo skips deserialization, so connectionInfo stays null and is
                // rejected below.
                var localConType = localConTypeStr != null ? Type.GetType(localConTypeStr) : null;
                var connectionInfo = localConType == null || typeof(ConnectionInfo).IsAssignableFrom(localConType)
                    ? JsonHelper.DeserializeModel(item.ToString(), localConType) as ConnectionInfo
                    : null;

                if (connectionInfo == null || string.IsNullOrEmpty(jToken.Key))
                {
                    // An entry that has both "Name" and "ElementTypeName" but gave no connection
                    // is reported as an unsupported type. Every other failure, including an empty
                    // key, gets the generic could-not-read message.
                    if (jToken.Value is JObject { } itemObj && itemObj.ContainsKey("Name") &&
                        itemObj.ContainsKey("ElementTypeName"))
                        throw new Exception(ResourcesHelper.GetValue(
                            "ConnectionSetInfoCollectionJsonConverter_CouldNotLoadConnectionBecauseTheType_0_IsNotSupportedByThisDesignerVersion",
                            itemObj["ElementTypeName"]));
                    throw new Exception(ResourcesHelper.GetValue(
                        "ConnectionSetInfoCollectionJsonConverter_CouldNotReadConnectionWithId_0_", jToken.Key));
                }

                // The dictionary key overrides any id found in the entry's body.
                connectionInfo.Id = jToken.Key;
                returnObj.AddOrUpdateConnection(connectionInfo);
            }
            catch (Exception exc)
            {
                // Only the message is logged, and the loop continues with the next entry.
                LogHelper.Error(exc.Message);
            }

        return returnObj;
    }

    public override void WriteJson(JsonWriter writer, ConnectionInfoCollection value, JsonSerializer serializer)
    {
        var tmpDict = new System.Collections.Generic.Dictionary<string, JObject>();

        foreach (var conInfo in value)
        {
            var tmpJO = JObject.Parse(JsonHelper.SerializeObject(conInfo, false));
            if (tmpJO.ContainsKey("Id")) tmpJO.Remove("Id");
            // Dictionary.Add throws on a duplicate or null Id, which aborts the whole write.
            tmpDict.Add(conInfo.Id, tmpJO);
        }

        var dictObj = JObject.FromObject(tmpDict);

        dictObj.WriteTo(writer);
    }
}
