/*
 * Links a mapping name to an edge device. It keeps three derived, non-serialized values in step
 * with that device: its edge id, a display name and a cloud connection state. Assigning Device
 * moves the PropertyChanged subscription from the old device to the new one and recomputes all
 * three values; later changes on the device recompute only the affected ones. Cloning copies the
 * name and a cloned device, which rebuilds the derived values through the Device setter.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Edge;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.DataModels.Data.PBEdge
{
    public class ObdenixEdgeMappingInfoObject : InfoObject
    {
        /// <summary>
        /// Disabled covers no device, cloud connection switched off, and Edge1 devices; Valid and
        /// Invalid come from the certificate check.
        /// </summary>
        public enum EdgeCloudConnectionState
        {
            Valid,
            Invalid,
            Disabled
        }

        private string _name;
        private ObdenixEdgeDevice _device;
        private string _edgeId;
        private string _deviceName;
        private EdgeCloudConnectionState _cloudConnectionState;

        public string Name
        {
            get { return _name; }
            set { SetProperty(value, ref _name, nameof(Name)); }
        }

        public ObdenixEdgeDevice Device
        {
            get { return _device; }
            set
            {
                // Unsubscribing first stops a replaced device from updating this mapping
                // afterwards.
                if (_device != null)
                {
                    _device.PropertyChanged -= OnDevicePropertyChanged;
                }

                SetProperty(value, ref _device, nameof(Device));

                if (_device != null)
                {
                    _device.PropertyChanged += OnDevicePropertyChanged;
                }

                // A null device yields an empty EdgeId, the select-later display name and a
                // Disabled cloud state.
                EdgeId = _device?.EdgeId ?? string.Empty;
                SetDeviceName(_device);
                LoadCloudInformation();
            }
        }

        /// <summary>
        /// Derived from Device, so it is excluded from JSON; the private setter leaves
        /// recomputation to this class.
        /// </summary>
        [JsonIgnore]
        public string EdgeId
        {
            get { return _edgeId; }
            private set { SetProperty(value, ref _edgeId, nameof(EdgeId)); }
        }
        
        [JsonIgnore]
        public string DeviceName
        {
            get { return _deviceName; }
            private set { SetProperty(value, ref _deviceName, nameof(DeviceName)); }
        }

        /// <summary>
        /// Not serialized; LoadCloudInformation sets it again whenever the device or its cloud
        /// setting changes.
        /// </summary>
        [JsonIgnore]
        public EdgeCloudConnectionState CloudConnectionState
        {
            get => _cloudConnectionState;
            set => SetProperty(value, ref _cloudConnectionState, nameof(CloudConnectionState));
        }

        /// <summary>
        /// Runs the same path as the internal constructor, so even an empty mapping passes through
        /// the Device setter and starts with the select-later name and a Disabled state.
        /// </summary>
        public ObdenixEdgeMappingInfoObject() : this(string.Empty, null)
        {
        }

        internal ObdenixEdgeMappingInfoObject(string name, ObdenixEdgeDevice device)
        {
            Name = name;
            Device = device;
        }

        /// <summary>
        /// Only EdgeId, Name and CloudConnectionEnabled changes are handled. An EdgeId change also
        /// refreshes DeviceName because the id appears in it.
        /// </summary>
        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(Device.EdgeId):
                    EdgeId = Device?.EdgeId ?? string.Empty;
                    SetDeviceName(Device);
                    break;
                case nameof(Device.Name):
                    SetDeviceName(Device);
                    break;
                case nameof(Device.CloudConnectionEnabled):
                    LoadCloudInformation();
                    break;
            }
        }

        private void SetDeviceName(ObdenixEdgeDevice device)
        {
            if (device == null)
            {
                DeviceName = ResourcesHelper.GetValue("ObdenixEdgeMappingInfoObject_SelectLater");
            }
            else if (device.Port.HasValue)
            {
                DeviceName = device.GetSimulatedName();
            }
            else
            {
                DeviceName = string.IsNullOrEmpty(device.EdgeId) ? device.Name : $"{device.Name} ({device.EdgeId})";
            }
        }

        public void LoadCloudInformation()
        {
            // The property pattern matches a null device as well as one whose
            // CloudConnectionEnabled is false.
            if (Device is not { CloudConnectionEnabled: true })
            {
                CloudConnectionState = EdgeCloudConnectionState.Disabled;
            }
            else if (Device.EdgeType == ObdenixEdgeType.Edge1)
            {
                CloudConnectionState = EdgeCloudConnectionState.Disabled;
            }
            else
            {
                if (!String.IsNullOrEmpty(Device.EdgeId))
                {
                    CloudConnectionState = EdgeCloudConnectionState.Invalid;
                }
                // The certificate loaded for the device's edge id is disposed after the check, and
                // the state ends as Valid only when EdgeHelper accepts it.
                using (X509Certificate2 certificate = AppdataHelper.LoadObdenixEdgeDataCertificate(Device.EdgeId))
                {
                    if (EdgeHelper.ValidateEdgeDataSigningCertificate(certificate))
                    {
                        CloudConnectionState = EdgeCloudConnectionState.Valid;
                    }
                    else
                    {
                        CloudConnectionState = EdgeCloudConnectionState.Invalid;
                    }
                }
            }
        }

        protected override object CloneOverride()
        {
            return new ObdenixEdgeMappingInfoObject();
        }

        /// <summary>
        /// Base copying runs first on the same clone. Assigning Device on the clone then subscribes
        /// and recomputes EdgeId, DeviceName and CloudConnectionState, so these are not copied
        /// directly.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            base.CloneProperties(clone);
            return ((ObdenixEdgeMappingInfoObject) clone).As<ObdenixEdgeMappingInfoObject>(
                c =>
                {
                    c.Name = Name;
                    // The device is cloned, so the copy subscribes to its own device and edits to
                    // it stay separate from the original.
                    c.Device = Device?.Clone() as ObdenixEdgeDevice;
                });
        }

        /// <summary>
        /// An empty name adds its error only if the same message is not already present, so several
        /// empty-named mappings validated into one collection report it once. An invalid name is
        /// reported for each mapping, with the name quoted.
        /// </summary>
        public override void Validate(ValidationResultCollection messages)
        {
            if (string.IsNullOrEmpty(Name))
            {
                if (!messages.Errors.Any(e =>
                        e.Message.Equals(ResourcesHelper.GetValue(
                            "ObdenixEdgeMappingInfoObject_MappingNamesMustNotBeEmpty"))))
                {
                    messages.AddError(ResourcesHelper.GetValue(
                        "ObdenixEdgeMappingInfoObject_MappingNamesMustNotBeEmpty"));
                }
            }
            else if (!NameHelper.IsValidIdentifierName(Name))
            {
                messages.AddError(
                    $"'{Name}': {ResourcesHelper.GetValue("_General_TheNameIsInvalid_PleaseStartWithALetter_AvoidSpace")}");
            }
        }

        /// <summary>
        /// Without a device only the element and its Name attribute are written; the device writes
        /// its own child XML.
        /// </summary>
        public void ToXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("ObdenixEdgeMappingInfoObject");
            writer.WriteAttributeString("Name", Name);
            Device?.ToXml(writer);
            writer.WriteEndElement();
        }
    }
}
