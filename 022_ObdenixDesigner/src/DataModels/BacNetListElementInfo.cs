/*
 * Holds the settings of a BACnet list element: port, IP address, device id, subscription type and
 * the selected object references. It also keeps a cached tree of nodes, whose setter does not go
 * through SetProperty. The class supports cloning, and its CopyTo writes this element's state into
 * an existing instance using a reload state supplied by the caller. XML output stores the selected
 * references as JSON.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Obdenix.Designer.Core.DataClients.BacNet.TreeViewDemo;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels {
    [DisplayIcon("pb_datasource_bacnet")]
    internal class BacNetListElementInfo : ReloadableListElementInfo {
        #region Field

        private int _port;
        private string _ipAddress;
        private UInt32 _deviceId;
        private BacNetSubscriptionType _subscriptionType;
        /// <summary>
        /// Starts as an empty collection. Its setter bypasses SetProperty, so replacing it is a
        /// plain field assignment.
        /// </summary>
        private ObservableCollection<TreeViewBacNetObjectNode> _bacNetTreeCache = new ObservableCollection<TreeViewBacNetObjectNode>();
        /// <summary>
        /// Starts as null; both CloneProperties and the JSON writer accept null here.
        /// </summary>
        private List<BacNetObjectReference> _selectedProperties;

        #endregion

        #region Property

        public int Port {
            get => _port;
            set => SetProperty(value, ref _port, nameof(Port));
        }

        public string IpAddress {
            get => _ipAddress;
            set => SetProperty(value, ref _ipAddress, nameof(IpAddress));
        }

        public UInt32 DeviceId {
            get => _deviceId;
            set => SetProperty(value, ref _deviceId, nameof(DeviceId));
        }

        public BacNetSubscriptionType SubscriptionType {
            get => _subscriptionType;
            set => SetProperty(value, ref _subscriptionType, nameof(SubscriptionType));
        }

        public List<BacNetObjectReference> SelectedProperties {
            get => _selectedProperties;
            set => SetProperty(value, ref _selectedProperties, nameof(SelectedProperties));
        }
        
        public ObservableCollection<TreeViewBacNetObjectNode> BacNetTreeCache {
            get => _bacNetTreeCache;
            set => _bacNetTreeCache = value;
        }
        #endregion

        #region Constructor

        public BacNetListElementInfo() : this(null) {
        }

        /// <summary>
        /// Sets only the licenses; this constructor adds no columns and no other defaults.
        /// </summary>
        public BacNetListElementInfo(string name) : base(name) {
            this.Licenses = new[] { License.Enterprise, License.Community };
        }

        #endregion

        #region InfoObject Members

        protected override object CloneOverride() {
            return new BacNetListElementInfo();
        }

        protected override object CloneProperties(object clone) {
            return base.CloneProperties(clone.As<BacNetListElementInfo>(c => {
                c.Port = Port;
                c.IpAddress = IpAddress;
                c.DeviceId = DeviceId;
                c.SubscriptionType = SubscriptionType;
                // The clone gets a new list holding the same elements, so adding or removing
                // entries on one side leaves the other list unchanged; a null list stays null.
                c.SelectedProperties = SelectedProperties != null ? new List<BacNetObjectReference>(SelectedProperties) : null;
                // The clone always gets a non-null collection: a new one holding the same nodes,
                // or an empty one when the source collection is null.
                c.BacNetTreeCache = BacNetTreeCache != null ? new ObservableCollection<TreeViewBacNetObjectNode>(BacNetTreeCache) : new ObservableCollection<TreeViewBacNetObjectNode>();
            }));
        }
        /// <summary>
        /// Copies this element's state onto an existing target instead of creating a new one; a
        /// null target is ignored. Columns and Items are cleared before the source entries are
        /// added, so the target ends up with exactly the source entries rather than a merge. The
        /// reload state comes from the caller, not from this element.
        /// </summary>
        public void CopyTo(BacNetListElementInfo target, Common.DataReload.ReloadState reloadState) {
            if (target == null) {
                return;
            }

            target.Name = Name;
            target.Columns.Clear();
            target.Columns.AddRange(Columns);
            target.Port = Port;
            target.IpAddress = IpAddress;
            target.DeviceId = DeviceId;
            target.SubscriptionType = SubscriptionType;
            target.Items.Clear();
            target.Items.AddRange(Items);
            target.Value = Value;
            target.ReloadState = reloadState;
            target.ReloadInterval = ReloadInterval;
            target.IsEnabled = IsEnabled;
            // The tree cache is assigned, not copied, so source and target refer to the same
            // collection afterwards.
            target.BacNetTreeCache = BacNetTreeCache;
        }

        protected override void WriteXmlElements(XmlTextWriter writer) {
            // Base elements are written first, then the BACnet settings.
            base.WriteXmlElements(writer);

            writer.WriteElementString("Port", Port.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("IpAddress", IpAddress);
            writer.WriteElementString("DeviceId", DeviceId.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("SubscriptionType", SubscriptionType.ToString());
            // The selected references are stored as JSON text inside the element; a null list
            // serializes as the text null.
            writer.WriteElementString("SelectedProperties", Newtonsoft.Json.JsonConvert.SerializeObject(SelectedProperties));

        }

        #endregion

    }
}
