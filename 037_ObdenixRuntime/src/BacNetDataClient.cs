/*
 * Wraps a BacnetClient to read device object lists and object properties and to keep
 * change-of-value (COV) subscriptions alive. The constructor builds case-insensitive lookup tables
 * from the library's enum names, and the string-based methods use them to turn names such as
 * "AnalogInput" into enum values, with a numeric fallback. SubscribeCov sends a subscription and
 * then keeps one repeating timer per address and object that re-sends it with the same process id.
 * EnableCovNotifications must be called before incoming notifications reach HandleCovNotification,
 * which raises CovNotificationReceived and acknowledges confirmed ones. Read failures are mostly
 * logged and turned into null or empty results, and Dispose stops every renewal timer before
 * disposing the client.
 */
using System;
using System.Collections.Generic;
using System.IO.BACnet;
using System.Linq;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime
{
    public class BacNetDataClient : IDisposable
    {
        private BacnetClient _client;

        /// <summary>
        /// Seven fixed column names set once in the constructor; nothing in this class reads them
        /// afterwards.
        /// </summary>
        public string[] _tableColumns;

        /// <summary>
        /// Keys are PascalCase names without the "OBJECT_" part, matched case-insensitively, so
        /// "analoginput" and "AnalogInput" find the same type.
        /// </summary>
        public Dictionary<string, BacnetObjectTypes> _bacnetObjectNameToTypeMap;

        private Dictionary<string, BacnetPropertyIds> _bacnetPropertiesMap;

        /// <summary>
        /// Starts at 0 and is incremented before use, so the first subscription gets process id 1.
        /// </summary>
        private uint _subscriptionIdCounter;

        /// <summary>
        /// One renewal timer per CovKey, so at most one timer runs for a given object on a given
        /// address.
        /// </summary>
        private readonly Dictionary<string, System.Timers.Timer> _covTimers = new Dictionary<string, System.Timers.Timer>();

        public event Action<BacnetAddress, BacnetObjectId, ICollection<BacnetPropertyValue>> CovNotificationReceived;

        /// <summary>
        /// The address text, the numeric object type and the instance are joined, so the same
        /// object type and instance on two devices get separate keys and separate timers.
        /// </summary>
        private static string CovKey(BacnetAddress addr, BacnetObjectId obj)
           => $"{addr}|{(uint)obj.type}|{obj.instance}";

        public BacNetDataClient(BacnetClient client)
        {
            _client = client;
            _tableColumns = new[] { "ObjectName", "Value", "Units", "Description", "Type", "ObjectInstance", "IpAddress" };

            // "PROP_" is removed wherever it occurs and the rest goes through ToPascalCase, e.g.
            // PROP_PRESENT_VALUE becomes "PresentValue". Grouping on that name and keeping the
            // first member stops ToDictionary from throwing when two members produce the same key.
            // The member with value 16777215 is kept even without the prefix.
            _bacnetPropertiesMap = Enum.GetValues(typeof(BacnetPropertyIds))
                .Cast<BacnetPropertyIds>()
                .Where(e => e.ToString().StartsWith("PROP_") || (int)e == 16777215)
                .GroupBy(e => e.ToString().Replace("PROP_", "").ToPascalCase(), StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .ToDictionary(e => e.ToString().Replace("PROP_", "").ToPascalCase(), e => e, StringComparer.OrdinalIgnoreCase);

            // Built the same way as the property map, e.g. OBJECT_ANALOG_INPUT becomes
            // "AnalogInput". The members with values 1024 and 65 are kept even without the
            // "OBJECT_" prefix.
            _bacnetObjectNameToTypeMap = Enum.GetValues(typeof(BacnetObjectTypes))
                .Cast<BacnetObjectTypes>()
                .Where(e => e.ToString().StartsWith("OBJECT_") || (int)e == 1024 || (int)e == 65)
                .GroupBy(e => e.ToString().Replace("OBJECT_", "").ToPascalCase(), StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .ToDictionary(e => e.ToString().Replace("OBJECT_", "").ToPascalCase(), e => e, StringComparer.OrdinalIgnoreCase);
        }

        public void EnableCovNotifications()
        {
            // Ensure we are not double-wired
            this._client.OnCOVNotification -= new BacnetClient.COVNotificationHandler(this.HandleCovNotification);
            this._client.OnCOVNotification += new BacnetClient.COVNotificationHandler(this.HandleCovNotification);
        }

        /// <summary>
        /// Subscribes/renews a given list of BACnet objectIds with a given lifetime
        /// </summary>
        /// <param name="address"></param>
        /// <param name="objectName"></param>
        /// <param name="instances"></param>
        /// <param name="lifetimeSeconds"></param>
        /// <exception cref="ArgumentException"></exception>
        public void SubscribeCov(BacnetAddress address, string objectName, IEnumerable<uint> instances, uint lifetimeSeconds)
        {
            // The name is resolved once, before the loop, so an unknown non-numeric name throws
            // before any request is sent.
            if (!this._bacnetObjectNameToTypeMap.TryGetValue(objectName, out var objectType))
            {
                if (!uint.TryParse(objectName, out var numericType))
                {
                    throw new ArgumentException($"Unknown BACnet object type name: {objectName}");
                }
                objectType = (BacnetObjectTypes)numericType;
            }

            foreach (var instance in instances)
            {
                var objectId = new BacnetObjectId(objectType, instance);
                // Each instance goes through the single-object overload, so each one gets its own
                // process id and its own renewal timer.
                SubscribeCov(address, objectId, lifetimeSeconds);
            }
        }

        /// <summary>
        /// Subscribes/renews a given BACnet objectId with a given lifetime
        /// </summary>
        /// <param name="address"></param>
        /// <param name="objectId"></param>
        /// <param name="lifetimeSeconds"></param>
        public void SubscribeCov(BacnetAddress address, BacnetObjectId objectId, uint lifetimeSeconds)
        {
            // The counter moves for every subscribe, so each request carries a fresh subscriber
            // process id. Its renewals reuse that id.
            this._subscriptionIdCounter++;
            var processId = this._subscriptionIdCounter;

            // The arguments ask for a subscription rather than a cancellation, with confirmed
            // notifications, which is why HandleCovNotification may have to send an
            // acknowledgement. If the request fails, the method returns before the timers are
            // touched, so any existing timer for this object keeps renewing with its earlier
            // process id.
            if (!_client.SubscribeCOVRequest(address, objectId, processId, false, true, lifetimeSeconds, 0))
            {
                return;
            }

            // Renew at half the lifetime, but not more often than every 30 seconds
            var renewInterval = Math.Max(30u, lifetimeSeconds / 2u) * 1000u;
            var key = CovKey(address, objectId);

            // Subscribing again to the same object replaces its timer, so renewals only ever use
            // the newest process id.
            if (_covTimers.TryGetValue(key, out var existingTimer))
            {
                existingTimer.Stop();
                existingTimer.Dispose();
                _covTimers.Remove(key);
            }

            var timer = new System.Timers.Timer(renewInterval);
            timer.AutoReset = true;
            // This runs on a thread-pool thread. The captured process id and lifetime are reused
            // for every renewal.
            timer.Elapsed += (s, e) => RenewCov(address, objectId, processId, lifetimeSeconds);
            timer.Start();
            _covTimers[key] = timer;
        }

        private void RenewCov(BacnetAddress address, BacnetObjectId objectId, uint processId, uint lifetimeSeconds)
        {
            try
            {
                // Sends the same request as SubscribeCov with the caller's process id. The result
                // is ignored and exceptions are swallowed, so a failed renewal neither stops the
                // timer nor reaches the timer thread.
                _client.SubscribeCOVRequest(address, objectId, processId, false, true, lifetimeSeconds, 0);
            }
            catch
            {
            }
        }

        private void HandleCovNotification(
            BacnetClient sender,
            BacnetAddress address,
            byte invokeId,
            uint subscriberProcessIdentifier,
            BacnetObjectId initiatingDeviceIdentifier,
            BacnetObjectId monitoredObjectIdentifier,
            uint timeRemaining,
            bool needConfirm,
            ICollection<BacnetPropertyValue> values,
            BacnetMaxSegments maxSegments)
        {
            try
            {
                // Notifications with no values raise no event, but a confirmed one is still
                // acknowledged below.
                if (values != null && values.Any())
                {
                    // The event is raised before the acknowledgement, so an exception from a
                    // subscriber's handler jumps to the catch and the SimpleAck is not sent.
                    CovNotificationReceived?.Invoke(address, monitoredObjectIdentifier, values);
                }

                if (needConfirm)
                {
                    sender.SimpleAckResponse(address, BacnetConfirmedServices.SERVICE_CONFIRMED_COV_NOTIFICATION, invokeId);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the object list of the given device
        /// </summary>
        /// <param name="address"></param>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public IList<BacnetValue> RetrieveAvailableObjects(BacnetAddress address, uint deviceId)
        {
            var deviceObjectId = new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, deviceId);
            var objectListProperty = BacnetPropertyIds.PROP_OBJECT_LIST;
            IList<BacnetValue> objectList = null;

            try
            {
                // Reads the whole Object List array of the device object. A false return and an
                // exception both end in null, so callers must check for null.
                if (!_client.ReadPropertyRequest(address, deviceObjectId, objectListProperty, out objectList, 0, ASN1.BACNET_ARRAY_ALL))
                {
                    Log.Warning("Didn't get response from 'Object List'");
                    objectList = null;
                }
                return objectList;
            }
            catch (Exception ex)
            {
                Log.Warning($"Got exception from 'Object List': {ex}");
            }

            return null;
        }

        /// <summary>
        /// Reads name, present value, units and description of the given object
        /// </summary>
        /// <param name="address"></param>
        /// <param name="bacnetObjectId"></param>
        /// <returns></returns>
        public IList<BacnetReadAccessResult> GetPropertyValue(BacnetAddress address, object bacnetObjectId)
        {
            IList<BacnetReadAccessResult> results = new List<BacnetReadAccessResult>();

            // Only a BacnetObjectId is accepted. Any other type falls through to the warning at
            // the end and returns the empty list.
            if (bacnetObjectId is BacnetObjectId objectId)
            {
                // The object name, present value, units and description are asked for in one
                // ReadPropertyMultiple request.
                var request = new BacnetPropertyReference[]
                {
                    new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_OBJECT_NAME, ASN1.BACNET_ARRAY_ALL),
                    new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_PRESENT_VALUE, ASN1.BACNET_ARRAY_ALL),
                    new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_UNITS, ASN1.BACNET_ARRAY_ALL),
                    new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_DESCRIPTION, ASN1.BACNET_ARRAY_ALL)
                };

                try
                {
                    // A false return is only logged, and whatever the call placed in results is
                    // still returned.
                    if (!_client.ReadPropertyMultipleRequest(address, objectId, request, out results, 0))
                    {
                        Log.Warning("Error: Failed to retrieve properties from the BACnet device.");
                    }
                    return results;
                }
                catch (Exception ex)
                {
                    Log.Warning($"Got exception from 'Property List': {ex}");
                    return results;
                }
            }

            Log.Warning(string.Format("Invalid object ID type: {0}. Expected BacnetObjectId.", bacnetObjectId.GetType().Name));
            return results;
        }

        /// <summary>
        /// Reads the requested properties of the given object
        /// </summary>
        /// <param name="address"></param>
        /// <param name="bacnetObjectId"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public IList<BacnetReadAccessResult> GetPropertyValue(BacnetAddress address, object bacnetObjectId, BacnetPropertyReference[] request)
        {
            IList<BacnetReadAccessResult> results = new List<BacnetReadAccessResult>();

            if (bacnetObjectId is BacnetObjectId objectId)
            {
                try
                {
                    // Works like the fixed four-property overload, except that the caller chooses
                    // which properties to read.
                    if (!_client.ReadPropertyMultipleRequest(address, objectId, request, out results, 0))
                    {
                        Log.Warning("Error: Failed to retrieve properties from the BACnet device.");
                    }
                    return results;
                }
                catch (Exception ex)
                {
                    Log.Warning($"Got exception from 'Object List': {ex}");
                    return results;
                }
            }

            Log.Warning(string.Format("Invalid object ID type: {0}. Expected BacnetObjectId.", bacnetObjectId.GetType().Name));
            return results;
        }

        /// <summary>
        /// Gets the properties values in a string format given the object name and instance and maps the properties to its user freindly name formatted in Pascal Case
        /// </summary>
        /// <param name="objectName"></param>
        /// <param name="instance"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public Dictionary<string, object> GetSupportedPropertiesWithValues(BacnetAddress address, string objectName, string instance, bool isMultipleDialog = false)
        {
            var supportedProperties = new Dictionary<string, object>();

            // If the lookup fails, treat the object name as a numeric enum value (e.g. an unmapped
            // vendor type such as 557) rather than failing with a misleading "not found" error.
            if (!_bacnetObjectNameToTypeMap.TryGetValue(objectName, out var objectType))
            {
                if (!uint.TryParse(objectName, out var numericType))
                {
                    throw new ArgumentException($"Error: Object '{objectName}' not found in BACnet map.");
                }
                objectType = (BacnetObjectTypes)numericType;
            }

            // A non-numeric instance makes uint.Parse throw here, outside the try, so that
            // exception reaches the caller instead of being logged.
            var objectId = new BacnetObjectId(objectType, uint.Parse(instance));

            try
            {
                // PROP_ALL asks the device to return every property it supports in a single
                // request.
                var request = new BacnetPropertyReference[]
                {
                    new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_ALL, ASN1.BACNET_ARRAY_ALL)
                };

                if (!_client.ReadPropertyMultipleRequest(address, objectId, request, out var response, 0))
                {
                    // Thrown inside the try, so a failed read is logged and the method returns the
                    // empty dictionary.
                    throw new Exception("Failed to read properties from the BACnet device.");
                }

                foreach (var property in response.SelectMany(result => result.values))
                {
                    string status = ((BacnetPropertyIds)property.property.propertyIdentifier).ToString();
                    // Searches the map by the enum's name. If no entry matches, the default pair's
                    // Key is null, and the raw enum name, such as "PROP_XYZ", becomes the
                    // dictionary key.
                    var foundProperty = _bacnetPropertiesMap.FirstOrDefault(p => p.Value.ToString() == status);

                    string name = foundProperty.Key ?? status;
                    object value = BacNetHelper.GetPropertyValueAsString(property, isMultipleDialog);

                    // The indexer is used rather than Add, so if a property appears twice, the
                    // later value overwrites the earlier one instead of throwing.
                    supportedProperties[name] = value;
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Got exception from 'Object List': " + ex);
            }

            return supportedProperties;
        }

        /// <summary>
        /// Timers are stopped before the client is disposed so that no new renewal starts on a
        /// disposed client. The client passed to the constructor is disposed as well, so this class
        /// owns it.
        /// </summary>
        public void Dispose()
        {
            foreach (var timer in _covTimers.Values)
            {
                timer.Stop();
                timer.Dispose();
            }
            _covTimers.Clear();
            _client.Dispose();
        }
    }
}
