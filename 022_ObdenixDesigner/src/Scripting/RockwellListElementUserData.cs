using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    /// <summary>
    /// Userdata wrapper for data sources of type 'Rockwell'
    /// </summary>
    internal class RockwellListElementUserData : EthernetIpListElementUserData<RockwellListElementInfo>
    {
        /// <summary>
        /// Rockwell lists use the generic EthernetIP wrapper.
        /// </summary>
        public RockwellListElementUserData(RockwellListElementInfo value) : base(value)
        {
        }
    }
}
