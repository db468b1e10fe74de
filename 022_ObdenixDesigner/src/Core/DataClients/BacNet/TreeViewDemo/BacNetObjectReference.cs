/*
 * Identifies one object inside a BACnet device by device instance, object type and object
 * instance. Address, type name and object name ride along as extra data and play no part in
 * identity.
 */
using System;

namespace Obdenix.Designer.Core.DataClients.BacNet.TreeViewDemo;

public class BacNetObjectReference
{
    /// <summary>
    /// An omitted typeName stays null, but an omitted object name becomes an empty string, so
    /// readers of the two see different unset values.
    /// </summary>
    public BacNetObjectReference(string address, uint deviceInstance, BacNetNodeType objectType, uint objectInstance, String typeName = null, String objecName = "")
    {
        this.Address = address;
        this.DeviceInstance = deviceInstance;
        this.ObjectType = objectType;
        this.ObjectInstance = objectInstance;
        this.TypeName = typeName;
        this.ObjectName = objecName;
    }

    public uint DeviceInstance { get; set; }
    public uint ObjectInstance { get; set; }
    public String TypeName { get; set; }


    public BacNetNodeType ObjectType { get; set; }
    public string Address { get; set; }
    public string ObjectName { get; set; }

    /// <summary>
    /// Equality uses only device instance, object type and object instance, so references differing in address or
    /// names still compare equal.
    /// </summary>
    public override bool Equals(object? obj)
    {
        var other = obj as BacNetObjectReference;
        return other is not null && other.DeviceInstance == DeviceInstance && other.ObjectType == ObjectType && other.ObjectInstance == ObjectInstance;
    }

    public override int GetHashCode()
    {
        // Hashes exactly the three fields Equals compares, so equal references hash alike and work
        // as keys in dictionaries and hash sets.
        return HashCode.Combine(DeviceInstance, ObjectType, ObjectInstance);
    }


}
