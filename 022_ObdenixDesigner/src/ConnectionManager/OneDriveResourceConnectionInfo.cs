using System.ComponentModel;
using Newtonsoft.Json;

namespace Obdenix.Designer.ConnectionManager
{
    [DisplayName("OneDrive Resource")]
    public class OneDriveResourceConnectionInfo : CloudResourceConnectionInfo
    {
        public OneDriveResourceConnectionInfo() : base()
        {
        }

        /// <summary>
        /// Clones the properties of this object to another.
        /// </summary>
        /// <param name="clone">Another instance where the properties were copied.</param>
        /// <returns>Clone.</returns>
        protected override object CloneProperties(object clone)
        {
            // Adds no fields of its own; the base classes copy everything.
            return base.CloneProperties(clone.As<OneDriveResourceConnectionInfo>(c =>
            {
            }));
        }

        protected override object CloneOverride()
        {
            // Must return this concrete type so the clone keeps the right type for Equals and for
            // reloading.
            return new OneDriveResourceConnectionInfo();
        }
    }
}
