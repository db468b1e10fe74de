using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using System.Collections.Generic;
using System.IO.BACnet;
using System.Linq;
using System;

namespace Obdenix.Runtime.Scripting
{
    public class BacNetListElementDescriptor : ListElementBaseDescriptor<BacNetListElement, BacNetListElementUserData>
    {
        public BacNetListElementDescriptor(string name)
            : this(name, false)
        {
        }

        public BacNetListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
        }
    }

    public class BacNetListElementUserData : ReloadableListElementUserData<BacNetListElement>
    {
        private readonly Dictionary<string, BacnetObjectTypes> _bacnetTypeNameToTypeMap;
        private readonly Dictionary<string, BacnetPropertyIds> _bacnetPropertiesMap;
        private readonly BacNetListElement _bacnetListElement;
        private BacnetClient _client;
        private BacNetPropertyWriter _propertyWriter;

        /// <summary>
        /// Builds case-insensitive name lookups once per instance so scripts can pass names like
        /// "AnalogValue" instead of enum values.
        /// </summary>
        public BacNetListElementUserData(BacNetListElement value)
            : base(value)
        {
            _bacnetListElement = value;

            // Cache the mapping of object type names to their corresponding BacnetObjectTypes enum values.
            // Build the mappings of BACnet object type names to their corresponding BacnetObjectTypes enum values.
            // Since enum names are generally in uppercase letters with underscores, we convert them to Pascal Case.
            // For multiple distinct enum values which map to the same Pascal Case name, we choose the first match.
            _bacnetTypeNameToTypeMap = Enum.GetValues(typeof(BacnetObjectTypes)).Cast<BacnetObjectTypes>()
                .Where(e => e.ToString().StartsWith("OBJECT_") || (int)e == 1024 || e == (BacnetObjectTypes)65)
                .GroupBy(e => e.ToString().Replace("OBJECT_", "").ToPascalCase(), StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First()) // Select the first value that maps to the Pascal Case name
                .ToDictionary(e => e.ToString().Replace("OBJECT_", "").ToPascalCase(), e => e, StringComparer.OrdinalIgnoreCase);

            // Cache the mapping of BACnet property names to their enum values.
            // Build the mappings of BACnet property names to their corresponding BacnetPropertyIds enum values.
            // Since enum names are generally in uppercase letters with underscores, we convert them to Pascal Case.
            // For multiple distinct enum values which map to the same Pascal Case name, we choose the first match.
            _bacnetPropertiesMap = Enum.GetValues(typeof(BacnetPropertyIds)).Cast<BacnetPropertyIds>()
                .Where(e => e.ToString().StartsWith("PROP_") || (int)e == 0xFFFFFF)
                .GroupBy(e => e.ToString().Replace("PROP_", "").ToPascalCase(), StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First()) // Select the first value that maps to the Pascal Case name
                .ToDictionary(e => e.ToString().Replace("PROP_", "").ToPascalCase(), e => e, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes PROP_PRESENT_VALUE of the object named by typeName and instance; returns true or
        /// throws a script error, never false.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool SetValue(string typeName, int instanceOffType, string value)
        {
            // Validate the type name is a key in the dictionary or check if it can be a valid uint.
            if (!_bacnetTypeNameToTypeMap.TryGetValue(typeName, out BacnetObjectTypes type) && !uint.TryParse(typeName, out _))
            {
                throw ScriptRuntimeException.BadArgument(0, nameof(SetValue), $"BACnet object with name {typeName} not found. Please check the input");
            }
            if (!_bacnetTypeNameToTypeMap.ContainsKey(typeName))
            {
                type = (BacnetObjectTypes)uint.Parse(typeName);
            }

            // An int converts to uint only when it is not negative, so -1 is rejected here.
            if (!uint.TryParse(instanceOffType.ToString(), out uint instanceOffProperty))
            {
                throw ScriptRuntimeException.BadArgument(2, nameof(SetValue), "InstanceOffProperty must be a valid unsigned integer.");
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                throw ScriptRuntimeException.BadArgument(3, nameof(SetValue), "Value must be specified."); ;
            }

            // Reuses the element's client when it has one; otherwise a client is created and
            // started on the element's port for this call and disposed when the call ends.
            using BacnetClient ownedClient = _bacnetListElement.RawClient == null
                ? new BacnetClient(new BacnetIpUdpProtocolTransport(_bacnetListElement.Port, false, false, 1472, ""), 1000, 3)
                : null;
            if (_bacnetListElement.RawClient != null)
            {
                _client = _bacnetListElement.RawClient;
            }
            else
            {
                ownedClient.Start();
                _client = ownedClient;
            }

            // Recreated on every call so it always uses the client chosen just above.
            _propertyWriter = new BacNetPropertyWriter(_client, _bacnetPropertiesMap, _bacnetTypeNameToTypeMap);

            // Extract type names and their instance numbers
            List<KeyValuePair<string, uint>> typeNameToInstances = [];
            var elementCollection = _bacnetListElement?.Value as ObjectElementCollection;
            if (elementCollection != null)
            {
                foreach (var objectElement in elementCollection)
                {
                    // Properties 4 and 5 are expected to hold the object's type name and instance
                    // number as strings; any other shape aborts the write.
                    if (objectElement.Properties[4] is not StringElement elementType)
                    {
                        throw new InvalidOperationException($"Property Type is not of type StringElement for object element: {objectElement}");
                    }
                    if (objectElement.Properties[5] is not StringElement elementInstance)
                    {
                        throw new InvalidOperationException($"Property Instance is not of type StringElement for object element: {objectElement}");
                    }

                    if (!uint.TryParse(elementInstance.Value.ToString(), out var instanceNumber))
                    {
                        throw new FormatException($"Unable to parse the instance value '{elementInstance.Value}' to uint for object element: {objectElement}");
                    }

                    typeNameToInstances.Add(new KeyValuePair<string, uint>(elementType.Value.ToString(), instanceNumber));
                }
            }

            // For multiple devices the target address comes from the matching selected property;
            // otherwise the element's own IP address is used.
            if (_bacnetListElement.SubscriptionType == BacNetSubscriptionType.MultipleDevices)
            {
                // Find the BACnetObjectSelectionItem that matches both typeName and instanceOffProperty
                var selectedObjects = _bacnetListElement.SelectedProperties?.FirstOrDefault(p =>
                    p.TypeName.Equals(typeName, StringComparison.OrdinalIgnoreCase) && p.ObjectInstance == instanceOffType);

                if (selectedObjects == null)
                {
                    throw ScriptRuntimeException.BadArgument(1, nameof(SetValue), $"The {typeName} type does not exist in {_bacnetListElement.Name}.");
                }

                _propertyWriter.WriteProperty(new BacnetAddress(BacnetAddressTypes.IP, selectedObjects?.Address, 0), type, instanceOffProperty, BacnetPropertyIds.PROP_PRESENT_VALUE, value);
            }
            else
            {
                // Check if the specific (typeName, instanceOffProperty) pair exists
                var typeNameToInstance = typeNameToInstances.FirstOrDefault(p =>
                    p.Key.Equals(typeName, StringComparison.OrdinalIgnoreCase) && p.Value == instanceOffType);

                // A default pair means no match, since FirstOrDefault returns a null key and 0
                // when nothing is found.
                if (typeNameToInstance.Equals(default(KeyValuePair<string, uint>)))
                {
                    throw ScriptRuntimeException.BadArgument(1, nameof(SetValue), $"The {typeName} type does not exist in {_bacnetListElement.Name}.");
                }

                _propertyWriter.WriteProperty(new BacnetAddress(BacnetAddressTypes.IP, _bacnetListElement?.IpAddress, 0), type, instanceOffProperty, BacnetPropertyIds.PROP_PRESENT_VALUE, value);

            }

            return true;
        }
    }
}
