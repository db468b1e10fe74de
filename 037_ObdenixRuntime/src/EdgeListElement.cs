/*
 * Keeps one list row per configured edge-device mapping and keeps each row in step with its
 * device: it fills inputs, outputs and text from incoming JSON, tracks the connection state and
 * sends single boolean writes back. LoadDataFromXml reads the edge type and the mappings, then
 * InitializeItems builds the rows. SetupOverrideAsync fills in device details from mappings stored
 * in the database, writes each device identifier into the row, publishes a first update and starts
 * every device connection in the background. It registers OnNewEdgeData and
 * OnConnectionStateChanged as callbacks. Both callbacks find the row by its name column, then call
 * Items.AddOrUpdate and Update with an Edge1PropertyChangedEventArgs. CleanupOverrideAsync sets
 * _cleanup so that a dropped connection is not reconnected, then disposes the devices.
 */
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.Core.DataClients;
using Obdenix.Common.Core.DataClients.ObdenixEdge;
using Obdenix.Common.Logging;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    public class EdgeListElement : ListElement
    {
        /// <summary>
        /// NameColumn holds the mapping name, which is the key used to match rows to devices.
        /// EdgeColumn receives the device identifier during setup, and ConnectionColumn receives
        /// the current connection state.
        /// </summary>
        public const string NameColumn = "Name";
        public const string EdgeColumn = "ID";
        public const string ConnectionColumn = "Connected";

        public const string TextColumn = "Text";
        /// <summary>
        /// Each IN or OUT column is read from the device JSON as a key of the same name inside the
        /// "In" or "Out" object, so IN2 comes from In.IN2.
        /// </summary>
        public const string InColumns = "IN";
        public const string In0Column = "IN0";
        public const string In1Column = "IN1";
        public const string In2Column = "IN2";
        public const string In3Column = "IN3";
        public const string OutColumns = "OUT";
        public const string Out0Column = "OUT0";
        public const string Out1Column = "OUT1";
        public const string Out2Column = "OUT2";
        public const string Out3Column = "OUT3";

        /// <summary>
        /// Set only in CleanupOverrideAsync. OnConnectionStateChanged checks it so that the
        /// disconnects caused by disposing devices during cleanup do not start a reconnect.
        /// </summary>
        private bool _cleanup;

        public ObdenixEdgeMappingObjectCollection Devices { get; }

        public ObdenixEdgeType EdgeType { get; set; }
        /// <summary>
        /// LoadDataFromXml fixes these at 0 and 1. That matches the order in which InitializeItems
        /// adds the Name and ID properties to every row.
        /// </summary>
        public int NameColIndex { get; private set; }
        public int EdgeColIndex { get; private set; }

        public EdgeListElement()
        {
            RefreshedEventArgName = "e";
            Devices = new ObdenixEdgeMappingObjectCollection();
        }

        /// <summary>
        /// Resolves the sending connection's device to its mapping name and finds the row with that
        /// name. For Edge1 lists it copies every known property from the JSON into the row. Data
        /// for other edge types, and events with null DataJson, are ignored without a log entry.
        /// </summary>
        private void OnNewEdgeData(object sender, NewEdgeDataEventArgs args)
        {
            // try to get MappingName
            string mappingName;
            ObdenixEdgeDevice device = (sender as ObdenixEdgeConnection)?.Device;
            if (device == null || !Devices.TryGetMappingName(device, out mappingName))
            {
                Log.Error("Processing new Obdenix Edge data not possible. Matching Obdenix Edge not found.");
                return;
            }

            // The row is found by comparing the property at NameColIndex with the mapping name
            // using Equals. If no row matches, an error is logged and the data is dropped.
            ObjectElement dataItem = Items.FirstOrDefault(r => r.Properties[NameColIndex].Value.Equals(mappingName));
            if (dataItem == null)
            {
                Log.Error($"{Name}: Could not find matching row for Obdenix Edge {device.EdgeId} ({device.Identifier}).");
                return;
            }

            try
            {
                if (args.DataJson != null)
                {
                    if (EdgeType == ObdenixEdgeType.Edge1)
                    {
                        Dictionary<string, object> values = new Dictionary<string, object>();

                        JObject dataObj = args.DataJson;

                        // Every property of the row must be a known column. An unknown name throws
                        // NotSupportedException, which the catch below logs. Properties set before
                        // that point keep their new values, but no update is published.
                        foreach (DataElement property in dataItem.Properties)
                        {
                            switch (property.Name)
                            {
                                case TextColumn:
                                {
                                    property.SetValue(dataObj.SelectToken(TextColumn).Value<string>());
                                    break;
                                }
                                case In0Column:
                                {
                                    // The token is read as a string and passed to Boolean.Parse,
                                    // so both a JSON true/false and a string such as "True" are
                                    // accepted. A missing "In" object or key raises an exception,
                                    // which ends in the catch below.
                                    bool val = Boolean.Parse(dataObj.SelectToken("In").SelectToken(In0Column).Value<string>());
                                    property.SetValue(val);
                                    break;
                                }
                                case In1Column:
                                {
                                    bool val = Boolean.Parse(dataObj.SelectToken("In").SelectToken(In1Column).Value<string>());
                                    property.SetValue(val);
                                    break;
                                }
                                case In2Column:
                                {
                                    bool val = Boolean.Parse(dataObj.SelectToken("In").SelectToken(In2Column).Value<string>());
                                    property.SetValue(val);
                                    break;
                                }
                                case In3Column:
                                {
                                    bool val = Boolean.Parse(dataObj.SelectToken("In").SelectToken(In3Column).Value<string>());
                                    property.SetValue(val);
                                    break;
                                }
                                case Out0Column:
                                {
                                    bool val = Boolean.Parse(dataObj.SelectToken("Out").SelectToken(Out0Column).Value<string>());
                                    property.SetValue(val);
                                    break;
                                }
                                case Out1Column:
                                {
                                    bool val = Boolean.Parse(dataObj.SelectToken("Out").SelectToken(Out1Column).Value<string>());
                                    property.SetValue(val);
                                    break;
                                }
                                case Out2Column:
                                {
                                    bool val = Boolean.Parse(dataObj.SelectToken("Out").SelectToken(Out2Column).Value<string>());
                                    property.SetValue(val);
                                    break;
                                }
                                case Out3Column:
                                {
                                    bool val = Boolean.Parse(dataObj.SelectToken("Out").SelectToken(Out3Column).Value<string>());
                                    property.SetValue(val);
                                    break;
                                }
                                // These columns are not part of the device data. They keep their
                                // current values but are still copied into the values dictionary.
                                case NameColumn:
                                case EdgeColumn:
                                case ConnectionColumn:
                                    break;
                                default:
                                    throw new NotSupportedException($"Property ({property.Name}) encountered in new Obdenix Edge data is not supported.");
                            }

                            // values always holds every row property, changed or not. args.Changes
                            // supplies the list of names that actually changed.
                            values.Add(property.Name, property.Value);
                        }

                        Edge1PropertyChangedEventArgs propChangedArgs = new Edge1PropertyChangedEventArgs(Name, dataItem.Name, args.Changes, values);
                        Items.AddOrUpdate(dataItem, propChangedArgs);
                        Update(propChangedArgs);
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Error($"Processing data from Obdenix Edge {device.EdgeId} ({device.Identifier}) was not possible.\r\n\r\n{ex.Message}");
            }
        }

        /// <summary>
        /// This is async void, so nothing outside can observe its failures, and every exception has
        /// to be caught and logged here. It writes the new state into the Connected column,
        /// publishes it as a single-column change, and may then reconnect.
        /// </summary>
        private async void OnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs args)
        {
            ObdenixEdgeMappingObject mappingObject = null;
            try
            {
                // style PLC datasources
                bool connectionState = args.NewConnectionState == ConnectionState.Connected;
                // A connection that matches no mapping gives null here. The lookups below then
                // throw, and the catch logs the error.
                mappingObject = Devices.GetMapping(sender as ObdenixEdgeConnection);

                ObjectElement devObject = Items.FirstOrDefault(r => r.Properties[NameColIndex].Value.Equals(mappingObject.Name));
                devObject.Properties.FirstOrDefault(p => p.Name.Equals(ConnectionColumn, StringComparison.Ordinal)).SetValue(connectionState);

                Edge1PropertyChangedEventArgs propChangedArgs = new Edge1PropertyChangedEventArgs(Name, devObject.Name, new List<string>
                {
                    ConnectionColumn
                }, new Dictionary<string, object>
                {
                    { ConnectionColumn, connectionState }
                });
                Items.AddOrUpdate(devObject, propChangedArgs);
                Update(propChangedArgs);

                // reconnect obdenix device
                if (args.OldConnectionState == ConnectionState.Connected && args.NewConnectionState == ConnectionState.Disconnected && !_cleanup)
                {
                    await mappingObject.Device.TryConnectAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Builds a one-key JSON object from the pair. For example, ("OUT1", true) gives { "OUT1":
        /// true}, because "True" is lowered to the JSON literal. The call blocks until
        /// WriteDataAsync finishes, and its exceptions reach the caller.
        /// </summary>
        public void WriteValue(string mappingName, KeyValuePair<string, bool> pair)
        {
            ObdenixEdgeDevice device = Devices.GetMapping(mappingName)?.Device;
            if (device == null)
            {
                Log.Error($"Could not write data to Obdenix Edge. '{mappingName}' not found.");
                return;
            }
            if (device.DataConnection == null)
            {
                Log.Error($"Could not write data to Obdenix Edge. '{mappingName}' is not connected.");
                return;
            }

            string json = $"{{ \"{pair.Key}\": {pair.Value.ToString().ToLowerInvariant()}}}";
            device.DataConnection.WriteDataAsync(json).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Runs base setup first and stops if the edge type is Unknown, in which case no device is
        /// connected. Rows are updated and published before any connection starts, so the callbacks
        /// always find initialized rows.
        /// </summary>
        protected override async Task SetupOverrideAsync()
        {
            await base.SetupOverrideAsync().ConfigureAwait(false);

            if (EdgeType == ObdenixEdgeType.Unknown)
            {
                Log.Error($"Type of edge must be defined in '{Name}'");
                return;
            }

            RuntimeApplication.Current.CheckAccess(RA.ProjectID, RA.DatabaseManager);
            var edgeDevices = await RuntimeApplication.Current.DatabaseManager.GetEdgeDevicesAsync(RuntimeApplication.Current.ProjectID, Name).ConfigureAwait(false);
            // Stored mappings are keyed by this list's name. If that key is absent, only the
            // devices defined in XML are used.
            ObdenixEdgeMappingObjectCollection savedEdgeMapping = edgeDevices.ContainsKey(Name) ? edgeDevices[Name] : null;

            foreach (ObdenixEdgeMappingObject mapping in Devices)
            {

                // A device defined in XML takes precedence. The database only supplies a device
                // for a mapping that has none, matched by mapping name.
                if (mapping.Device == null && savedEdgeMapping != null)
                {
                    // set up device from server ressource
                    ObdenixEdgeMappingObject savedMapping = savedEdgeMapping.GetMapping(mapping.Name);
                    if (savedMapping != null)
                    {
                        mapping.Device = savedMapping.Device;
                    }
                }

                // Check EdgeType of device and edge list element
                if (mapping.Device != null && mapping.Device.EdgeType != EdgeType)
                {
                    Log.Error($"EdgeType of '{mapping.Name}' does not match the required type for this datasource.");
                    continue;
                }

                ObjectElement dataItem = Items.FirstOrDefault(r => r.Properties[NameColIndex].Value.Equals(mapping.Name));
                // A mapping without a device gets an empty identifier.
                dataItem.Properties.FirstOrDefault(p => p.Name.Equals(EdgeColumn, StringComparison.Ordinal)).SetValue(mapping.Device?.Identifier ?? String.Empty);

                Items.AddOrUpdate(dataItem);
            }

            // The first publish of the list after setup, sent with an empty change list and empty
            // values.
            Edge1PropertyChangedEventArgs args = new Edge1PropertyChangedEventArgs(Name, $"Initialize Datasource '{Name}'", new List<string>(), new Dictionary<string, object>());
            Update(args);

            // Each device is started on the thread pool and not awaited, so setup returns before
            // any connection exists. Failures are logged per device and do not affect the other
            // devices.
            foreach (ObdenixEdgeMappingObject mapping in Devices)
            {
                if (mapping.Device != null)
                {
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            await mapping.Device.InitDataConnectionAsync(OnNewEdgeData, OnConnectionStateChanged).ConfigureAwait(false);
                            mapping.Device.TryConnectAsync().ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Creates one row per mapping, named after the mapping. The properties are added in the
        /// order Name, ID, Connected, followed by the Edge1 columns, and that order must stay as it
        /// is because NameColIndex and EdgeColIndex index into it.
        /// </summary>
        private void InitializeItems()
        {
            foreach (ObdenixEdgeMappingObject mapping in Devices)
            {
                ObjectElement listItem = new ObjectElement();
                listItem.Name = mapping.Name;
                listItem.Add(Columns[NameColumn].CreateProperty(mapping.Name));
                listItem.Add(Columns[EdgeColIndex].CreateProperty(String.Empty));
                listItem.Add(Columns[ConnectionColumn].CreateProperty(false));

                // add additional properties
                if (EdgeType == ObdenixEdgeType.Edge1)
                {
                    listItem.Add(Columns[TextColumn].CreateProperty(string.Empty));
                    listItem.Add(Columns[In0Column].CreateProperty(false));
                    listItem.Add(Columns[In1Column].CreateProperty(false));
                    listItem.Add(Columns[In2Column].CreateProperty(false));
                    listItem.Add(Columns[In3Column].CreateProperty(false));
                    listItem.Add(Columns[Out0Column].CreateProperty(false));
                    listItem.Add(Columns[Out1Column].CreateProperty(false));
                    listItem.Add(Columns[Out2Column].CreateProperty(false));
                    listItem.Add(Columns[Out3Column].CreateProperty(false));
                }

                Items.AddOrIgnore(listItem);
            }
        }

        /// <summary>
        /// Sets _cleanup before disposing, so the disconnect events raised by Dispose do not
        /// trigger TryConnectAsync.
        /// </summary>
        protected override Task CleanupOverrideAsync()
        {
            _cleanup = true;
            // Close the connection with the Obdenix Edge to avoid connection issues after a project restart.
            foreach (ObdenixEdgeMappingObject mapping in Devices)
            {
                mapping.Device?.Dispose();
            }
            return base.CleanupOverrideAsync();
        }

        public static EdgeListElement FromXml(XElement element)
        {
            return FromXml<EdgeListElement>(new EdgeListElement(), element, "EdgeList");
        }

        /// <summary>
        /// An EdgeType attribute that is missing or cannot be parsed becomes Unknown, which later
        /// stops setup. Each child of an ObdenixEdgeDevicesMapping element becomes one mapping.
        /// InitializeItems has to run after both EdgeType and Devices are set.
        /// </summary>
        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            EdgeType = Enum.TryParse(element.AttributeValueOrDefault("EdgeType"), out ObdenixEdgeType result) ? result : ObdenixEdgeType.Unknown;

            foreach (XElement subelement in element.Elements())
            {
                if (subelement.Name.LocalName.Equals("ObdenixEdgeDevicesMapping", StringComparison.InvariantCulture))
                {
                    foreach (XElement subsubElement in subelement.Elements())
                    {
                        Devices.Add(ObdenixEdgeMappingObject.FromXml(subsubElement));
                    }
                }
            }

            NameColIndex = 0;
            EdgeColIndex = 1;
            InitializeItems();
        }
    }

    public class ObdenixEdgeMappingObject
    {
        public string Name { get; set; }

        public ObdenixEdgeDevice Device { get; set; }

        /// <summary>
        /// The Name attribute is required, and a Name child element overrides it. A Device is
        /// created only when the element has children, so a bare mapping keeps a null Device that
        /// setup may fill from the database. Unknown child elements are ignored.
        /// </summary>
        public static ObdenixEdgeMappingObject FromXml(XElement xml)
        {
            ObdenixEdgeMappingObject obj = new ObdenixEdgeMappingObject
            {
                Name = xml.Attribute(nameof(Name)).Value ?? string.Empty,
            };
            if (xml.HasElements)
            {
                ObdenixEdgeDevice device = new ObdenixEdgeDevice();
                foreach (XElement element in xml.Elements())
                {
                    switch (element.Name.LocalName)
                    {
                        case nameof(Name):
                            obj.Name = element.Value;
                            break;
                        case nameof(ObdenixEdgeDevice.EdgeType):
                            device.EdgeType = Enum.TryParse(element.Value, out ObdenixEdgeType result) ? result : ObdenixEdgeType.Unknown;
                            break;
                        case nameof(ObdenixEdgeDevice.EdgeId):
                            device.EdgeId = element.Value;
                            break;
                        case nameof(ObdenixEdgeDevice.Hostname):
                            device.Hostname = element.Value;
                            break;
                        case nameof(ObdenixEdgeDevice.IPAddress):
                            device.IPAddress = element.Value;
                            break;
                        case nameof(ObdenixEdgeDevice.Username):
                            device.Username = element.Value;
                            break;
                        case nameof(ObdenixEdgeDevice.Password):
                            // The XML holds the password in encrypted form. It is decrypted here
                            // when the mapping is loaded.
                            device.Password = CryptoBase.DecryptText(element.Value);
                            break;
                        case nameof(ObdenixEdgeDevice.UseIpAddress):
                            // An empty value gives null, meaning not set. Any other value must
                            // parse as a bool.
                            device.UseIpAddress = string.IsNullOrEmpty(element.Value) ? null : bool.Parse(element.Value);
                            break;
                        // The "DataPort" element is stored in the device's Port property.
                        case "DataPort":
                            device.Port = int.Parse(element.Value);
                            break;
                        default:
                            break;
                    }
                }
                obj.Device = device;
            }
            return obj;
        }
    }

    public class ObdenixEdgeMappingObjectCollection : DataCollection<ObdenixEdgeMappingObject>
    {
        /// <summary>
        /// Matches with the device's Equals and returns the first hit. On any failure mappingName
        /// is empty and the result is false.
        /// </summary>
        public bool TryGetMappingName(ObdenixEdgeDevice device, out string mappingName)
        {
            mappingName = string.Empty;
            try
            {
                if (device == null)
                {
                    return false;
                }

                ObdenixEdgeMappingObject mappingObject = this.FirstOrDefault(m => m.Device?.Equals(device) ?? false);
                if (mappingObject == null)
                {
                    return false;
                }

                mappingName = mappingObject.Name;
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Matches EdgeId exactly and then the port. A device with no Port acts as a wildcard. For
        /// example, a device with Port null matches any requested port, while one with Port 5000
        /// matches only 5000.
        /// </summary>
        public ObdenixEdgeMappingObject GetMapping(string edgeId, int? port)
        {
            return this.FirstOrDefault(m => m.Device != null && m.Device.EdgeId.Equals(edgeId, StringComparison.InvariantCulture) && (m.Device.Port.Equals(port) || !m.Device.Port.HasValue));
        }

        /// <summary>
        /// Returns null for a null connection. Otherwise it returns the first mapping whose
        /// device's DataConnection equals the given connection.
        /// </summary>
        public ObdenixEdgeMappingObject GetMapping(ObdenixEdgeConnection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // A mapped device without a data connection yet never matches.
            return this.FirstOrDefault(m => m.Device != null && m.Device.DataConnection != null && m.Device.DataConnection.Equals(connection));
        }

        /// <summary>
        /// Compares names ordinally and case-sensitively, and returns the first match or null.
        /// </summary>
        public ObdenixEdgeMappingObject GetMapping(string name)
        {
            return this.FirstOrDefault(m => m.Name.Equals(name));
        }
    }
}
