/*
 * Configures an OPC UA subscription for a list element: its publishing interval, priority,
 * lifetime and keep-alive counts, and a cap on notifications per publish, along with the items to
 * monitor. Each setting is loaded from a child element of the same name. Because this type is not
 * the Variables communication, the list element that owns it does not run in variables mode. That
 * element therefore marks its reload state as Invalid and receives values through subscription
 * notifications rather than periodic reads.
 */
using System;
using System.Xml.Linq;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime
{
    public class OpcUaListElementSubscription : OpcUaListElementCommunication
    {
        /// <summary>
        /// Setters go through SetProperty, as they do for all the settings below.
        /// </summary>
        public int PublishingInterval
        {
            get => _publishingInterval;
            set => SetProperty(value, ref _publishingInterval, nameof(PublishingInterval));
        }

        private int _publishingInterval;

        public byte Priority
        {
            get => _priority;
            set => SetProperty(value, ref _priority, nameof(Priority));
        }

        private byte _priority;

        public uint LifetimeCount
        {
            get => _lifetimeCount;
            set => SetProperty(value, ref _lifetimeCount, nameof(LifetimeCount));
        }

        private uint _lifetimeCount;

        public uint KeepAliveCount
        {
            get => _keepAliveCount;
            set => SetProperty(value, ref _keepAliveCount, nameof(KeepAliveCount));
        }

        private uint _keepAliveCount;

        public uint MaxNotificationsPerPublish
        {
            get => _maxNotificationsPerPublish;
            set => SetProperty(value, ref _maxNotificationsPerPublish, nameof(MaxNotificationsPerPublish));
        }

        private uint _maxNotificationsPerPublish;

        /// <summary>
        /// This fixed type tag tells subscriptions apart from the Variables communication.
        /// </summary>
        public override OpcUaCommunicationType CommunicationType => OpcUaCommunicationType.Subscription;

        public override OpcUaListElementCommunicationItemCollection ItemCollection
        {
            get => _itemCollection;
            set => _itemCollection = value;
        }

        private OpcUaListElementCommunicationItemCollection _itemCollection;

        public OpcUaListElementSubscription()
        {
            // Created up front so ItemCollection is never null before XML is loaded.
            _itemCollection = new OpcUaListElementCommunicationItemCollection();
        }

        public override void LoadDataFromXml(XElement element)
        {
            // The base fields are loaded first, and this loop then reads only the subscription
            // settings.
            base.LoadDataFromXml(element);

            foreach (var e in element.Elements())
            {
                // Names are matched case-sensitively, and unknown children are ignored. A setting
                // whose element is missing keeps its current value, which is 0 on a new instance.
                if (e.Name.LocalName.Equals(nameof(PublishingInterval), StringComparison.InvariantCulture))
                    PublishingInterval = (e?.Value ?? string.Empty).AsInteger(15);
                else if (e.Name.LocalName.Equals(nameof(Priority), StringComparison.InvariantCulture))
                    Priority = (e?.Value ?? string.Empty).AsByte();
                else if (e.Name.LocalName.Equals(nameof(LifetimeCount), StringComparison.InvariantCulture))
                    LifetimeCount = (e?.Value ?? string.Empty).AsUnsignedInteger();
                else if (e.Name.LocalName.Equals(nameof(KeepAliveCount), StringComparison.InvariantCulture))
                    KeepAliveCount = (e?.Value ?? string.Empty).AsUnsignedInteger();
                else if (e.Name.LocalName.Equals(nameof(MaxNotificationsPerPublish), StringComparison.InvariantCulture))
                    MaxNotificationsPerPublish = (e?.Value ?? string.Empty).AsUnsignedInteger();
            }
        }

        public static OpcUaListElementSubscription FromXml(XElement element)
        {
            // The settings are loaded straight into a new instance, with no check of the element's
            // own name.
            var result = new OpcUaListElementSubscription();
            result.LoadDataFromXml(element);
            return result;
        }
    }
}
