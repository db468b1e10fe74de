using System.Collections.Generic;
using System.IO.BACnet;
using System.Linq;
using System.Threading.Tasks;
using Obdenix.Designer.Core.DataClients.BacNet.TreeViewDemo;

namespace Obdenix.Designer.Core.DataClients.BacNet
{
    /// <summary>
    /// BACnet helpers of the Designer's browsing; the address and value conversions are the
    /// runtime's.
    /// </summary>
    public static class BacNetHelper
    {
        public static BacnetAddress CreateAddresFromString(string address) => Obdenix.Runtime.BacNetHelper.CreateAddresFromString(address);

        public static object GetPropertyValueAsString(BacnetPropertyValue property, bool isMultipleDialog) => Obdenix.Runtime.BacNetHelper.GetPropertyValueAsString(property, isMultipleDialog);

        /// <summary>
        /// The objects a device node holds: the entries of the device's object list (the device
        /// object itself left out), each with its type name (e.g. "AnalogInput") and object name.
        /// Other nodes have no children to browse; a device that does not answer gives none.
        /// </summary>
        public static Task<List<BacNetObjectReference>> BrowseChildrenAsync(BacNetDataClient dataClient, TreeViewBacNetObjectNode node)
        {
            return Task.Run(() =>
            {
                var children = new List<BacNetObjectReference>();
                var device = node?.BacNetDeviceNodeProperties;
                if (dataClient == null || node.Type != BacNetNodeType.Device || device == null)
                    return children;

                var address = CreateAddresFromString(device.Address);
                var objects = dataClient.RetrieveAvailableObjects(address, device.DeviceId);
                if (objects == null)
                    return children;

                var nameRequest = new[] { new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_OBJECT_NAME, uint.MaxValue) };
                foreach (var entry in objects)
                {
                    if (entry.Value is not BacnetObjectId objectId || objectId.type == BacnetObjectTypes.OBJECT_DEVICE)
                        continue;

                    var typeName = objectId.type.ToString().Replace("OBJECT_", "").ToPascalCase();
                    var objectName = dataClient.GetPropertyValue(address, objectId, nameRequest)?
                        .SelectMany(r => r.values ?? new List<BacnetPropertyValue>())
                        .SelectMany(v => v.value ?? new List<BacnetValue>())
                        .Select(v => v.Value?.ToString())
                        .FirstOrDefault(n => !string.IsNullOrEmpty(n));

                    children.Add(new BacNetObjectReference(device.Address, device.DeviceId, BacNetNodeType.Object, objectId.instance, typeName, objectName ?? typeName));
                }

                return children;
            });
        }
    }
}
