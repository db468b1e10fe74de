using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    /// <summary>
    /// Descriptor for EthernetIP data flows with data type information.
    /// </summary>
    /// <typeparam name="TListElement">Type of list (e.g. RockwellListElementInfo)</typeparam>
    internal abstract class EthernetIpListElementDescriptor<TListElement, TUserData> : ListElementBaseDescriptor<TListElement, TUserData>
        where TListElement : EthernetIpListElementInfo
        where TUserData : EthernetIpListElementUserData<TListElement>
    {
        /// <summary>
        /// Descriptors are writable by default.
        /// </summary>
        public EthernetIpListElementDescriptor(string name)
            : this(name, false)
        {
        }

        /// <summary>
        /// Passing true fails in the base constructor.
        /// </summary>
        public EthernetIpListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
        }
    }
}
