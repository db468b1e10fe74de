/*
 * Rockwell variant of the EtherNet/IP connection. It adds a rule rejecting the Omron PLC type, and
 * it provides its own instance for cloning while the base class copies the settings.
 */
using System.ComponentModel;
using Obdenix.Designer.Core;
using Obdenix.Designer.Views.ConnectionManager;
using libplctag;
using Newtonsoft.Json;
using Obdenix.Designer.Json;

namespace Obdenix.Designer.ConnectionManager
{
    [AssociatedDialog(typeof(EditRockwellConnectionInfo))]
    [DisplayName("Rockwell")]
    [DisplayIcon("pb_datasource_rockwell")]
    internal class RockwellConnectionInfo : EthernetIpConnectionInfo
    {
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            // Runs after the base address and slot checks, so an Omron setting adds one more
            // error.
            if (this.PlcType == PlcType.Omron)
            {
                messages.AddError("The Rockwell Datasource does not support PLC Type 'Omron'.");
            }
        }

        /// <summary>
        /// Must return this subtype so the clone keeps the Rockwell dialog and validation.
        /// </summary>
        protected override object CloneOverride()
        {
            return new RockwellConnectionInfo();
        }

        /// <summary>
        /// Clones the properties of this object to another.
        /// </summary>
        /// <param name="clone">Another instance where the properties were copied.</param>
        /// <returns>Clone.</returns>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<RockwellConnectionInfo>(c =>
            {
            }));
        }
    }
}
