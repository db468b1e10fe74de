/*
 * Plain holder for one BACnet device's address, device identifier, vendor, maximum APDU size and
 * segmentation support.
 */
using System.IO.BACnet;

namespace Obdenix.Designer.Core.DataClients.BacNet.TreeViewDemo;
public class BacNetDeviceNodeProperties
{
    public string Address { get; set; }
    public uint DeviceId { get; set; }

    public ushort VendorId { get; set; }
    public uint MaxApdu { get; set; }
    public BacnetSegmentations Segmentation { get; set; }
}
