/*
 * Defines a user-name/password pair with a completeness check, and an abstract device base that
 * holds a name, cloud id, IP address and hub-sync flag. Each device property writes through
 * SetProperty. CloneProperties fills the clone's strings and passes the clone on to the base
 * implementation. Equality compares names only, while the hash code mixes name, IP address and
 * cloud id.
 */
using System;
using System.Diagnostics;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Core
{
    [DebuggerDisplay("{UserName}")]
    internal class DeviceCredential
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public DeviceCredential() { }

        public DeviceCredential(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        /// <summary>
        /// Returns true only when both the user name and the password pass the IsNullOrWhiteSpace
        /// extension check; the user name is tested first.
        /// </summary>
        public bool Validate()
        {
            if (UserName.IsNullOrWhiteSpace()) return false;

            if (Password.IsNullOrWhiteSpace()) return false;

            return true;
        }
    }

    public abstract class IoTDevice : InfoObject, IEquatable<IoTDevice>
    {
        private string _name;

        private string _cloudId;

        private string _ipAddress;

        private bool _isHubSynchronized;

        public string Name
        {
            get => _name;
            set => SetProperty(value, ref _name);
        }

        public virtual string CloudId
        {
            get => _cloudId;
            set => SetProperty(value, ref _cloudId);
        }

        public string IPAddress
        {
            get => _ipAddress;
            set => SetProperty(value, ref _ipAddress);
        }

        public bool IsHubSynchronized
        {
            get => _isHubSynchronized;
            set => SetProperty(value, ref _isHubSynchronized);
        }

        /// <summary>
        /// Chains to the flag constructor, so a device built without arguments starts as not
        /// hub-synchronized.
        /// </summary>
        public IoTDevice() : this(false) {}

        public IoTDevice(bool isHubSynchronized)
        {
            IsHubSynchronized = isHubSynchronized;
        }

        protected override object CloneProperties(object clone)
        {
            var iotDevice = base.CloneProperties(clone.As<IoTDevice>(c =>
            {
                c.Name = (string)Name.Clone();
                c.IPAddress = (string)IPAddress.Clone();
                // CloudId is cloned through ?., so a null cloud id stays null on the copy.
                c.CloudId = (string)CloudId?.Clone();
            }));

            return iotDevice;
        }

        public bool Equals(IoTDevice other)
        {
            if (other == null) return false;

            if (ReferenceEquals(this, other)) return true;

            return _name == other._name;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            if (ReferenceEquals(this, obj)) return true;

            // Requires the exact same runtime type, so two different subclasses with the same name
            // are unequal here, even though Equals(IoTDevice) alone would call them equal.
            if (obj.GetType() != GetType()) return false;

            return Equals((IoTDevice)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = _name?.GetHashCode() ?? 0;

                // Example: a name hash h becomes h*397 XOR the IP hash, then is XORed with the
                // cloud id hash. A null field adds 0, and unchecked lets the multiply wrap instead
                // of throwing.
                hashCode = (hashCode * 397) ^ (_ipAddress?.GetHashCode() ?? 0);
                hashCode = hashCode ^ (_cloudId?.GetHashCode() ?? 0);

                return hashCode;
            }
        }
    }

}
