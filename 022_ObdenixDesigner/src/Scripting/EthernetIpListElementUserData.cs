using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    /// <summary>
    /// Userdata wrapper for data sources of Ethernet-IP protocol
    /// </summary>
    internal abstract class EthernetIpListElementUserData<TListElement> : ListElementBaseUserData<TListElement>
        where TListElement : EthernetIpListElementInfo
    {
        /// <summary>
        /// Adds nothing beyond the list wrapper base.
        /// </summary>
        public EthernetIpListElementUserData(TListElement value) : base(value)
        {
        }
    }
}
