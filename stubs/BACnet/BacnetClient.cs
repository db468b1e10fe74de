// Stand-in for the BACnet library (namespace System.IO.BACnet). The building devices it talks to
// are not rebuilt: the client opens no socket, and every confirmed request reports that no
// device answered (returns false), as a real client does after its retries time out.
using System;
using System.Collections.Generic;

namespace System.IO.BACnet
{
    public enum BacnetAddressTypes { None, IP, MSTP, Ethernet, ArcNet, LonTalk, PTP, IPV6 }

    /// <summary>The segmentation a device supports (the BACnet segmentation-supported values).</summary>
    public enum BacnetSegmentations { SEGMENTATION_BOTH = 0, SEGMENTATION_TRANSMIT = 1, SEGMENTATION_RECEIVE = 2, SEGMENTATION_NONE = 3 }

    public enum BacnetMaxSegments : byte { MAX_SEG0 = 0, MAX_SEG2 = 0x10, MAX_SEG4 = 0x20, MAX_SEG8 = 0x30, MAX_SEG16 = 0x40, MAX_SEG32 = 0x50, MAX_SEG64 = 0x60, MAX_SEG65 = 0x70 }

    public enum BacnetConfirmedServices : byte
    {
        SERVICE_CONFIRMED_SUBSCRIBE_COV = 5,
        SERVICE_CONFIRMED_COV_NOTIFICATION = 1,
        SERVICE_CONFIRMED_READ_PROPERTY = 12,
        SERVICE_CONFIRMED_READ_PROP_MULTIPLE = 14,
        SERVICE_CONFIRMED_WRITE_PROPERTY = 15,
    }

    /// <summary>Standard BACnet object types (ASHRAE 135 numbering).</summary>
    public enum BacnetObjectTypes : uint
    {
        OBJECT_ANALOG_INPUT = 0, OBJECT_ANALOG_OUTPUT = 1, OBJECT_ANALOG_VALUE = 2, OBJECT_BINARY_INPUT = 3,
        OBJECT_BINARY_OUTPUT = 4, OBJECT_BINARY_VALUE = 5, OBJECT_CALENDAR = 6, OBJECT_COMMAND = 7,
        OBJECT_DEVICE = 8, OBJECT_EVENT_ENROLLMENT = 9, OBJECT_FILE = 10, OBJECT_GROUP = 11, OBJECT_LOOP = 12,
        OBJECT_MULTI_STATE_INPUT = 13, OBJECT_MULTI_STATE_OUTPUT = 14, OBJECT_NOTIFICATION_CLASS = 15,
        OBJECT_PROGRAM = 16, OBJECT_SCHEDULE = 17, OBJECT_AVERAGING = 18, OBJECT_MULTI_STATE_VALUE = 19,
        OBJECT_TRENDLOG = 20, OBJECT_LIFE_SAFETY_POINT = 21, OBJECT_LIFE_SAFETY_ZONE = 22, OBJECT_ACCUMULATOR = 23,
        OBJECT_PULSE_CONVERTER = 24, OBJECT_EVENT_LOG = 25, OBJECT_GLOBAL_GROUP = 26, OBJECT_TREND_LOG_MULTIPLE = 27,
        OBJECT_LOAD_CONTROL = 28, OBJECT_STRUCTURED_VIEW = 29, OBJECT_ACCESS_DOOR = 30, OBJECT_CHARACTERSTRING_VALUE = 40,
        OBJECT_DATETIME_VALUE = 44, OBJECT_INTEGER_VALUE = 45, OBJECT_LARGE_ANALOG_VALUE = 46,
        OBJECT_OCTETSTRING_VALUE = 47, OBJECT_POSITIVE_INTEGER_VALUE = 48, OBJECT_TIME_VALUE = 50,
        OBJECT_NETWORK_PORT = 56, OBJECT_PROPRIETARY_MIN = 128, OBJECT_PROPRIETARY_MAX = 1023, MAX_BACNET_OBJECT_TYPE = 1024,
    }

    /// <summary>Standard BACnet property identifiers (ASHRAE 135 numbering), the ones in common use.</summary>
    public enum BacnetPropertyIds : uint
    {
        PROP_ALL = 8, PROP_DESCRIPTION = 28, PROP_EVENT_STATE = 36, PROP_HIGH_LIMIT = 45, PROP_LOW_LIMIT = 59,
        PROP_MAX_PRES_VALUE = 65, PROP_MIN_PRES_VALUE = 69, PROP_MODEL_NAME = 70, PROP_OBJECT_IDENTIFIER = 75,
        PROP_OBJECT_LIST = 76, PROP_OBJECT_NAME = 77, PROP_OBJECT_TYPE = 79, PROP_OUT_OF_SERVICE = 81,
        PROP_PRESENT_VALUE = 85, PROP_PRIORITY_ARRAY = 87, PROP_RELIABILITY = 103, PROP_RELINQUISH_DEFAULT = 104,
        PROP_STATUS_FLAGS = 111, PROP_UNITS = 117, PROP_VENDOR_NAME = 121, PROP_COV_INCREMENT = 22,
        PROP_ACTIVE_TEXT = 4, PROP_INACTIVE_TEXT = 46, PROP_STATE_TEXT = 110, PROP_NUMBER_OF_STATES = 74,
        PROP_REQUIRED = 105, PROP_OPTIONAL = 80, MAX_BACNET_PROPERTY_ID = 16777215,
    }

    public enum BacnetApplicationTags
    {
        BACNET_APPLICATION_TAG_NULL, BACNET_APPLICATION_TAG_BOOLEAN, BACNET_APPLICATION_TAG_UNSIGNED_INT,
        BACNET_APPLICATION_TAG_SIGNED_INT, BACNET_APPLICATION_TAG_REAL, BACNET_APPLICATION_TAG_DOUBLE,
        BACNET_APPLICATION_TAG_OCTET_STRING, BACNET_APPLICATION_TAG_CHARACTER_STRING, BACNET_APPLICATION_TAG_BIT_STRING,
        BACNET_APPLICATION_TAG_ENUMERATED, BACNET_APPLICATION_TAG_DATE, BACNET_APPLICATION_TAG_TIME,
        BACNET_APPLICATION_TAG_OBJECT_ID,
    }

    public static class ASN1
    {
        public const uint BACNET_ARRAY_ALL = 0xFFFFFFFFu;
    }

    public class BacnetAddress
    {
        /// <summary>An address on the local network (network number 0).</summary>
        public BacnetAddress(BacnetAddressTypes type, string address) : this(type, address, 0)
        {
        }

        public BacnetAddress(BacnetAddressTypes type, string address, ushort network)
        {
            Address = address;
        }

        public string Address { get; }

        public override string ToString() => Address;
    }

    public struct BacnetObjectId
    {
        public BacnetObjectTypes type;
        public uint instance;

        public BacnetObjectId(BacnetObjectTypes type, uint instance)
        {
            this.type = type;
            this.instance = instance;
        }

        public override string ToString() => $"{type}:{instance}";
    }

    public struct BacnetValue
    {
        public BacnetApplicationTags Tag;
        public object Value;

        public BacnetValue(BacnetApplicationTags tag, object value)
        {
            Tag = tag;
            Value = value;
        }

        public override string ToString() => Value?.ToString();
    }

    public struct BacnetPropertyReference
    {
        public uint propertyIdentifier;
        public uint propertyArrayIndex;

        public BacnetPropertyReference(uint id, uint arrayIndex)
        {
            propertyIdentifier = id;
            propertyArrayIndex = arrayIndex;
        }
    }

    public struct BacnetPropertyValue
    {
        public BacnetPropertyReference property;
        public IList<BacnetValue> value;
    }

    public struct BacnetReadAccessResult
    {
        public IList<BacnetPropertyValue> values;
    }

    public interface IBacnetTransport : IDisposable
    {
        void Start();
    }

    public class BacnetIpUdpProtocolTransport : IBacnetTransport
    {
        public BacnetIpUdpProtocolTransport(int port, bool useExclusivePort = false, bool dontFragment = false, int maxPayload = 1472, string localEndpointIp = "")
        {
        }

        public void Start() { }

        public void Dispose() { }
    }

    public class BacnetClient : IDisposable
    {
        public delegate void COVNotificationHandler(BacnetClient sender, BacnetAddress address, byte invokeId, uint subscriberProcessIdentifier,
            BacnetObjectId initiatingDeviceIdentifier, BacnetObjectId monitoredObjectIdentifier, uint timeRemaining, bool needConfirm,
            ICollection<BacnetPropertyValue> values, BacnetMaxSegments maxSegments);

        public BacnetClient(IBacnetTransport transport, int timeout = 1000, int retries = 3)
        {
            Transport = transport;
            Timeout = timeout;
            Retries = retries;
        }

        public IBacnetTransport Transport { get; }
        public int Timeout { get; set; }
        public int Retries { get; set; }

        public event COVNotificationHandler OnCOVNotification;

        /// <summary>Handles the I-Am answer a device sends to a Who-Is.</summary>
        public delegate void IamHandler(BacnetClient sender, BacnetAddress adr, uint deviceId, uint maxAPDU, BacnetSegmentations segmentation, ushort vendorId);

        /// <summary>Raised for each device that answers a Who-Is; the stand-in reaches no device, so it is never raised.</summary>
        public event IamHandler OnIam;

        /// <summary>
        /// Asks the devices with an instance number in the range (all when -1) to announce
        /// themselves with I-Am. The stand-in has no network, so no device answers.
        /// </summary>
        public void WhoIs(int lowLimit = -1, int highLimit = -1)
        {
        }

        public void Start() => Transport.Start();

        public bool ReadPropertyRequest(BacnetAddress address, BacnetObjectId objectId, BacnetPropertyIds propertyId, out IList<BacnetValue> valueList, byte invokeId = 0, uint arrayIndex = ASN1.BACNET_ARRAY_ALL)
        {
            valueList = null;
            return false;
        }

        public bool ReadPropertyMultipleRequest(BacnetAddress address, BacnetObjectId objectId, IList<BacnetPropertyReference> propertyIdAndArrayIndex, out IList<BacnetReadAccessResult> values, byte invokeId = 0)
        {
            values = null;
            return false;
        }

        public bool WritePropertyRequest(BacnetAddress address, BacnetObjectId objectId, BacnetPropertyIds propertyId, IEnumerable<BacnetValue> valueList, byte invokeId = 0)
            => false;

        public bool SubscribeCOVRequest(BacnetAddress address, BacnetObjectId objectId, uint subscribeId, bool cancel, bool issueConfirmedNotifications, uint lifetime, byte invokeId = 0)
            => false;

        public void SimpleAckResponse(BacnetAddress address, BacnetConfirmedServices service, byte invokeId) { }

        public void Dispose() => Transport.Dispose();
    }
}
