/*
 * Describes one read-only scripting member that resolves, by its own name, to a control supplied
 * by the object being indexed.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;
using System;
using System.Windows;

namespace Obdenix.Runtime.Scripting
{
    internal class ControlDescriptor : HardwiredMemberDescriptor
    {

        public ControlDescriptor(string name, Type type)
            : base(type, name, false, MemberDescriptorAccess.CanRead)
        {
        }

        /// <summary>
        /// obj is cast with as, so a target that is not an IControlProvider reaches RunIfNotNull as
        /// null; otherwise the member's Name is looked up through GetControl.
        /// </summary>
        protected override object GetValueImpl(Script script, object obj)
        {
            return (obj as IControlProvider).RunIfNotNull(p =>
            {
                return p.GetControl(this.Name) ?? null;
            });
        }

        protected override void SetValueImpl(Script script, object obj, object value)
        {
            throw new NotSupportedException("Unable to assign value.");
        }

    }
}
