/*
 * Declares BACnet tree node kinds and single- or multi-device subscription kinds.
 */
using System;

namespace Obdenix.Runtime
{
    public enum BacNetNodeType
    {
        Device,
        Object,
        Property,
        Placeholder
    }

    public enum BacNetSubscriptionType
    {
        SingleDevice,
        MultipleDevices
    }
}
