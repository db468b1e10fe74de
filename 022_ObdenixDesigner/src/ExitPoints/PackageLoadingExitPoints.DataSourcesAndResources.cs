/*
 * Migrates saved packages to newer formats while they load, working mostly on the raw JSON tree
 * before it becomes a model. Most methods take the package root as a JObject (or a JSON string
 * they parse), change that tree in place and return it serialized, so the caller gets both the
 * changed object and its text. The Webpage, Feed, Microsoft Calendar and Excel migrations also
 * write into a separate connections JObject whose properties are connection objects keyed by their
 * id, and change elements to point at those ids. Removals that users should know about are
 * reported to the current loading summary, or in a message box when no summary exists. The last
 * three methods work on an already built PackageInfo and fix resource paths, reload intervals and
 * photo frame sources.
 */
using ERPConnect;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Media;
using Opc.Ua;

namespace Obdenix.Designer.ExitPoints
{
    public static partial class PackageLoadingExitPoints
    {

        /// <summary>
        /// [Migration version 7]
        /// Older packages store the user agent in "UserAgent/UserAgent" and do not yet have "Browser".
        /// Pass the user agent on as Browser.UserAgent.
        /// </summary>
        /// <param name="obj">Root object of the package.</param>
        /// <returns>Returns the converted package as a string.</returns>
        private static string TransferUserAgentToBrowser(JObject obj)
        {
            string userAgent = "Obdenix";
            // All three checks are needed before the casts: a missing UserAgent, a UserAgent that
            // is not an object, or one without the inner property leaves the package unchanged and
            // adds no Browser property.
            if (obj.ContainsKey("UserAgent") && obj["UserAgent"] is JObject && ((JObject)obj["UserAgent"]).ContainsKey("UserAgent"))
            {
                // The inner value is read through JValue.Value and cast to string, so the Browser
                // object carries the stored text exactly as saved.
                userAgent = (string)((JValue)((JObject)obj["UserAgent"])["UserAgent"]).Value;
                // Builds Browser with the carried-over user agent and both certificate and
                // cross-platform flags set to false. The old UserAgent object is left in the
                // package.
                var browserObj = new JObject();
                var userAgentObj = new JProperty("UserAgent", userAgent);
                var allowAllCertificatesObj = new JProperty("AllowAllCertificates", false);
                var allowCrossPlatformUsageObj = new JProperty("AllowCrossPlatformUsage", false);
                browserObj.Add(userAgentObj);
                browserObj.Add(allowAllCertificatesObj);
                browserObj.Add(allowCrossPlatformUsageObj);
                obj.Add(new JProperty("Browser", browserObj));
            }
            // The JObject passed in has been changed in place, so the caller's object and the
            // returned text match.
            return obj.ToString();
        }

        /// <summary>
        /// [Migration version 7]
        /// Remove Datasources and Resources of Obdenix Bridge because it is no longer supported.
        /// </summary>
        /// <param name="obj">Root object of the package.</param>
        /// <returns>Returns the converted package as a string.</returns>
        private static string RemoveBridgeDatasourcesAndResources(JObject obj)
        {
            bool bridgeResourcesFound = false;

            // The JSONPath filter keeps only data elements whose embedded Resource has the bridge
            // type name. ToList takes the matches first, so removing them does not change the
            // sequence still being enumerated.
            List<JToken> filteredBridgeSelections = obj.SelectTokens("$.Data.Elements[?(@.Resource.ResourceTypeName == 'NetworkShareFileResourceInfo')]").ToList();

            for (int i = 0; i < filteredBridgeSelections.Count; i++)
            {
                // Remove on a token inside an array takes it out of the Elements array itself.
                filteredBridgeSelections[i].Remove();
                bridgeResourcesFound = true;
            }

            // One warning is shown no matter how many elements were removed.
            if (bridgeResourcesFound)
            {
                // During a load that collects a summary the warning goes there; otherwise it is
                // shown at once over the main window.
                if (LoadingSummary.Current != null)
                {
                    LoadingSummary.Current.AddWarning(ResourcesHelper.GetValue("_General_ObdenixBridgeIsNoLongerSupported_Therefore_ObdenixBridge"));
                }
                else
                {
                    MessageBoxHelper.ShowWarning(MainWindow.Current, ResourcesHelper.GetValue("_General_ObdenixBridgeIsNoLongerSupported_Therefore_ObdenixBridge"));
                }
            }


            // The recursive descent "..Controls" finds Controls arrays at any depth, for example
            // inside screens. These controls are removed without any warning.
            List<JToken> controlBridgeResources = obj.SelectTokens("$..Controls[?(@.Resource.ResourceTypeName == 'NetworkShareFileResourceInfo')]").ToList();

            for (int i = 0; i < controlBridgeResources.Count; i++)
            {
                controlBridgeResources[i].Remove();
            }


            bool packageBridgeResourcesFound = false;

            // Only the top-level package Resources array is searched here, and its removals have
            // their own warning text.
            List<JToken> packageBridgeResources = obj.SelectTokens("$.Resources[?(@.ResourceTypeName == 'NetworkShareFileResourceInfo')]").ToList();

            for (int i = 0; i < packageBridgeResources.Count; i++)
            {
                packageBridgeResources[i].Remove();
                packageBridgeResourcesFound = true;                
            }

            if(packageBridgeResourcesFound)
            {
                if (LoadingSummary.Current != null)
                {
                    LoadingSummary.Current.AddWarning(ResourcesHelper.GetValue("PackageLoadingExitPoints_ObdenixBridgeIsNoLongerSupported_Therefore_ObdenixBridge_1"));
                }
                else
                {
                    MessageBoxHelper.ShowWarning(MainWindow.Current, ResourcesHelper.GetValue("PackageLoadingExitPoints_ObdenixBridgeIsNoLongerSupported_Therefore_ObdenixBridge_1"));
                }
            }

            return obj.ToString();
        }

        /// <summary>
        /// [Migration version 3]
        /// Webpages has no more Authentication property. We must create us a connection for each old authentication.
        /// </summary>
        /// <param name="jsonObject">package as json object</param>
        /// <param name="connectionsObject">connection objects as json object</param>
        /// <returns>package as json string</returns>
        private static string UpdateWebpageDataSources(JObject jsonObject, JObject connectionsObject)
        {
            // The pattern match skips the whole migration when Data or Data.Elements is missing or
            // is not an array.
            if (jsonObject["Data"]?["Elements"] is JArray elements)
            {
                foreach (JObject element in elements)
                {
                    string elementTypeName = element.Value<string>("ElementTypeName");
                    // Elements that already have a ConnectionId are skipped, so running this again
                    // does not create a second connection for the same element.
                    if ("WebpageListElementInfo" == elementTypeName && element.Value<string>("ConnectionId") == null)
                    {
                        string absoluteUri = element.Value<string>("Uri");
                        var authInfoObject = element.Value<JObject>("Authentication");
                        string name = element.Value<string>("Name");
                        // A missing Authentication object gives a connection with null
                        // Authentication rather than an error.
                        var webAuthInfo = authInfoObject != null
                            ? JsonHelper.DeserializeModel<WebAuthInfo>(authInfoObject.ToString())
                            : null;
                        string uri;
                        // A Uri holding script code is kept whole as the host, since it cannot be
                        // split yet. Otherwise only the path part from SplitIntoPathAndName
                        // becomes the host and the name part is dropped.
                        if (ScriptHelper.ContainsCode(absoluteUri))
                        {
                            uri = absoluteUri;
                        }
                        else
                        {
                            (string path, _) = UriHelper.SplitIntoPathAndName(absoluteUri);
                            uri = path;
                        }
                        var connection = new UrlResourceConnectionInfo();
                        // The connection name comes from the DisplayName attribute of the
                        // connection type, or "-" when the type has none, passed through
                        // CreateNameFromString.
                        connection.Name = ConnectionManagerHelper.CreateNameFromString((typeof(UrlResourceConnectionInfo).GetCustomAttributes(typeof(DisplayNameAttribute), true).FirstOrDefault() as DisplayNameAttribute)?.DisplayName ?? "-");
                        // The id is built from the element's Name, and the same id is both the key
                        // in the connections object and the element's new ConnectionId.
                        connection.Id = ConnectionManagerHelper.CreateUniqueIdFromString(name);
                        connection.Host = uri;
                        connection.Authentication = webAuthInfo;
                        JObject connectionObj = JObject.FromObject(connection);
                        // The connection is stored as its serialized JObject, keyed by its id, in
                        // the same shape as the other connections.
                        connectionsObject.Add(connection.Id, connectionObj);
                        // The element now refers to the connection and loses its own
                        // Authentication; its Uri property stays on the element.
                        element["ConnectionId"] = connection.Id;
                        element.Remove("Authentication");
                    }
                }
            }
            return jsonObject.ToString();
        }

        /// <summary>
        /// [Migration version 3]
        /// Feeds has no Authentication property because Connections were introduced. We must create us a connection for each old authentication.
        /// </summary>
        /// <param name="jsonObject">package as json object</param>
        /// <param name="connectionsObject">connection objects as json object</param>
        /// <returns>package as json string</returns>
        private static string UpdateFeedDataSources(JObject jsonObject, JObject connectionsObject)
        {
            // Same steps as the webpage migration, applied to feed elements; a missing
            // Data.Elements array leaves the package unchanged.
            if (jsonObject["Data"]?["Elements"] is JArray elements)
            {
                foreach (JObject element in elements)
                {
                    string elementTypeName = element.Value<string>("ElementTypeName");
                    // Only feed elements without a ConnectionId are converted, which keeps reruns
                    // from adding duplicate connections.
                    if ("FeedListElementInfo" == elementTypeName && element.Value<string>("ConnectionId") == null)
                    {
                        string absoluteUri = element.Value<string>("Uri");
                        var authInfoObject = element.Value<JObject>("Authentication");
                        string name = element.Value<string>("Name");
                        var webAuthInfo = authInfoObject != null
                            ? JsonHelper.DeserializeModel<WebAuthInfo>(authInfoObject.ToString())
                            : null;
                        string uri;
                        // Script-valued URIs are kept whole; plain URIs are reduced to their path
                        // part for the connection host.
                        if (ScriptHelper.ContainsCode(absoluteUri))
                        {
                            uri = absoluteUri;
                        }
                        else
                        {
                            (string path, _) = UriHelper.SplitIntoPathAndName(absoluteUri);
                            uri = path;
                        }
                        var connection = new UrlResourceConnectionInfo();
                        connection.Name = ConnectionManagerHelper.CreateNameFromString((typeof(UrlResourceConnectionInfo).GetCustomAttributes(typeof(DisplayNameAttribute), true).FirstOrDefault() as DisplayNameAttribute)?.DisplayName ?? "-");
                        // The element name gives the id under which the connection is stored and
                        // which the element then refers to.
                        connection.Id = ConnectionManagerHelper.CreateUniqueIdFromString(name);
                        connection.Host = uri;
                        connection.Authentication = webAuthInfo;
                        JObject connectionObj = JObject.FromObject(connection);
                        connectionsObject.Add(connection.Id, connectionObj);
                        element["ConnectionId"] = connection.Id;
                        // Authentication moves onto the connection, so it is removed from the
                        // element.
                        element.Remove("Authentication");
                    }
                }
            }
            return jsonObject.ToString();
        }

        /// <summary>
        /// [Migration version 5]
        /// Microsoft Calendar no longer uses an AuthToken but a Connection instead.
        /// </summary>
        /// <param name="jsonObject"></param>
        /// <param name="connectionsObject"></param>
        /// <returns></returns>
        private static string UpdateMicrosoftCalendarDataSources(JObject jsonObject, JObject connectionsObject)
        {
            if (jsonObject["Data"]?["Elements"] is JArray elements)
            {
                foreach (JObject element in elements)
                {
                    string elementTypeName = element.Value<string>("ElementTypeName");
                    // Only calendar elements not yet linked to a connection are converted.
                    if ("MicrosoftCalendarList2ElementInfo" == elementTypeName && element.Value<string>("ConnectionId") == null)
                    {
                        // A missing AuthToken gives a connection with a null token; the element is
                        // still linked to it.
                        string authToken = element.Value<string>("AuthToken");
                        string name = element.Value<string>("Name");

                        var connection = new MicrosoftGraphConnectionInfo();
                        // Naming follows the same rule as the URL connections: the type's
                        // DisplayName, or "-" when it has none.
                        connection.Name = ConnectionManagerHelper.CreateNameFromString((typeof(MicrosoftGraphConnectionInfo).GetCustomAttributes(typeof(DisplayNameAttribute), true).FirstOrDefault() as DisplayNameAttribute)?.DisplayName ?? "-");
                        connection.Id = ConnectionManagerHelper.CreateUniqueIdFromString(name);
                        connection.AuthToken = authToken;
                        JObject connectionObj = JObject.FromObject(connection);
                        connectionsObject.Add(connection.Id, connectionObj);
                        element["ConnectionId"] = connection.Id;
                        // The token now lives only on the connection, so the element's copy is
                        // removed.
                        element.Remove("AuthToken");
                    }
                }
            }
            return jsonObject.ToString();
        }

        /// <summary>
        /// [Migration version 10]
        /// ExcelDataSources now use resources. Add the resources to all ExcelDataSources that still refer to a connection.
        /// Replaces the Excel connection by a resource connection if this ExcelDataSource relates to a cloud or network share connection.
        /// </summary>
        /// <param name="jsonObject"></param>
        /// <param name="connectionsObject"></param>
        /// <returns></returns>
        private static string AddResourcePropertyInExcelDataSourceElementInfo(JObject jsonObject, JObject connectionsObject)
        {
            if(jsonObject["Data"]?["Elements"] is JArray elements)
            {
                // The connections are deserialized once, before the loop. Changes made to
                // connectionsObject below are not seen here, so a later element with the same
                // ConnectionId still finds the original Excel connection.
                var connectionsCollection = JsonHelper.DeserializeConnections(connectionsObject.ToString());

                foreach (JObject element in elements)
                {
                    string elementTypeName = element.Value<string>("ElementTypeName");
                    if ("ExcelListElementInfo" == elementTypeName)
                    {
                        // Only elements that still use a connection and have no Resource are
                        // converted, so converted elements are left alone on a rerun.
                        if (element.Value<JObject>("Resource") == null && element.Value<string>("ConnectionId") != null)
                        {
                            string? connectionId = element.Value<string>("ConnectionId");
                            // The "as" cast leaves null when the connection is not an Excel
                            // connection. That case falls to case null in the switch below, which
                            // leaves the element unconverted.
                            var excelConnectionInfo = (connectionsCollection[connectionId] as ExcelConnectionInfo);

                            // Type patterns also match subclasses, which is why each case compares
                            // the exact runtime type before replacing the connection.
                            switch (excelConnectionInfo)
                            {
                                case ExcelTokenConnectionInfo tokenConnectionInfo:
                                    // A subclass of the token type matches this case but fails the
                                    // exact type check, so its connection is left as is.
                                    if (excelConnectionInfo.GetType().Equals(typeof(ExcelTokenConnectionInfo)))
                                    {
                                        // A SharePoint token connection becomes a SharePoint
                                        // resource connection with the same Id and Name; the
                                        // refresh token becomes Token.
                                        if (tokenConnectionInfo.FileSourceType == FileSourceType.SharePoint)
                                        {
                                            JObject? connection = JObject.FromObject(new SharePointResourceConnectionInfo()
                                            {
                                                ConnectionType = tokenConnectionInfo.ConnectionType,
                                                Token = tokenConnectionInfo.RefreshToken,
                                                Name = excelConnectionInfo.Name,
                                                Id = excelConnectionInfo.Id
                                            });

                                            // JObject.Add throws when the property name already
                                            // exists, so the old entry is removed before the new
                                            // one is added under the same id.
                                            if(connectionsObject.ContainsKey(excelConnectionInfo.Id))
                                            {
                                                connectionsObject.Remove(excelConnectionInfo.Id);
                                            }

                                            connectionsObject.Add(excelConnectionInfo.Id, connection);
                                        }
                                        else if (tokenConnectionInfo.FileSourceType == FileSourceType.OneDrive)
                                        {
                                            JObject? connection = JObject.FromObject(new OneDriveResourceConnectionInfo()
                                            {
                                                ConnectionType = tokenConnectionInfo.ConnectionType,
                                                Token = tokenConnectionInfo.RefreshToken,
                                                Name = excelConnectionInfo.Name,
                                                Id = excelConnectionInfo.Id
                                            });

                                            if (connectionsObject.ContainsKey(excelConnectionInfo.Id))
                                            {
                                                connectionsObject.Remove(excelConnectionInfo.Id);
                                            }

                                            connectionsObject.Add(excelConnectionInfo.Id, connection);
                                        }
                                    }
                                    else if (excelConnectionInfo.GetType().Equals(typeof(ExcelConnectionInfo)))
                                    {
                                        if (connectionsObject.ContainsKey(excelConnectionInfo.Id))
                                        {
                                            connectionsObject.Remove(excelConnectionInfo.Id);
                                        }
                                    }
                                    break;
                                case ExcelUsernamePasswordConnectionInfo usernamePasswordConnectionInfo:
                                    // A username/password connection becomes a direct network
                                    // share resource connection that keeps the credentials, Name
                                    // and Id.
                                    if (excelConnectionInfo.GetType().Equals(typeof(ExcelUsernamePasswordConnectionInfo)))
                                    {
                                        JObject? connection = JObject.FromObject(new NetworkShareFileDirectResourceConnectionInfo()
                                        {
                                            ConnectionType = usernamePasswordConnectionInfo.ConnectionType,
                                            UserName = usernamePasswordConnectionInfo.Username,
                                            Password = usernamePasswordConnectionInfo.Password,
                                            Name = excelConnectionInfo.Name,
                                            Id = excelConnectionInfo.Id
                                        });

                                        if (connectionsObject.ContainsKey(excelConnectionInfo.Id))
                                        {
                                            connectionsObject.Remove(excelConnectionInfo.Id);
                                        }

                                        connectionsObject.Add(excelConnectionInfo.Id, connection);
                                    }
                                    else if (excelConnectionInfo.GetType().Equals(typeof(ExcelConnectionInfo)))
                                    {
                                        if (connectionsObject.ContainsKey(excelConnectionInfo.Id))
                                        {
                                            connectionsObject.Remove(excelConnectionInfo.Id);
                                        }
                                    }
                                    break;
                                case null:
                                    // This continue moves on to the next element of the foreach,
                                    // so MaxItems, Resource and ConnectionId are not touched.
                                    continue;
                                default:
                                    // An exact ExcelConnectionInfo has no resource connection to
                                    // replace it, so its entry is simply removed; other subclasses
                                    // keep their entry.
                                    if (excelConnectionInfo.GetType().Equals(typeof(ExcelConnectionInfo)))
                                    {
                                        if (connectionsObject.ContainsKey(excelConnectionInfo.Id))
                                        {
                                            connectionsObject.Remove(excelConnectionInfo.Id);
                                        }
                                    }
                                    break;
                            }

                            // Every converted Excel element gets MaxItems reset to 0.
                            element["MaxItems"] = 0;

                            ResourceInfo? resourceInfo = null;

                            // The resource type is picked by the file source of the original
                            // connection. A local file keeps only the path, while OneDrive,
                            // SharePoint and network share resources point at the connection id
                            // kept above. Example: connection "c1" of type
                            // ExcelTokenConnectionInfo with FileSourceType OneDrive is replaced in
                            // the connections by a OneDrive resource connection with id "c1", and
                            // the element gets a OneDriveResourceInfo with ConnectionId "c1", Path
                            // set from DisplayName and CloudResourceIndentifier set from
                            // FileIdentifier.
                            switch (excelConnectionInfo.FileSourceType)
                            {
                                case FileSourceType.File:
                                    resourceInfo = new FileResourceInfo();
                                    (resourceInfo as FileResourceInfo).Path = excelConnectionInfo.FileIdentifier;
                                    break;
                                case FileSourceType.OneDrive:
                                    resourceInfo = new OneDriveResourceInfo()
                                    {
                                        CloudResourceIndentifier = excelConnectionInfo.FileIdentifier,
                                        ConnectionId = excelConnectionInfo.Id,
                                        Path = excelConnectionInfo.DisplayName
                                    };
                                    break;
                                case FileSourceType.SharePoint:
                                    resourceInfo = new SharePointResourceInfo()
                                    {
                                        CloudResourceIndentifier = excelConnectionInfo.FileIdentifier,
                                        ConnectionId = excelConnectionInfo.Id,
                                        Path = excelConnectionInfo.DisplayName
                                    };
                                    break;
                                case FileSourceType.NetworkShareFileDirect:
                                    // The network share resource uses FileIdentifier as its
                                    // FilePath and keeps the connection id for the credentials.
                                    resourceInfo = new NetworkShareFileDirectResourceInfo()
                                    {
                                        FilePath = excelConnectionInfo.FileIdentifier,
                                        ConnectionId = excelConnectionInfo.Id
                                    };
                                    break;
                                default:
                                    resourceInfo = null;
                                    break;
                            }

                            // The resource is embedded in the element and the ConnectionId is
                            // removed, so the element now reaches its data through the resource.
                            var resourceObj = JObject.FromObject(resourceInfo);
                            element.Add("Resource", resourceObj);
                            element.Remove("ConnectionId");
                        }
                    }
                }
            }

            return jsonObject.ToString();
        }

        /// <summary>
        /// [Migration v11 for 1.5.0]
        /// For TableGrid controls without dynamic height, a non-transparent BodyBackground replaces the Background.
        /// The DynamicHeight property of TableGrid controls is removed.
        /// </summary>
        /// <param name="jsonObject"></param>
        /// <returns></returns>
        private static string UpdateTableGridBodyBackgroundColorProperty(JObject jsonObject)
        {
            // The null-forgiving operator assumes every package being migrated has a Screens
            // property.
            foreach (var screenToken in jsonObject["Screens"]!)
            {
                // Screens without a non-empty Controls array are skipped. Only top-level controls
                // of each screen are visited, not controls nested deeper.
                if (screenToken.SelectToken("Controls") is not JArray { Count: > 0 } controlsToken) continue;

                foreach (JObject controlToken in controlsToken)
                {
                    // Only TableGrid controls that still carry DynamicHeight are changed, so
                    // already migrated controls are skipped.
                    if (controlToken["ControlTypeName"] is JValue controlTypeValue &&
                        (string)controlTypeValue.Value! == nameof(TableGridInfo) &&
                        controlToken["DynamicHeight"] != null)
                    {
                        // The stored value is compared as text with "False" and the comparison is
                        // case-sensitive.
                        if (controlToken["DynamicHeight"]!.Value<string>()!.Equals(bool.FalseString))
                        {
                            var backgroundToken = controlToken["BodyBackground"];
                            if (backgroundToken != null)
                            {
                                string? background = backgroundToken.Value<string>();
                                if (!string.IsNullOrEmpty(background))
                                {
                                    // ColorConverter parses the stored color text. For example
                                    // "#00FFFFFF" has A = 0, so Background stays as it is, while
                                    // "#FFFF0000" has A = 255 and replaces it.
                                    var color = (Color)ColorConverter.ConvertFromString(background);
                                    if (color.A != 0)
                                    {
                                        // Background is removed through its parent JProperty
                                        // before being added again, since JObject.Add does not
                                        // accept an existing name.
                                        controlToken["Background"]!.Parent!.Remove();
                                        controlToken.Add("Background", background);
                                    }
                                }
                            }
                        }
                        // DynamicHeight is removed from every matched TableGrid, whether its value
                        // was true or false.
                        controlToken["DynamicHeight"]!.Parent!.Remove();
                    }
                }
            }
            return jsonObject.ToString();
        }

        /// <summary>
        /// [Migration v15 for 1.5.5]
        /// Azure Events and IoTHub DataSource-Elements are using ScriptInfo instead of plain JSON-Strings now.
        /// The old simple JSON-Strings have to be converted.
        /// </summary>
        /// <param name="jsonObject"></param>
        /// <returns></returns>
        private static string ReplaceAzureElementsOldSimpleScriptStructure(JObject jsonObject)
        {
            // Turns a plain string property into an object whose only property is Script. For
            // example "Script": "abc" becomes "Script": { "Script": "abc" }. Values that are
            // missing or not strings, including values that have already been converted, are left
            // unchanged.
            var addConversionFor = new Action<JToken, string>((parentObject, propertyName) =>
            {
                var propertieValue = parentObject[propertyName];
                if (propertieValue is not null && propertieValue.Type == JTokenType.String)
                {
                    // A null string value becomes an empty script rather than a null one.
                    string script = propertieValue.Value<string>() ?? string.Empty;
                    JObject newValue = new JObject();
                    newValue[nameof(ScriptInfo.Script)] = script;
                    parentObject[propertyName] = newValue;
                }
            });

            // Data.Elements is indexed directly, so this migration assumes both exist.
            foreach (var packageElement in jsonObject["Data"]["Elements"]!)
            {
                // nameof yields "ElementTypeName", the property that holds each element's type
                // name.
                var elementTypeNameToken = packageElement[nameof(Obdenix.Designer.DataModels.DataElementInfo.ElementTypeName)];
                if (elementTypeNameToken is not null && elementTypeNameToken.Type == JTokenType.String)
                {
                    // The stored type name is compared with the simple class name of the Event Hub
                    // element type.
                    if (elementTypeNameToken.Value<string>() == typeof(Obdenix.Designer.DataModels.AzureEventHubListElementInfo).Name)
                    {
                        addConversionFor(packageElement, nameof(AzureEventHubListElementInfo.Script));
                    }
                    else if (elementTypeNameToken.Value<string>() == typeof(Obdenix.Designer.DataModels.AzureIoTHubListElementInfo).Name)
                    {
                        addConversionFor(packageElement, nameof(AzureIoTHubListElementInfo.Script));
                        // Each entry of an IoT Hub element's DirectMethods array has its own
                        // Script, which gets the same conversion; a missing or non-array
                        // DirectMethods is skipped.
                        var directMethodsTokenValue = packageElement[nameof(AzureIoTHubListElementInfo.DirectMethods)];
                        if (directMethodsTokenValue is not null && directMethodsTokenValue.Type == JTokenType.Array)
                        {
                            foreach (var directMethodToken in directMethodsTokenValue)
                            {
                                addConversionFor(directMethodToken, nameof(AzureIoTHubListElementDirectMethodInfo.Script));
                            }
                        }                        
                    }
                }
            }
            return jsonObject.ToString();
        }

        /// <summary>
        /// [Migration v16 for 1.5.6]
        /// S7 Data source elements no longer support Structs. Their primitives are added to the element's Primitives and the Structs are removed.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        private static string SiemensS7RemoveCustomVariables(string json)
        {
            // Null or empty input is returned unchanged, without parsing.
            if(string.IsNullOrEmpty(json))
            {
                return json;
            }

            // The parsed root is used as a JObject; the code below expects the package root to be
            // a JSON object.
            var jsonObject = JsonConvert.DeserializeObject(json) as JObject;

            if (jsonObject["Data"]?["Elements"] is JArray elements)
            {
                foreach (JObject element in elements)
                {
                    string elementTypeName = element.Value<string>("ElementTypeName");
                    // Only S7 elements are changed; the name must match exactly, with invariant
                    // culture rules.
                    if (!string.IsNullOrEmpty(elementTypeName) && elementTypeName.Equals("S7ListElementInfo", StringComparison.InvariantCulture))
                    {
                        // A missing Primitives array gives a fresh JArray. That array is
                        // attached to the element when primitives are gathered from structs.
                        var primitiveToken = element.Value<JArray>("Primitives") ?? new JArray();

                        // Each struct's Primitives entries are appended, in order, to the
                        // element's primitive list. Structs or Primitives values that are not
                        // arrays are ignored.
                        if (element.TryGetValue("Structs", out var structToken))
                        {
                            if (structToken is JArray structsArray)
                            {
                                foreach (var structScriptInfoToken in structsArray)
                                {
                                    if (((JObject)structScriptInfoToken).TryGetValue("Primitives", out var primitivesToken))
                                    {
                                        if (primitivesToken is JArray primitivesArray)
                                        {
                                            foreach (var primitiveTokens in primitivesArray)
                                            {
                                                primitiveToken.Add(primitiveTokens);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // An array taken from the element already has a parent and was filled in
                        // place. A new array has none, and it is attached only when it got
                        // entries. Example: no Primitives and two structs with 2 and 3 primitives
                        // give a new array of 5.
                        if (primitiveToken.Parent == null && primitiveToken.Count > 0)
                        {
                            element["Primitives"] = primitiveToken;
                        }
                        // Structs is removed from every S7 element, even when it held no
                        // primitives.
                        element.Remove("Structs");
                    }
                }
            }

            return jsonObject.ToString();
        }        

        /// <summary>
        /// [Migration v17 for 1.5.12]
        /// Data source elements with an embedded Resource that matches a package resource by Path and ResourceTypeName
        /// now refer to that resource by its ID. All other embedded Resources get an empty ID.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        private static string InternalResourcesRemoveResourceId(string json)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(json))
            {
                return json;
            }

            var jsonObject = JsonConvert.DeserializeObject(json) as JObject;

            if (jsonObject["Data"]?["Elements"] is JArray elements)
            {
                // Read the package resources
                var resources = (jsonObject["Resources"] is JArray resourcesArray)
                    ? JsonHelper.DeserializeObject<ResourceInfoCollection>(resourcesArray.ToString(Formatting.None))
                    : new ResourceInfoCollection();

                foreach (JObject element in elements)
                {
                    // Elements whose Resource is missing, or is not an object (for example already
                    // an ID string), are left alone.
                    if (element.ContainsKey("Resource"))
                    {
                        JToken resource = element["Resource"];

                        if (resource is JObject resourceJson)
                        {
                            // Only embedded resources with a non-empty Path can be matched to a
                            // package resource.
                            if (resourceJson.ContainsKey("Path") && !string.IsNullOrEmpty(resourceJson.Value<string?>("Path")))
                            {
                                // Search for existing ResourceInfos
                                // If the path and the internal resource type are the same, we work with the existing resource
                                var actualResourceFromPath = resources.FirstOrDefault(r => r.Path.Equals(resourceJson.Value<string?>("Path")) && r.ResourceTypeName.Equals(resourceJson.Value<string?>("ResourceTypeName")));

                                // A match also needs a non-empty ID. The embedded object is then
                                // replaced by the ID string, and continue skips the clearing
                                // below.
                                if (actualResourceFromPath != null && !string.IsNullOrEmpty(actualResourceFromPath.ID))
                                {
                                    element.Remove("Resource");
                                    element.Add("Resource", actualResourceFromPath.ID);

                                    continue;
                                }
                            }

                            // Otherwise clear the ID of the embedded resource
                            resourceJson.Remove("ID");
                            // Clearing and re-adding keeps an ID property on every embedded
                            // resource that was not matched, with an empty value.
                            resourceJson.Add("ID", string.Empty);
                        }
                    }
                }
            }
            return jsonObject.ToString();
        }

        /// <summary>
        /// Old style data sources had their reload interval property on the element info.
        /// Move the reload interval to the resource if the resource allows it (file, url)
        /// </summary>
        /// <param name="resources">The package resources.</param>
        /// <param name="associatedResource">The file or url resource that is used by the data source.</param>
        /// <param name="reloadInterval">The reload interval.</param>
        private static void AdjustResource(ResourceInfoCollection resources, ResourceInfo? associatedResource, string? reloadInterval)
        {
            // A data source without an associated resource leaves the resources unchanged.
            if (associatedResource != null)
            {
                // The resource is looked up first by ID and then by its source value. A null ID or
                // source value is replaced by the literal key "§" so the indexer gets a non-null
                // key.
                var resourceToAdjust = resources[associatedResource.ID ?? "§"] ?? resources[associatedResource.GetSourceValue() ?? "§"];
                // Only reloadable resources can take over a reload interval, and a blank interval
                // changes nothing.
                if (resourceToAdjust is ReloadableResourceInfo fileInfo && reloadInterval.IsNotNullOrWhiteSpace())
                {
                    // The interval is stored as TimeSpan text such as "00:00:30", which is 30
                    // seconds; text that does not parse is ignored.
                    if (TimeSpan.TryParse(reloadInterval, out TimeSpan actualReloadInterval))
                    {
                        // Intervals shorter than 2 seconds are ignored.
                        if (actualReloadInterval.TotalSeconds >= 2)
                        {
                            // if the resource has no reload interval or the data source reload interval is smaller, speed up the resource's refresh
                            if (fileInfo.ReloadInterval <= 0 || actualReloadInterval.TotalSeconds < fileInfo.ReloadInterval)
                            {
                                // Fractions are cut off: "00:00:45.7" gives 45. A resource at 60
                                // with a data source at 30 becomes 30; a resource at 10 stays 10;
                                // a resource at 0 or below becomes 30.
                                fileInfo.ReloadInterval = (int)actualReloadInterval.TotalSeconds;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Do housekeeping upon loading.
        /// 
        /// Reload intervals of old style data sources are moved to their resources.
        /// If the last path component of a Url Resource differs from the name generated from the full uri,
        /// it is replaced by the generated name. The resulting path does not start with a "/" character.
        /// </summary>
        /// <param name="package">The package.</param>
        private static void UpdateResources(PackageInfo package)
        {
            // The old reload intervals are moved only when some reloadable resource has a negative
            // ReloadInterval; otherwise this step is skipped.
            if (package.Resources.OfType<ReloadableResourceInfo>().Any(r => r.ReloadInterval < 0))
            {
                // Each pair from GetSpecialOldStyleResources holds a resource and the reload
                // interval text of its data source.
                foreach (var pair in PackageHelper.GetSpecialOldStyleResources(package))
                {
                    AdjustResource(package.Resources, pair.Item1, pair.Item2);
                }
            }

            foreach (UrlResourceInfo urlResourceInfo in package.Resources.OfType<UrlResourceInfo>())
            {
                (string path, string name) = UriHelper.SplitIntoPathAndName(urlResourceInfo.Path);
                // Paths without a last component are left alone.
                if (name.IsNotNullOrEmpty())
                {
                    // Resources whose Name already equals the last component are skipped before a
                    // name is generated.
                    if (urlResourceInfo.Name == null || urlResourceInfo.Name != name)
                    {
                        // The generated name is built from the connection host joined with the
                        // resource path; a missing connection contributes nothing.
                        string generatedName = UriHelper.GenerateNameFromUri(urlResourceInfo.Connection?.Host + urlResourceInfo.Path);
                        if (generatedName != name)
                        {
                            // Example: path "a" and generated name "b" give "a/b"; an empty path
                            // gives "/b", which is trimmed to "b". Backslashes are changed to
                            // slashes first.
                            urlResourceInfo.Path = (path + "/" + generatedName).Replace('\\', '/').TrimStart('/');
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Photo Frame elements stored paths to their definiton instead of the the Guids.
        /// Convert them if needed.
        /// </summary>
        /// <param name="package">The package.</param>
        private static void UpdateResourcesForPhotoFrame(PackageInfo package)
        {
            // Only top-level controls of each screen are checked for photo frames.
            foreach (ScreenInfo screen in package.Screens)
            {
                foreach (var photoFrame in screen.Controls.OfType<PhotoFrameInfo>())
                {
                    // A source is replaced only when it is not blank and the resource collection
                    // reports that it converted the paths into resource IDs; otherwise the source
                    // stays as stored.
                    if (photoFrame.Source.IsNotNullOrWhiteSpace() && package.Resources.TryConvertPathsToResourceIDsIfNeeded(photoFrame.Source, out string updatedValue))
                    {
                        photoFrame.Source = updatedValue;
                    }
                }
            }
        }
    }
}
