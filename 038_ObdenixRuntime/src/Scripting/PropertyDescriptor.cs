/*
 * Describes a read-only string member for MoonSharp. The member always returns the value captured
 * when the descriptor was built.
 */
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter;

namespace Obdenix.Runtime.Scripting
{
    internal class PropertyDescriptor : HardwiredMemberDescriptor
    {
        protected string Value { get; set; }


        public PropertyDescriptor(string name, string value)
            : base(typeof(string), name, false, MemberDescriptorAccess.CanRead)
        {
            Value = value;
        }

        protected override object GetValueImpl(Script script, object obj)
        {
            return Value;
        }
    }
}
