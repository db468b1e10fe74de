/*
 * Binds the Mitsubishi list element info type to the generic list-element descriptor and
 * reloadable user-data bases and adds no members of its own; every constructor only forwards its
 * arguments to a base class.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Descriptors;

namespace Obdenix.Designer.Scripting.Descriptors.Mitsubishi
{
    internal class MitsubishiListElementDescriptor : ListElementBaseDescriptor<MitsubishiListElementInfo, MitsubishiListElementUserData>
    {
        public MitsubishiListElementDescriptor(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Passes the read-only flag to the base descriptor, where its effect is defined.
        /// </summary>
        public MitsubishiListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
        }
    }

    internal class MitsubishiListElementUserData : ReloadableListElementUserData<MitsubishiListElementInfo>
    {
        public MitsubishiListElementUserData(MitsubishiListElementInfo value) : base(value)
        {
        }
    }

}
