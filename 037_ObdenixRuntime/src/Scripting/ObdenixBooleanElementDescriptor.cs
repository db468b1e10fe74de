/*
 * Describes a named boolean member for scripts. A read looks the element up by the descriptor's
 * name on an IDataElementProvider and returns its value. A write checks write access, casts the
 * script value to bool, then updates the element or creates it.
 */
using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using System.Diagnostics.CodeAnalysis;

namespace Obdenix.Runtime.Scripting
{
    [PublicAPI]
    public class ObdenixBooleanElementDescriptor : ComplexElementDescriptor<ObdenixBooleanElement, ObdenixBooleanElementUserData>
    {
        public ObdenixBooleanElementDescriptor(string name) : base(name)
        {
        }

        public ObdenixBooleanElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {

        }

        [SuppressMessage("ReSharper", "UnusedParameter.Global", Justification = "Implementation refers to interface.")]
        public void SetValue(Script script, object obj, DynValue value)
        {
            // Access is checked before the value is inspected, so a read-only member fails even on
            // a null value.
            this.CheckAccess(MemberDescriptorAccess.CanWrite, obj);
            if (value == null)
                throw new InvalidOperationException("Cannot assign nothing to the boolean variable '" + Name + "'.");

            // Under Lua truthiness, nil and false become false and any other value becomes true.
            var b = value.CastToBool();
            SetValueImpl(script, obj, b);
        }

        protected override object GetValueImpl(Script script, object obj)
        {
            return (obj as IDataElementProvider).RunIfNotNull((p) => p.GetElement(Name))?.Value;
        }

        protected override void SetValueImpl(Script script, object obj, object value)
        {
            (obj as IDataElementProvider).RunIfNotNull((p) =>
            {
                DataElement elem = p.GetElement(Name);
                // A missing element is created under this descriptor's name; an existing one is
                // updated in place.
                if (elem == null)
                    p.AddOrUpdateElement(DataElement.Create(Name, value));
                else
                    elem.SetValue(value);
            });
        }
    }
}
