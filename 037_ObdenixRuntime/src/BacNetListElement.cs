/*
 * Exposes BACnet objects read over BACnet/IP as rows of a reloadable list, polls them on each
 * reload and can keep them current through change-of-value (COV) notifications. Setup validates
 * the configuration, opens a UDP BACnet client on Port and wraps it in a BacNetDataClient. Each
 * reload validates again and then takes one of two paths: the single-device path lists every
 * object of one device at IpAddress, and the multi-device path reads only the SelectedProperties
 * references. Both paths and OnCov share _rowIndexByKey, which maps an address/type/instance key
 * to one row object, so repeated polls and COV callbacks update the same row. Setup must complete
 * before a reload, because a reload refuses to run without the data client.
 */
using System;
using System.Collections.Generic;
using System.IO.BACnet;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Common.DataReload;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime
{
    /// <summary>
    /// List element whose rows are BACnet objects. Its configuration comes from the five properties
    /// below, is loaded from XML, and is checked again on every setup and reload.
    /// </summary>
    public class BacNetListElement : ReloadableListElement
    {
        /// <summary>
        /// 47808 is the standard BACnet/IP UDP port. The constructor and the XML loader both use it
        /// as the default.
        /// </summary>
        public const int DefaultCallbackPort = 47808;

        private int _port;
        private string _ipAddress;
        private uint _deviceId;
        private BacNetSubscriptionType _subscriptionType;
        private List<BacNetObjectReference> _selectedProperties;
        private BacNetDataClient _bacNetDataClient;
        /// <summary>
        /// Maps the string built by Key to the row object made for that BACnet object. It is never
        /// cleared, not even by InitializeItems, so a row created on the first poll is reused on
        /// later polls and is the one OnCov finds. Writers lock it because polling runs on a
        /// thread-pool task.
        /// </summary>
        private readonly Dictionary<string, ObjectElement> _rowIndexByKey = new Dictionary<string, ObjectElement>();
        
        // BACnet client for network communication
        private BacnetClient _rawClient;
        /// <summary>
        /// Read-only access to the underlying client. It stays null until setup gets past
        /// validation.
        /// </summary>
        internal BacnetClient RawClient => _rawClient;

        /// <summary>
        /// Holds the release handle for the broadcast lock when setup acquired it. Dispose releases
        /// it.
        /// </summary>
        private IDisposable _broadcastLockReleaser;
        /// <summary>
        /// Lifetime passed with every SubscribeCov call from both polling paths.
        /// </summary>
        private const uint LifetimeSeconds = 120; // 2 minutes for COV subscriptions

        /// <summary>
        /// Port for the local UDP transport. Only setup and validation read it, so changing it
        /// later does not affect a client that is already open.
        /// </summary>
        public int Port
        {
            get => _port;
            set => SetProperty(value, ref _port);
        }

        /// <summary>
        /// Required in single-device mode, where it becomes the device address and the value of the
        /// IpAddress column.
        /// </summary>
        public string IpAddress
        {
            get => _ipAddress;
            set => SetProperty(value, ref _ipAddress);
        }

        /// <summary>
        /// Device instance queried in single-device mode. It is also stamped on each COV reference
        /// built there.
        /// </summary>
        public uint DeviceId
        {
            get => _deviceId;
            set => SetProperty(value, ref _deviceId);
        }

        /// <summary>
        /// SingleDevice selects GetDataSingle. Every other value selects GetDataMultipleLive and
        /// the SelectedProperties checks in validation.
        /// </summary>
        public BacNetSubscriptionType SubscriptionType
        {
            get => _subscriptionType;
            set => SetProperty(value, ref _subscriptionType);
        }

        /// <summary>
        /// Object references for multi-device mode. Each needs a TypeName that is a key of the data
        /// client's name-to-type map and an Address that BacNetHelper.CreateAddresFromString can
        /// parse; otherwise it is skipped with a log entry.
        /// </summary>
        public List<BacNetObjectReference> SelectedProperties
        {
            get => _selectedProperties;
            set => SetProperty(value, ref _selectedProperties);
        }

        public BacNetListElement() : base()
        {
            // Sets the default before any XML is loaded, so a definition without a Port element
            // keeps 47808.
            _port = DefaultCallbackPort;
        }

        /// <summary>
        /// Opens the BACnet client stack and prepares an empty item list. Failures are logged and
        /// swallowed; any that happen before the data client is created leave it null, so later
        /// reloads return false.
        /// </summary>
        protected override async Task SetupOverrideAsync()
        {
            try
            {
                // Validation runs first so that an invalid configuration never opens a socket.
                if (!TryValidate(out var validationError))
                {
                    Log.Error($"BacNetListElement: Invalid configuration for '{Name}': {validationError}. Setup aborted.");
                    return;
                }

                // Creates a UDP transport bound to Port with a 1472-byte maximum payload. The
                // client uses a 1000 ms timeout and 3 retries.
                _rawClient = new BacnetClient(
                    new BacnetIpUdpProtocolTransport(Port, false, false, 1472, ""),
                    1000,
                    3);

                if (_rawClient == null)
                {
                    Log.Error("BacNetListElement: Failed to create BacnetClient");
                    return;
                }

                // The broadcast lock is taken only when the access check passes. The releaser is
                // kept until Dispose.
                if (RuntimeApplication.Current.CheckAccess(false, false, RA.BroadcastLock))
                {
                    _broadcastLockReleaser = RuntimeApplication.Current.BroadcastLock.Acquire("BacNet");
                }
                // The client is started before it is wrapped, so the data client receives a client
                // that is already running.
                _rawClient.Start();
                // The BACnetDataClient is a wrapper around the _rawClient
                _bacNetDataClient = new BacNetDataClient(_rawClient);

                if (_bacNetDataClient == null)
                {
                    Log.Error("BacNetListElement: Failed to create BacNetDataClient");
                    return;
                }

                // Base setup runs only after the data client exists. InitializeItems then empties
                // Items, so the list has no rows until the first reload.
                await base.SetupOverrideAsync().ConfigureAwait(false);

                InitializeItems();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "BacNetListElement: Error during setup");
            }
        }

        /// <summary>
        /// Builds the row key from the address text, the numeric object type and the instance,
        /// separated by '|'; for example, type 0 and instance 3 give "&lt;address&gt;|0|3". Polling
        /// and OnCov must build it from equal addresses, or COV updates miss the row. GetDataSingle
        /// later splits this string on '|' to recover the address and instance.
        /// </summary>
        private static string Key(BacnetAddress addr, BacnetObjectId obj)
            => $"{addr}|{(uint)obj.type}|{obj.instance}";

        /// <summary>
        /// Translates a property identifier from a COV notification into the row column it updates.
        /// Only object name, present value, units and description are mapped. Any other identifier
        /// returns null, and OnCov skips it.
        /// </summary>
        private static string MapPropertyIdToColumn(uint propertyIdentifier)
        {
            switch ((BacnetPropertyIds)propertyIdentifier)
            {
                case BacnetPropertyIds.PROP_OBJECT_NAME: return "ObjectName";
                case BacnetPropertyIds.PROP_PRESENT_VALUE: return "Value";
                case BacnetPropertyIds.PROP_UNITS: return "Units";
                case BacnetPropertyIds.PROP_DESCRIPTION: return "Description";
                default:
                    Log.Verbose($"BacNetListElement: Unknown property identifier {propertyIdentifier}");
                    return null;
            }
        }

        /// <summary>
        /// Clears only the visible rows. The key index keeps its row objects, so a later reload
        /// re-adds the same instances.
        /// </summary>
        private void InitializeItems()
        {
            Items.Clear();
        }

        #region Data retrieval methods

        /// <summary>
        /// Retrieves BACnet object data from the configured device asynchronously.
        /// Populates the Items collection with discovered BACnet objects and their properties.
        /// Supports both single device mode and multiple device mode with live updates.
        /// Sets up COV subscriptions when in live data mode.
        /// </summary>
        private async Task GetDataAsync()
        {
            // The data client exists only after setup succeeds, and without it nothing can be
            // read.
            if (_bacNetDataClient == null)
            {
                Log.Error("BacNetListElement: BacNetDataClient is null, cannot retrieve data");
                return;
            }

            try
            {
                // The blocking BACnet reads run on a thread-pool task. Each path catches its own
                // errors per object, so this outer catch sees only failures that escape them.
                await Task.Run(() =>
                    {
                        if (SubscriptionType == BacNetSubscriptionType.SingleDevice)
                        {
                            Log.Verbose("BacNetListElement: Getting data for single device");
                            GetDataSingle();
                        }
                        else
                        {
                            Log.Verbose("BacNetListElement: Getting data for multiple devices with live updates");
                            GetDataMultipleLive();
                        }
                    });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "BacNetListElement: Error during data retrieval");
            }
        }

        /// <summary>
        /// Retrieves data from a single BACnet device.
        /// First polls all available objects from the device, then sets up COV subscriptions
        /// for live updates if the reload state is ForAlways.
        /// </summary>
        private void GetDataSingle()
        {
            if (string.IsNullOrWhiteSpace(IpAddress))
            {
                Log.Error("BacNetListElement: IP Address is required for single device mode");
                return;
            }

            try
            {
                // Builds the device address from IpAddress with network number 0.
                var address = new BacnetAddress(BacnetAddressTypes.IP, IpAddress, 0);
                // Requests the object list of device DeviceId. A null list and an empty list are
                // logged differently, and both end the poll without touching existing rows or
                // subscriptions.
                var rawObjects = _bacNetDataClient.RetrieveAvailableObjects( address, DeviceId);

                if (rawObjects == null)
                {
                    Log.Warning($"BacNetListElement: No objects retrieved from device {DeviceId} at {IpAddress}");
                    return;
                }

                if (rawObjects.Count == 0)
                {
                    Log.Info($"BacNetListElement: Device {DeviceId} at {IpAddress} returned empty object list");
                    return;
                }

                foreach (var rawObject in rawObjects)
                {
                    try
                    {
                        // The object's text must split on ':' into exactly two parts, type then
                        // instance. Any other count is logged and skipped.
                        var bacnetObjectIdString = rawObject.ToString().Split(':');
                        if (bacnetObjectIdString.Length <= 1 || bacnetObjectIdString.Length > 2)
                        {
                            Log.Warning($"BacNetListElement: Invalid object format: {rawObject}");
                            continue;
                        }

                        var objectType = bacnetObjectIdString[0];
                        // Resolves the type text to a map key: if some map value prints as this
                        // text, that value's key is used; otherwise the text itself is tried as a
                        // key. Objects whose type matches no key, or whose instance is not a uint,
                        // are skipped without a log entry.
                        var checkObjectTypeName = _bacNetDataClient._bacnetObjectNameToTypeMap.FirstOrDefault(b => b.Value.ToString() == objectType).Key ?? objectType;
                        
                        if (!_bacNetDataClient._bacnetObjectNameToTypeMap.TryGetValue(checkObjectTypeName, out var type))
                        {
                            continue;
                        }
                        
                        if (!uint.TryParse(bacnetObjectIdString[1], out var instance))
                        {
                            continue;
                        }

                        var bacnetObjectId = new BacnetObjectId(type, instance);
                        var key = Key(address, bacnetObjectId);
                        
                        ObjectElement row;
                        // Lookup and insertion happen under one lock, so two polls cannot create
                        // two rows for the same key.
                        lock (_rowIndexByKey)
                        {
                            if (!_rowIndexByKey.TryGetValue(key, out row))
                            {
                                // A new row is named with its key, which the live-mode block below
                                // parses back.
                                row = new ObjectElement { Name = key };
                                _rowIndexByKey[key] = row;
                            }
                        }

                        // Reads the object's properties. Only the values list of the first result
                        // is used below.
                        var propertyValues = _bacNetDataClient.GetPropertyValue(address, bacnetObjectId);

                        if (propertyValues == null || !propertyValues.Any())
                        {
                            Log.Warning($"BacNetListElement: No properties retrieved for object {rawObject}");
                            continue;
                        }

                        // Columns consume property values in order. Type, ObjectInstance and
                        // IpAddress are filled from local data without using a value, and every
                        // other column takes the next value. Example: with columns Type,
                        // ObjectName, Value, IpAddress and two values, ObjectName gets value 0 and
                        // Value gets value 1; with one value, the loop breaks at Value and
                        // IpAddress stays unset.
                        var propertyIndex = 0;
                        foreach (var column in Columns)
                        {
                            try
                            {
                                if (column.Name == "Type")
                                {
                                    EnsureColumnExists(row, column.Name, checkObjectTypeName);
                                    row.SetDataElement(column.Name, checkObjectTypeName);
                                    continue;
                                }

                                if (column.Name == "ObjectInstance")
                                {
                                    EnsureColumnExists(row, column.Name, instance);
                                    row.SetDataElement(column.Name, instance);
                                    continue;
                                }

                                if (column.Name == "IpAddress")
                                {
                                    EnsureColumnExists(row, column.Name, IpAddress);
                                    row.SetDataElement(column.Name, IpAddress);
                                    continue;
                                }

                                // Running out of values ends the column loop for this row instead
                                // of skipping just one column.
                                if (propertyIndex >= propertyValues[0].values.Count)
                                {
                                    Log.Warning($"BacNetListElement: Property index {propertyIndex} exceeds available values for column {column.Name}");
                                    break;
                                }

                                var processedValue = BacNetHelper.GetPropertyValueAsString(
                                    propertyValues[0].values[propertyIndex], false);

                                // A null result leaves the index unchanged, so the next column
                                // reads the same value.
                                if (processedValue != null)
                                {
                                    // Values reporting the unknown-property error are stored as an
                                    // empty string instead of the error text.
                                    var cleanValue = processedValue.ToString().Contains("ERROR_CLASS_PROPERTY: ERROR_CODE_UNKNOWN_PROPERTY") 
                                        ? "" 
                                        : processedValue;
                                        
                                    EnsureColumnExists(row, column.Name, cleanValue);
                                    row.SetDataElement(column.Name, cleanValue);
                                    propertyIndex++;
                                }
                            }
                            catch (Exception colEx)
                            {
                                Log.Error(colEx, $"BacNetListElement: Error processing column {column.Name} for object {rawObject}");
                            }
                        }

                        // The row is added or updated even when only the locally filled columns
                        // were set.
                        Items.AddOrUpdate(row);
                    }
                    catch (Exception objEx)
                    {
                        Log.Error(objEx, $"BacNetListElement: Error processing object {rawObject}");
                    }
                }

                // Live mode builds one COV reference per row. It skips rows whose last key part is
                // not a uint, rows without a Type value and rows of type Device.
                if (ReloadState == ReloadState.ForAlways)
                {
                    try
                    {
                        var selectedPropertyReferences = new List<BacNetObjectReference>();
                        // Iterates every current row, including rows kept from earlier polls, not
                        // only those read in this pass.
                        foreach (var element in Items)
                        {
                            if (!string.IsNullOrEmpty(element.Name))
                            {
                                // Splits the key built by Key: the first part is the address text
                                // and the last is the instance, so "<address>|0|3" yields instance
                                // 3.
                                var objNameArray = element.Name.Split('|');
                                var objAddress = objNameArray[0];
                                if (uint.TryParse(objNameArray.Last(), out var objId))
                                {
                                    // The Type value exists only if Columns has a Type column that
                                    // the loop above filled. Without one, every row is skipped
                                    // here.
                                    var objType = element.Properties.FirstOrDefault(p => p.Name == "Type").Value?.ToString();
                                    if(string.IsNullOrEmpty(objType) || objType == "Device")
                                        continue;
                                    // The reference carries DeviceId and the row's type name,
                                    // which the grouping below uses.
                                    selectedPropertyReferences.Add(new BacNetObjectReference(objAddress, DeviceId, BacNetNodeType.Object, objId, objType, ""));
                                }
                            }
                        }
                        // Removing the handler before adding it keeps this element's OnCov
                        // attached only once, however many reloads run.
                        _bacNetDataClient.EnableCovNotifications();
                        _bacNetDataClient.CovNotificationReceived -= OnCov;
                        _bacNetDataClient.CovNotificationReceived += OnCov;

                        // Makes one SubscribeCov call per (address, type name) pair with that
                        // pair's distinct instances. For example, instances 1 and 2 of one type at
                        // one address plus instance 1 of another type give two calls.
                        foreach (var group in selectedPropertyReferences
                                    .Where(x => x != null && x.ObjectType != BacNetNodeType.Device && !string.IsNullOrEmpty(x.Address))
                                    .GroupBy(s => (s.Address, s.TypeName)))
                        {
                            try
                            {
                                var propertyIds = group.Select(g => g.ObjectInstance).Distinct().Select(u => u);
                                // Parses the address text from the key back into a BacnetAddress.
                                // A failure skips only this group.
                                var subscriptionAddress = BacNetHelper.CreateAddresFromString(group.Key.Address);
                                if (subscriptionAddress == null)
                                {
                                    Log.Error($"BacNetListElement: Failed to create address for subscription: {group.Key.Address}");
                                    continue;
                                }
                                _bacNetDataClient.SubscribeCov(subscriptionAddress, group.Key.TypeName, propertyIds, LifetimeSeconds);
                            }
                            catch (Exception subEx)
                            {
                                Log.Error(subEx, $"BacNetListElement: Error creating COV subscription for {group.Key.TypeName} at {group.Key.Address}");
                            }
                        }
                    }
                    catch (Exception covEx)
                    {
                        Log.Error(covEx, "BacNetListElement: Error setting up COV subscriptions");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "BacNetListElement: Error in GetDataSingle");
            }
        }

        /// <summary>
        /// Retrieves data from multiple BACnet devices based on selected properties.
        /// Processes each selected BACnet object reference individually, polling data
        /// and setting up COV subscriptions for live updates if applicable.
        /// </summary>
        private void GetDataMultipleLive()
        {
            // Nothing is polled or subscribed when the list is null or empty.
            if (SelectedProperties == null || !SelectedProperties.Any())
            {
                Log.Warning("BacNetListElement: No selected properties for multiple device mode");
                return;
            }

            // Each reference is checked in turn. A null entry, a Device node, a missing type name
            // or address, an unknown type or an unparsable address skips only that reference.
            foreach (var selectedProperty in SelectedProperties)
            {
                try
                {
                    if (selectedProperty == null)
                    {
                        Log.Warning($"BacNetListElement: Null selected property encountered");
                        continue;
                    }

                    if (selectedProperty.ObjectType == BacNetNodeType.Device)
                    {
                        Log.Verbose($"BacNetListElement: Skipping device node: {selectedProperty.TypeName}");
                        continue;
                    }

                    if (string.IsNullOrWhiteSpace(selectedProperty.TypeName))
                    {
                        Log.Warning($"BacNetListElement: Selected property has null or empty ObjectName");
                        continue;
                    }

                    if (string.IsNullOrWhiteSpace(selectedProperty.Address))
                    {
                        Log.Warning($"BacNetListElement: Selected property {selectedProperty.TypeName} has null or empty Address");
                        continue;
                    }

                    // TypeName must be an exact key of the data client's map. Unlike the
                    // single-device path, no reverse lookup by value is tried here.
                    if (!_bacNetDataClient._bacnetObjectNameToTypeMap.TryGetValue(selectedProperty.TypeName, out var type))
                    {
                        Log.Warning($"BacNetListElement: Object type not found for {selectedProperty.TypeName}");
                        continue;
                    }

                    var address = BacNetHelper.CreateAddresFromString(selectedProperty.Address);
                    if (address == null)
                    {
                        Log.Error($"BacNetListElement: Failed to create address from string: {selectedProperty.Address}");
                        continue;
                    }

                    var bacnetObjectId = new BacnetObjectId(type, selectedProperty.ObjectInstance);
                    // Built from the address parsed out of the reference, so OnCov must receive an
                    // equal address to find this row.
                    var key = Key(address, bacnetObjectId);

                    ObjectElement row;
                    lock (_rowIndexByKey)
                    {
                        if (!_rowIndexByKey.TryGetValue(key, out row))
                        {
                            row = new ObjectElement { Name = key };
                            _rowIndexByKey[key] = row;
                        }
                    }

                    var propertyValues = _bacNetDataClient.GetPropertyValue(
                        address, bacnetObjectId);

                    if (propertyValues == null || !propertyValues.Any())
                    {
                        Log.Warning($"BacNetListElement: No properties retrieved for {selectedProperty.TypeName} at {selectedProperty.Address}");
                        continue;
                    }
                    var typeName = selectedProperty.TypeName;

                    var propertyIndex = 0;
                    // Uses the same column-order rule as the single-device path, except that
                    // ObjectInstance and IpAddress come from the reference.
                    foreach (var column in Columns)
                    {
                        try
                        {
                            if (column.Name == "Type")
                            {
                                EnsureColumnExists(row, column.Name, typeName);
                                row.SetDataElement(column.Name, typeName);
                                continue;
                            }

                            if (column.Name == "ObjectInstance")
                            {
                                EnsureColumnExists(row, column.Name, selectedProperty.ObjectInstance);
                                row.SetDataElement(column.Name, selectedProperty.ObjectInstance);
                                continue;
                            }

                            if (column.Name == "IpAddress")
                            {
                                EnsureColumnExists(row, column.Name, selectedProperty.Address.ToString());
                                row.SetDataElement(column.Name, selectedProperty.Address.ToString());
                                continue;
                            }

                            // Running out of values ends the column loop for this row, leaving the
                            // remaining columns unset.
                            if (propertyIndex >= propertyValues[0].values.Count)
                            {
                                Log.Warning($"BacNetListElement: Property index {propertyIndex} exceeds available values for column {column.Name}");
                                break;
                            }

                            var processedValue = BacNetHelper.GetPropertyValueAsString(
                                propertyValues[0].values[propertyIndex], false);

                            if (processedValue != null)
                            {
                                var cleanValue = processedValue.ToString().Contains("ERROR_CLASS_PROPERTY: ERROR_CODE_UNKNOWN_PROPERTY") 
                                    ? "" 
                                    : processedValue;
                                    
                                EnsureColumnExists(row, column.Name, cleanValue);
                                row.SetDataElement(column.Name, cleanValue);
                                propertyIndex++;
                            }
                        }
                        catch (Exception colEx)
                        {
                            Log.Error(colEx, $"BacNetListElement: Error processing column {column.Name} for {selectedProperty.TypeName}");
                        }
                    }

                    Items.AddOrUpdate(row);
                }
                catch (Exception propEx)
                {
                    Log.Error(propEx, $"BacNetListElement: Error processing selected property {selectedProperty?.TypeName}");
                }
            }

            // References are filtered only for null entries, Device nodes and empty type name or
            // address. The type-map lookup used while polling is not repeated here.
            if (ReloadState == ReloadState.ForAlways)
            {
                try
                {
                    _bacNetDataClient.EnableCovNotifications();
                    _bacNetDataClient.CovNotificationReceived -= OnCov;
                    _bacNetDataClient.CovNotificationReceived += OnCov;

                    // Groups by (address, type name) and passes each group's distinct instances,
                    // one SubscribeCov call per group.
                    foreach (var group in (SelectedProperties?
                                .Where(x => x != null && x.ObjectType != BacNetNodeType.Device && !string.IsNullOrEmpty(x.TypeName) && !string.IsNullOrEmpty(x.Address)) ?? new List<BacNetObjectReference>())
                                .GroupBy(s => (s.Address, s.TypeName)))
                    {
                        try
                        {
                            var objIds = group.Select(g => g.ObjectInstance).Distinct().Select(u => u);
                            var address = BacNetHelper.CreateAddresFromString(group.Key.Address);
                            if (address == null)
                            {
                                Log.Error($"BacNetListElement: Failed to create address for subscription: {group.Key.Address}");
                                continue;
                            }
                            _bacNetDataClient.SubscribeCov(address, group.Key.TypeName, objIds, LifetimeSeconds);
                        }
                        catch (Exception subEx)
                        {
                            Log.Error(subEx, $"BacNetListElement: Error creating COV subscription for {group.Key.TypeName} at {group.Key.Address}");
                        }
                    }
                }
                catch (Exception covEx)
                {
                    Log.Error(covEx, "BacNetListElement: Error setting up COV subscriptions");
                }
            }
        }

        #endregion

        /// <summary>
        /// Ensures that a column exists in the specified data row, creating it if necessary.
        /// Columns are matched by name against the predefined Columns collection.
        /// </summary>
        /// <param name="row">The ObjectElement row to ensure the column exists in.</param>
        /// <param name="columnName">The name of the column to ensure exists.</param>
        /// <param name="initialValue">Optional initial value for the column if it needs to be created.</param>
        private void EnsureColumnExists(ObjectElement row, string columnName, object initialValue = null)
        {
            if (row == null)
            {
                Log.Warning($"BacNetListElement: Cannot ensure column exists - row is null for column {columnName}");
                return;
            }
            
            if (string.IsNullOrWhiteSpace(columnName))
            {
                Log.Warning($"BacNetListElement: Cannot ensure column exists - column name is null or empty");
                return;
            }

            // An existing property is left as it is. The initial value is used only when the
            // property is created, and callers set the value separately afterwards anyway.
            if (row.Properties.Any(p => p.Name == columnName))
            {
                Log.Verbose($"BacNetListElement: Column {columnName} already exists in row");
                return;
            }

            // Only names defined in Columns can be added. Others are logged and ignored, so a row
            // never gets a property without a column definition.
            var column = Columns.FirstOrDefault(c => c.Name == columnName);
            if (column == null)
            {
                Log.Warning($"BacNetListElement: Column definition not found for {columnName}");
                return;
            }

            try
            {
                // The column definition creates the property object, and the row then adds it.
                var dataElement = column.CreateProperty(initialValue);
                row.AddOrUpdate(dataElement);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"BacNetListElement: Error adding column {columnName} to row");
            }
        }

        /// <summary>
        /// Handles COV (Change of Value) notifications received from BACnet devices.
        /// Finds the corresponding data row and updates its properties with the new values
        /// received from the notification. Only processes notifications for monitored properties.
        /// </summary>
        /// <param name="addr">The BACnet address of the device sending the notification.</param>
        /// <param name="obj">The BACnet object identifier that generated the notification.</param>
        /// <param name="values">Collection of property values that changed in the notification.</param>
        private void OnCov(BacnetAddress addr, BacnetObjectId obj, ICollection<BacnetPropertyValue> values)
        {
            // Called from the data client's COV event. A null address or value collection drops
            // the whole notification.
            if (addr == null)
            {
                Log.Warning("BacNetListElement: COV notification received with null address");
                return;
            }

            if (values == null)
            {
                Log.Warning($"BacNetListElement: COV notification received with null values for {addr}");
                return;
            }

            Log.Verbose($"BacNetListElement: COV notification received for {addr}, object {obj.type}:{obj.instance} with {values.Count} values");

            try
            {
                var key = Key(addr, obj);
                // Only objects that already have a row from polling are updated. A notification
                // for any other key is logged and dropped.
                if (!_rowIndexByKey.TryGetValue(key, out var row))
                {
                    Log.Warning($"BacNetListElement: No row found for COV key: {key}");
                    return;
                }

                var processedProperties = 0;
                foreach (var pv in values)
                {
                    try
                    {
                        // Unmapped properties and properties with no values are skipped without
                        // being counted.
                        var propName = MapPropertyIdToColumn(pv.property.propertyIdentifier);
                        if (propName == null)
                        {
                            Log.Verbose($"BacNetListElement: No column mapping for property {pv.property.propertyIdentifier}");
                            continue;
                        }

                        if (pv.value == null || pv.value.Count == 0)
                        {
                            Log.Verbose($"BacNetListElement: Empty value for property {propName}");
                            continue;
                        }

                        var processedValue = BacNetHelper.GetPropertyValueAsString(pv, false);
                        // The column is created with this value if missing and then set, so the
                        // row ends up with the new value in both cases.
                        EnsureColumnExists(row, propName, processedValue);
                        row.SetDataElement(propName, processedValue);
                        processedProperties++;
                    }
                    catch (Exception propEx)
                    {
                        Log.Error(propEx, $"BacNetListElement: Error processing COV property {pv.property.propertyIdentifier}");
                    }
                }

                // Items is touched only when at least one property was written, so notifications
                // carrying nothing mapped cause no update.
                if (processedProperties > 0)
                {
                    Items.AddOrUpdate(row);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"BacNetListElement: Error in COV notification handler for {addr}");
            }
        }

        /// <summary>
        /// Runs the same checks as TryValidate but only logs each failure and continues. Several
        /// problems can be reported at once, and nothing is blocked.
        /// </summary>
        protected override void Validate()
        {
            // Accepts 1 through 65535. For example, 0 and 70000 fail, and the default 47808
            // passes.
            if (Port <= 0 || Port > 65535)
            {
                Log.Error($"Invalid port: {Port}. Must be between 1-65535");
            }

            if (SubscriptionType == BacNetSubscriptionType.SingleDevice)
            {
                if (string.IsNullOrWhiteSpace(IpAddress))
                {
                    Log.Error("IP Address is required for single device mode");
                }
            }
            else 
            {
                if (SelectedProperties == null || !SelectedProperties.Any())
                {
                    Log.Error("Selected properties are required for multiple device mode");
                }
                else
                {
                    // Counts references that are null or have a blank type name or address. For
                    // example, one null entry and one with an empty address report 2.
                    var invalidProperties = SelectedProperties.Where(p => p == null || 
                        string.IsNullOrWhiteSpace(p.TypeName) || 
                        string.IsNullOrWhiteSpace(p.Address)).Count();
                    
                    if (invalidProperties > 0)
                    {
                        Log.Error($"{invalidProperties} selected properties have invalid or missing data");
                    }
                }
            }
        }

        /// <summary>
        /// Returns at the first failing check with its message; on success the message is an empty
        /// string. Setup and reload both call this and abort when it returns false.
        /// </summary>
        protected bool TryValidate(out string errorMessage)
        {
            if (Port <= 0 || Port > 65535)
            {
                errorMessage = $"Invalid port: {Port}. Must be between 1-65535";
                return false;
            }

            if (SubscriptionType == BacNetSubscriptionType.SingleDevice)
            {
                if (string.IsNullOrWhiteSpace(IpAddress))
                {
                    errorMessage = "IP Address is required for single device mode";
                    return false;
                }
            }
            else 
            {
                if (SelectedProperties == null || !SelectedProperties.Any())
                {
                    errorMessage = "Selected properties are required for multiple device mode";
                    return false;
                }
                else
                {
                    var invalidProperties = SelectedProperties.Where(p => p == null || 
                        string.IsNullOrWhiteSpace(p.TypeName) || 
                        string.IsNullOrWhiteSpace(p.Address)).Count();
                    
                    if (invalidProperties > 0)
                    {
                        errorMessage = $"{invalidProperties} selected properties have invalid or missing data";
                        return false;
                    }
                }
            }

            errorMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Validates again because the configuration can change after setup, then requires the data
        /// client that setup created. Returns true once polling finishes, even when the polling
        /// path logged errors for single objects, because those are caught inside it.
        /// </summary>
        protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
        {
            try
            {
                if (!TryValidate(out string validationError))
                {
                    Log.Error($"BacNetListElement: Invalid configuration for '{Name}': {validationError}. Reload aborted.");
                    return false;
                }

                if (_bacNetDataClient == null)
                {
                    Log.Error("BacNetListElement: Cannot reload - BacNetDataClient is null");
                    return false;
                }

                await GetDataAsync();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "BacNetListElement: Error during reload");
                return false;
            }
        }

        /// <summary>
        /// Loads base data first. Then each child whose local name matches one of the five
        /// configuration property names sets that property, and other children are ignored. Each
        /// child is handled in its own try, so a bad one does not stop the rest.
        /// </summary>
        public override void LoadDataFromXml(XElement element)
        {
            if (element == null)
            {
                Log.Error("BacNetListElement: Cannot load from null XML element");
                return;
            }

            try
            {
                base.LoadDataFromXml(element);
                
                foreach (var childElement in element.Elements())
                {
                    try
                    {
                        // The name comparison is case-sensitive.
                        if (childElement.Name.LocalName.Equals(nameof(Port), StringComparison.InvariantCulture))
                        {
                            // DefaultCallbackPort is passed to the conversion as its default
                            // value.
                            var portValue = StringExtensions.AsInteger(childElement?.Value ?? string.Empty, DefaultCallbackPort);
                            Port = portValue;
                        }
                        else if (childElement.Name.LocalName.Equals(nameof(DeviceId), StringComparison.InvariantCulture))
                        {
                            // An unparsable DeviceId keeps the previous value and is logged.
                            if (uint.TryParse(childElement?.Value, out var deviceIdValue))
                            {
                                DeviceId = deviceIdValue;
                            }
                            else
                            {
                                Log.Warning($"BacNetListElement: Invalid DeviceId value in XML: {childElement?.Value}");
                            }
                        }
                        else if (childElement.Name.LocalName.Equals(nameof(IpAddress), StringComparison.InvariantCulture))
                        {
                            IpAddress = childElement?.Value ?? string.Empty;
                        }
                        else if (childElement.Name.LocalName.Equals(nameof(SubscriptionType), StringComparison.InvariantCulture))
                        {
                            // Parses the enum case-insensitively. An unknown name keeps the
                            // previous type.
                            if (Enum.TryParse<BacNetSubscriptionType>(
                                childElement?.Value ?? string.Empty, true, out var subscriptionTypeValue))
                            {
                                SubscriptionType = subscriptionTypeValue;
                            }
                            else
                            {
                                Log.Warning($"BacNetListElement: Invalid SubscriptionType value in XML: {childElement?.Value}");
                            }
                        }
                        else if (childElement.Name.LocalName.Equals(nameof(SelectedProperties), StringComparison.InvariantCulture))
                        {
                            try
                            {
                                // The element text is JSON for a list of references. A
                                // JsonException keeps the previous list.
                                SelectedProperties = JsonConvert.DeserializeObject<List<BacNetObjectReference>>(childElement?.Value ?? string.Empty);
                            }
                            catch (JsonException jsonEx)
                            {
                                Log.Error(jsonEx, "BacNetListElement: Error deserializing SelectedProperties from XML");
                            }
                        }
                    }
                    catch (Exception childEx)
                    {
                        Log.Error(childEx, $"BacNetListElement: Error processing XML child element {childElement.Name.LocalName}");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "BacNetListElement: Error loading data from XML");
            }
        }

        /// <summary>
        /// Creates a fresh instance and lets DataElement.FromXml fill it under the "BacNetList"
        /// name. Null input or any exception returns null.
        /// </summary>
        public static BacNetListElement FromXml(XElement element)
        {
            if (element == null)
            {
                Log.Error("BacNetListElement: Cannot create instance from null XML element");
                return null;
            }

            try
            {
                return DataElement.FromXml(new BacNetListElement(), element, "BacNetList");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "BacNetListElement: Error creating instance from XML");
                return null;
            }
        }

        /// <summary>
        /// Detaches OnCov first so no notification reaches this element during teardown, then
        /// disposes the raw client, the data client and the broadcast lock releaser in that order.
        /// The releaser field is cleared so a second call does not release it again. Any exception
        /// is logged, and disposal still logs completion.
        /// </summary>
        protected void Dispose()
        {
            try
            {
                if (_bacNetDataClient != null)
                {
                    _bacNetDataClient.CovNotificationReceived -= OnCov;
                }
                
                _rawClient?.Dispose();
                _bacNetDataClient?.Dispose();
                _broadcastLockReleaser?.Dispose();
                _broadcastLockReleaser = null;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "BacNetListElement: Error during disposal");
            }
            
            Log.Verbose("BacNetListElement: Disposal completed");
        }
    }
}
