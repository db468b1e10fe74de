using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using ConnectionInfo = Obdenix.Designer.ConnectionManager.ConnectionInfo;

namespace Obdenix.Designer.ExitPoints
{
    /// <summary>
    /// PackageLoading exit point class
    /// has to be in this namespace or otherwise the pluginloader does not find this class
    /// </summary>
    public static partial class PackageLoadingExitPoints
    {
        /// <summary>
        /// Extracts the S7 connection from the package JSON and adds it to the connections object
        /// </summary>
        /// <param name="packageJson"></param>
        /// <param name="connectionsObject"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="MessageException"></exception>
        public static string ExtractSiemensS7Connection(string packageJson, JObject connectionsObject)
        {
            // The check runs before the try block, so a null connections object reaches the caller
            // as ArgumentNullException rather than being wrapped in MessageException.
            if (connectionsObject == null)
            {
                throw new ArgumentNullException(nameof(connectionsObject));
            }

            // Every failure inside, including a null or non-object package JSON, is logged and
            // rethrown as one localized MessageException, so callers see a single exception type.
            try
            {
                var packageObject = JsonConvert.DeserializeObject(packageJson) as JObject;
                var elementsArray = packageObject["Data"]?["Elements"] as JArray;

                // add all S7 connections to the connections object and remove the information from the datasource JSON
                if (elementsArray != null)
                {
                    // The cast assumes every element is a JSON object; any other token ends the
                    // loop with an exception.
                    foreach (JObject datasource in elementsArray)
                    {
                        S7ConnectionInfo connectionInfo = new S7ConnectionInfo();
                        var name = datasource.Value<string>("Name");
                        var connectionId = datasource.Value<string>("ConnectionId");
                        var elementTypeName = datasource.Value<string>("ElementTypeName");

                        // Only S7 list elements without a connection id are migrated; a data
                        // source that already has one is left untouched, so running this twice
                        // does not create duplicate connections.
                        if (string.IsNullOrEmpty(connectionId) && elementTypeName.Equals("S7ListElementInfo"))
                        {
                            // use the missing connection id for existing S7 connections and use plc as connection
                            var plcObject = (JObject)datasource.GetValue("Plc");
                            // The explicit cast only tolerates a missing "Plc" key or an object; a
                            // value of another JSON type throws before this check.
                            if (plcObject == null)
                            {
                                throw new InvalidOperationException($"Creating S7 Shared Connection: Could not find plc information for datasource '{name}'.");
                            }

                            // Rack and Slot are read as short, so a missing or null value in the
                            // JSON fails the conversion rather than defaulting to zero.
                            connectionInfo.Ip = plcObject.Value<string>("Ip");
                            connectionInfo.Rack = plcObject.Value<short>("Rack");
                            connectionInfo.Slot = plcObject.Value<short>("Slot");
                            // The PLC block is removed from the data source so the settings live
                            // only in the shared connection.
                            datasource.Remove("Plc");

                            // A fresh S7ConnectionInfo is created per data source, so the id is
                            // derived from the data source name here; two data sources with the
                            // same name map to the same id and the later one replaces the earlier
                            // connection.
                            connectionInfo.Id = string.IsNullOrEmpty(connectionInfo.Id)
                                ? ConnectionManagerHelper.CreateUniqueIdFromString(name)
                                : connectionInfo.Id;

                            var connectionObject = JObject.FromObject(connectionInfo);
                            // JObject.Add does not overwrite existing values, remove the key from the object first to make overwriting possible
                            if (connectionsObject.ContainsKey(connectionInfo.Id))
                            {
                                connectionsObject.Remove(connectionInfo.Id);
                            }

                            // Removing first and then adding gives last-wins behaviour for a
                            // repeated id instead of the exception Add raises on a duplicate key.
                            connectionsObject.Add(connectionInfo.Id, connectionObject);

                            // set new connection id
                            datasource.Value<string>("ElementTypeName");
                            // A data source that has the key but an empty value also reaches this
                            // branch, so its empty value is replaced with the new id.
                            if (string.IsNullOrEmpty(datasource.Value<string>("ConnectionId")))
                            {
                                datasource["ConnectionId"] = connectionInfo.Id;
                            }
                            else
                            {
                                // this should never be the case
                                if (!datasource.Value<string>("ConnectionId").Equals(connectionInfo.Id, StringComparison.InvariantCulture))
                                {
                                    throw new InvalidOperationException("Connection loading exit point, mismatching connection ids");
                                }
                            }
                        }
                    }
                }

                // return the package JSON and the prepared connections object
                return packageObject.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                throw new MessageException(ResourcesHelper.GetValue("_General_AnErrorOccurredWhenAdjustingTheConnectionInformationOfTheVis"));
            }
        }

        /// <summary>
        /// Update the 'Resource' and 'Template' controls of the package by adding the connection id to the
        /// resource element that matches the given resource id.
        /// </summary>
        /// <param name="packageObject">The package object</param>
        /// <param name="resourceId">The resource id</param>
        /// <param name="connectionId">The connection id</param>
        private static void UpdateControlResourceConnections(JObject packageObject, string resourceId, string connectionId)
        {
            // Walks every screen's controls and every control inside a template, attaching the
            // connection id to resources with the given id.
            var screens = packageObject["Screens"] as JArray;
            if (screens != null)
            {
                foreach (var screen in screens)
                {
                    var controls = ((JObject)screen)["Controls"] as JArray;
                    if (controls != null)
                    {
                        foreach (JObject control in controls)
                        {
                            // direct 'Resource' control elements
                            var resource = control["Resource"] as JObject;
                            if (resource != null)
                            {
                                UpdateResourceElementConnectionIds(resource, resourceId, connectionId);

                                // A control that has its own Resource is not searched for a
                                // Template.
                                continue;
                            }

                            // check in 'Template'
                            var template = control["Template"] as JObject;
                            if (template != null)
                            {
                                // this is a StateControlTemplate, loop all controls there
                                var templateControls = template["Controls"] as JArray;
                                if (templateControls != null)
                                {
                                    foreach (var templateControl in templateControls)
                                    {
                                        var templateResource = ((JObject)templateControl)["Resource"] as JObject;
                                        if (templateResource != null)
                                        {
                                            UpdateResourceElementConnectionIds(templateResource, resourceId, connectionId);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the connection id only when the resource's ID matches exactly, ordinal and
        /// case-sensitive, and never overwrites a ConnectionId that is set.
        /// </summary>
        private static void UpdateResourceElementConnectionIds(JObject resourceElement, string resourceId, string connectionId)
        {
            // if the id matches we have to add the connection id to this resource
            var id = resourceElement.Value<string>("ID");
            if (!string.IsNullOrEmpty(id) && id.Equals(resourceId, StringComparison.InvariantCulture))
            {
                if (string.IsNullOrEmpty(resourceElement.Value<string>("ConnectionId")))
                {
                    resourceElement["ConnectionId"] = connectionId;
                }
            }
        }

        /// <summary>
        /// Cleans the connections from the package that are not referenced by the package.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <param name="tempPackageFolderPath">The temporary package folder path where the uncleaned package resides.</param>
        public static void CleanConnections(PackageInfo package, string tempPackageFolderPath)
        {
            // Nothing is cleaned when there is no package or no connection collection.
            if (package != null && package.Connections != null)
            {
                package.CleanUnreferencedConnections(tempPackageFolderPath);
            }
        }

        public static List<string> Changes { get; } = new List<string>();
    }
}
