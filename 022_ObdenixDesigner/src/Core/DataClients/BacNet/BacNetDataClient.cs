/*
 * Wraps a BacnetClient to browse BACnet devices and to keep change-of-value (COV) subscriptions
 * alive. The constructor builds case-insensitive lookups from PascalCase names to the library's
 * object-type and property enums. SubscribeCov and GetSupportedPropertiesWithValues resolve names
 * through them, falling back to a numeric string. Each COV subscription is keyed by address,
 * object type and instance, and that key maps to a process identifier and to a repeating timer
 * that re-sends the subscription at about half its lifetime. EnableCovNotifications must be called
 * before incoming notifications reach CovNotificationReceived, and Dispose stops every timer and
 * then disposes the client.
 */
using Obdenix.Common.Exceptions;
using System.IO.BACnet;
using System.Collections.Concurrent;
using System.Timers;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.DataModels;


namespace Obdenix.Designer.Core.DataClients.BacNet
{
    /// <summary>
    /// Takes ownership of the supplied BacnetClient: Dispose disposes it, so the caller should not
    /// keep using that client afterwards.
    /// </summary>
    public class BacNetDataClient : IDisposable
    {
        private BacnetClient _client;
        /// <summary>
        /// Seven column captions, set by the constructor in a fixed order.
        /// </summary>
        public string[] _tableColumns;
        /// <summary>
        /// Maps names such as "AnalogInput" (the enum name without its OBJECT_ prefix, in
        /// PascalCase) to object types, and lookups ignore case.
        /// </summary>
        public Dictionary<string, BacnetObjectTypes> _bacnetObjectNameToTypeMap;
        /// <summary>
        /// Built like the object-type map but for property identifiers, keyed by the PascalCase
        /// name without the PROP_ prefix.
        /// </summary>
        private Dictionary<string, BacnetPropertyIds> _bacnetPropertiesMap;
        /// <summary>
        /// One auto-resetting renewal timer per subscription key; it is replaced when the same
        /// object is subscribed again and disposed in Dispose.
        /// </summary>
        private readonly Dictionary<string, System.Timers.Timer> _covTimers = new Dictionary<string, System.Timers.Timer>(); 
        /// <summary>
        /// Process identifier per subscription key; it is a concurrent dictionary because RenewCov
        /// reads it from timer callbacks on thread-pool threads.
        /// </summary>
        private readonly ConcurrentDictionary<string, uint> _covProcessIds = new ConcurrentDictionary<string, uint>();
        private uint _subscriptionIdCounter;

        /// <summary>
        /// Raised by HandleCovNotification with the sender address, the monitored object and its
        /// reported values; notifications without values are not forwarded.
        /// </summary>
        public event Action<BacnetAddress, BacnetObjectId, ICollection<BacnetPropertyValue>>? CovNotificationReceived;
        /// <summary>
        /// For example, type 0 and instance 3 give the address text followed by "|0|3", so the same
        /// object on two devices gets two keys.
        /// </summary>
        private static string CovKey(BacnetAddress addr, BacnetObjectId obj)
            => $"{addr}|{(uint)obj.type}|{obj.instance}";
        public void EnableCovNotifications()
        {
            // Removing before adding stops repeated calls from attaching the handler twice, which
            // would raise the event and send the acknowledgement twice per notification.
            _client.OnCOVNotification -= HandleCovNotification;
            _client.OnCOVNotification += HandleCovNotification;
        }

        public void SubscribeCov(BacnetAddress address, string objectName, IEnumerable<uint> instances, uint lifetimeSeconds)
        {
            // An unknown name falls back to parsing a number, so both a mapped name and a numeric
            // type code work; any other text throws ArgumentException before any request is sent.
            if (!_bacnetObjectNameToTypeMap.TryGetValue(objectName, out var type))
            {
                if (!uint.TryParse(objectName, out uint numericType))
                    throw new ArgumentException("Unknown BACnet object type name: " + objectName);
                type = (BacnetObjectTypes)numericType;
            }

            // Each instance is subscribed separately and gets its own process identifier and
            // timer, and an empty sequence sends nothing.
            foreach (var inst in instances)
            {
                var objectId = new BacnetObjectId(type, inst);
                SubscribeCov(address, objectId, lifetimeSeconds);
            }
        }

        /// <summary>
        /// Sends one COV subscription and, only when it succeeds, records its process identifier
        /// and starts the renewal timer for its key.
        /// </summary>
        public void SubscribeCov(BacnetAddress address, BacnetObjectId objectId, uint lifetimeSeconds)
        {
            // Each request gets a new process identifier. Renewals reuse the identifier of the
            // subscription they renew. The counter wraps around after uint.MaxValue.
            _subscriptionIdCounter++;
            uint processId = _subscriptionIdCounter;

            bool confirmed = true;

            // On a false result the method returns before touching any stored state, so an earlier
            // timer for this key keeps renewing with its earlier process identifier, even though
            // the counter has already advanced.
            bool ok = _client.SubscribeCOVRequest(
                address,
                objectId,
                processId,
                false,
                confirmed,
                lifetimeSeconds,
                0
            );
            if (!ok)
                return;

            //half of the lifetime in milliseconds
            uint halfMs = Math.Max(30u, lifetimeSeconds / 2u) * 1000u;

            string key = CovKey(address, objectId);

            // Subscribing the same object again replaces its timer, so only one renewal loop runs
            // per key.
            if (_covTimers.TryGetValue(key, out var existing))
            {
                existing.Stop();
                existing.Dispose();
                _covTimers.Remove(key);
            }

            // Stored before the timer starts, so the first renewal finds the identifier.
            _covProcessIds[key] = processId;

            // The interval is half the lifetime but at least 30 s: 300 s gives 150000 ms, 40 s
            // gives 30000 ms, and a lifetime of 0 also gives 30000 ms.
            var timer = new System.Timers.Timer(halfMs);
            timer.AutoReset = true;
            // The lambda captures the original lifetime, so every renewal asks for the same
            // duration.
            timer.Elapsed += (s, e) => RenewCov(address, objectId, lifetimeSeconds);
            timer.Start();

            _covTimers[key] = timer;
        }
        /// <summary>
        /// Re-sends the subscription with the stored process identifier. The request's result is
        /// ignored and any exception is swallowed, so a failed renewal just waits for the next
        /// tick.
        /// </summary>
        private void RenewCov(BacnetAddress address, BacnetObjectId objectId, uint lifetimeSeconds)
        {
            try
            {
                // Returns quietly when no identifier is stored for the key.
                if (!_covProcessIds.TryGetValue(CovKey(address, objectId), out uint processId))
                    return;
                _client.SubscribeCOVRequest(
                    address,
                    objectId,
                    processId,
                    false,
                    true,
                    lifetimeSeconds,
                    0);
            }
            catch { }
        }
        /// <summary>
        /// Handler for the client's COV notification event, attached by EnableCovNotifications.
        /// </summary>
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
                // Notifications without values are not forwarded but are still acknowledged when
                // the sender asks for it.
                if (values != null && values.Any())
                    CovNotificationReceived?.Invoke(address, monitoredObjectIdentifier, values);

                // Confirmed notifications get a simple acknowledgement with the same invoke id.
                // Because this follows the event call in the same try block, an exception from a
                // subscriber skips the acknowledgement.
                if (needConfirm) sender.SimpleAckResponse(address, BacnetConfirmedServices.SERVICE_CONFIRMED_COV_NOTIFICATION, invokeId);
            }
            catch (Exception) { }
        }

        public BacNetDataClient(BacnetClient client)
        {
            _client = client;
            _tableColumns = new string[7] { "ObjectName", "Value", "Units", "Description", "Type", "ObjectInstance", "IpAddress" };
            // Enum.GetValues lists a value once per alias, and each alias then prints the same
            // name, so grouping by key keeps the first and ToDictionary sees no duplicate. Values
            // chosen by number are kept even without the prefix. For example, PROP_PRESENT_VALUE
            // becomes "PresentValue".
            _bacnetPropertiesMap = Enum.GetValues(typeof(BacnetPropertyIds))
                .Cast<BacnetPropertyIds>()
                .Where(e => e.ToString().StartsWith("PROP_") || (uint)e == 16777215)
                .GroupBy(e => e.ToString().Replace("PROP_", "").ToPascalCase(), StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .ToDictionary(e => e.ToString().Replace("PROP_", "").ToPascalCase(), e => e, StringComparer.OrdinalIgnoreCase);
            // Built the same way as the property map; for example, OBJECT_ANALOG_INPUT becomes
            // "AnalogInput".
            _bacnetObjectNameToTypeMap = Enum.GetValues(typeof(BacnetObjectTypes))
                .Cast<BacnetObjectTypes>()
                .Where(e => e.ToString().StartsWith("OBJECT_") || (uint)e == 1024 || e == (BacnetObjectTypes)65)
                .GroupBy(e => e.ToString().Replace("OBJECT_", "").ToPascalCase(), StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .ToDictionary(e => e.ToString().Replace("OBJECT_", "").ToPascalCase(), e => e, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads the device object's object list as one whole array (array index uint.MaxValue). It
        /// logs a warning and returns null on a false result or an exception, so callers must check
        /// for null.
        /// </summary>
        public IList<BacnetValue> RetrieveAvailableObjects(BacnetAddress address, uint deviceId)
        {
            var objectId = new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, deviceId);
            var propertyId = BacnetPropertyIds.PROP_OBJECT_LIST;
            IList<BacnetValue> propertyValue = null;

            try
            {
                bool success = _client.ReadPropertyRequest(address, objectId, propertyId, out propertyValue, 0, uint.MaxValue);
                if (!success)
                {
                    LogHelper.Warning(ResourcesHelper.GetValue("BacNetDataClient_FailedToRetrieveObjects"));
                    propertyValue = null;
                }
                return propertyValue;
            }
            catch (Exception ex)
            {
                LogHelper.Warning(ResourcesHelper.GetValue("BacNetDataClient_GotExceptionFrom") + " 'Object List': " + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Reads object name, present value, units and description in one ReadPropertyMultiple
        /// request. A non-BacnetObjectId argument is logged and yields an empty list, while a null
        /// argument throws NullReferenceException at GetType.
        /// </summary>
        public IList<BacnetReadAccessResult> GetPropertyValue(BacnetAddress address, object bacnetObjectId)
        {
            IList<BacnetReadAccessResult> propertyValue = new List<BacnetReadAccessResult>();
            if (bacnetObjectId is BacnetObjectId objectId)
            {
                var request = new BacnetPropertyReference[]
                {
                    new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_OBJECT_NAME, uint.MaxValue),
                    new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_PRESENT_VALUE, uint.MaxValue),
                    new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_UNITS, uint.MaxValue),
                    new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_DESCRIPTION, uint.MaxValue)
                };

                try
                {
                    bool success = _client.ReadPropertyMultipleRequest(address, objectId, request, out propertyValue);
                    if (!success)
                    {
                        LogHelper.Warning(ResourcesHelper.GetValue("BacNetDataClient_FailedToRetrieveProperties") ?? "");
                        // On failure it returns the list written by the client, or an empty list
                        // if the client left it null.
                        return propertyValue ?? new List<BacnetReadAccessResult>();
                    }
                    return propertyValue;
                }
                catch (Exception ex)
                {
                    LogHelper.Warning(ResourcesHelper.GetValue("BacNetDataClient_GotExceptionFrom") + " 'Property List': " + ex.ToString());
                    return propertyValue ?? new List<BacnetReadAccessResult>();
                }
            }

            LogHelper.Warning(ResourcesHelper.GetValue("BacNetDataClient_InvalidObjectIdType") + " " + bacnetObjectId.GetType().Name + ".");
            return propertyValue;
        }

        /// <summary>
        /// Works like the four-property overload but with caller-chosen references. Unlike that
        /// overload, a failure or exception returns the list as the client left it, and a null list
        /// is not replaced.
        /// </summary>
        public IList<BacnetReadAccessResult> GetPropertyValue(BacnetAddress address, object bacnetObjectId, BacnetPropertyReference[] request)
        {
            IList<BacnetReadAccessResult> propertyValue = new List<BacnetReadAccessResult>();
            if (bacnetObjectId is BacnetObjectId objectId)
            {
                try
                {
                    bool success = _client.ReadPropertyMultipleRequest(address, objectId, request, out propertyValue);
                    if (!success)
                    {
                        LogHelper.Warning(ResourcesHelper.GetValue("BacNetDataClient_FailedToRetrieveProperties") ?? "");
                        return propertyValue;
                    }
                    return propertyValue;
                }
                catch (Exception ex)
                {
                    LogHelper.Warning(ResourcesHelper.GetValue("BacNetDataClient_GotExceptionFrom") + " 'Property List': " + ex.ToString());
                    return propertyValue;
                }
            }

            LogHelper.Warning(ResourcesHelper.GetValue("BacNetDataClient_InvalidObjectIdType") + " " + bacnetObjectId.GetType().Name + ".");
            return propertyValue;
        }

        /// <summary>
        /// Reads every property of one object with a single PROP_ALL request and returns them keyed
        /// by PascalCase name, with values as text from BacNetHelper. An unknown non-numeric
        /// objectName throws ArgumentException, and a non-numeric instance throws from uint.Parse
        /// before the try. A failed read is only logged and yields an empty dictionary.
        /// </summary>
        public Dictionary<string, object?> GetSupportedPropertiesWithValues(BacnetAddress address, string objectName, string instance, bool isMultipleDialog = false)
        {
            var supportedProperties = new Dictionary<string, object?>();

            if (!_bacnetObjectNameToTypeMap.TryGetValue(objectName, out var objectType))
            {
                if (!uint.TryParse(objectName, out uint numericType))
                    throw new ArgumentException("Error: Object '" + objectName + "' not found in BACnet map.");
                objectType = (BacnetObjectTypes)numericType;
            }

            var objectId = new BacnetObjectId(objectType, uint.Parse(instance));
            try
            {
                BacnetPropertyReference[] oids = {
                    new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_ALL, uint.MaxValue),
                };

                if (_client.ReadPropertyMultipleRequest(address, objectId, oids, out IList<BacnetReadAccessResult> results))
                {
                    foreach (var result in results)
                    {
                        foreach (var element in result.values)
                        {
                            var propName = ((BacnetPropertyIds)element.property.propertyIdentifier).ToString();
                            // Finds the map key whose enum prints as this name, for example
                            // "PresentValue". Properties missing from the map keep the raw enum
                            // text, which is a number for undefined ids. A later element with the
                            // same key overwrites an earlier one.
                            var propKey = _bacnetPropertiesMap.FirstOrDefault(p => p.Value.ToString() == propName).Key ?? propName;
                            var value = BacNetHelper.GetPropertyValueAsString(element, isMultipleDialog);

                            supportedProperties[propKey] = value;
                        }
                    }
                }
                else
                {
                    // Thrown inside the try, so it is caught below and only logged.
                    throw new Exception("Failed to read properties from the BACnet device.");
                }
            }
            catch (Exception ex)
            {
                LogHelper.Warning(ResourcesHelper.GetValue("BacNetDataClient_GotExceptionFrom") + "  'PropertyList': " + ex.ToString());
            }

            return supportedProperties;
        }
        /// <summary>
        /// Stops and disposes every renewal timer, then the client; stored process identifiers are
        /// left as they are.
        /// </summary>
        public void Dispose()
        {
            foreach (var kv in _covTimers)
            {
                kv.Value.Stop();
                kv.Value.Dispose();
            }
            _covTimers.Clear(); // Clear all timers
            _client.Dispose();
        }
    }
    public static class BacNetExtensions
    {
        /// <summary>
        /// Turns an underscore-separated name into PascalCase: "ANALOG_INPUT" gives "AnalogInput",
        /// repeated underscores are dropped, and null or empty input is returned unchanged.
        /// </summary>
        public static string ToPascalCase(this string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            var words = input.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < words.Length; i++)
            {
                var word = words[i].ToLower();
                // RemoveEmptyEntries ensures each word has at least one character, so word[0] is
                // in range; ToLower and ToUpper use the current culture.
                words[i] = char.ToUpper(word[0]) + word.Substring(1);
            }

            return string.Concat(words);
        }
    }
}
