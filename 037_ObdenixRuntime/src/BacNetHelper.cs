using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.BACnet;
using System.Linq;

namespace Obdenix.Runtime
{
    public static class BacNetHelper
    {
        /// <summary>The device address an object reference stores as text (for example "192.168.1.10:47808").</summary>
        public static BacnetAddress CreateAddresFromString(string address) => new BacnetAddress(BacnetAddressTypes.IP, address, 0);

        /// <summary>
        /// The text of a property value: the single value, or for a list its first value (all
        /// values separated by commas when the selection dialog shows several). Null when empty.
        /// </summary>
        public static object GetPropertyValueAsString(BacnetPropertyValue property, bool isMultipleDialog)
        {
            if (property.value == null || property.value.Count == 0)
            {
                return null;
            }

            string Text(BacnetValue v) => Convert.ToString(v.Value, CultureInfo.InvariantCulture);

            return isMultipleDialog && property.value.Count > 1
                ? string.Join(", ", property.value.Select(Text))
                : Text(property.value[0]);
        }
    }

    /// <summary>Writes script values to properties of BACnet objects.</summary>
    public class BacNetPropertyWriter
    {
        private readonly BacnetClient _client;
        private readonly Dictionary<string, BacnetPropertyIds> _properties;
        private readonly Dictionary<string, BacnetObjectTypes> _objectTypes;

        public BacNetPropertyWriter(BacnetClient client, Dictionary<string, BacnetPropertyIds> properties, Dictionary<string, BacnetObjectTypes> objectTypes)
        {
            _client = client;
            _properties = properties;
            _objectTypes = objectTypes;
        }

        /// <summary>
        /// Writes the text as a boolean ("true"/"false"), a real number, or else a character
        /// string; throws when the device does not confirm the write.
        /// </summary>
        public void WriteProperty(BacnetAddress address, BacnetObjectTypes objectType, uint instance, BacnetPropertyIds property, string value)
        {
            BacnetValue bacnetValue =
                bool.TryParse(value, out var boolean) ? new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_BOOLEAN, boolean)
                : float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var real) ? new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL, real)
                : new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_CHARACTER_STRING, value);

            if (!_client.WritePropertyRequest(address, new BacnetObjectId(objectType, instance), property, new[] { bacnetValue }))
            {
                throw new InvalidOperationException($"Writing {property} of {objectType}:{instance} at {address} was not confirmed by the device.");
            }
        }
    }
}
