/*
 * Describes a named number member for scripts. A read returns the value of the element with the
 * descriptor's name from an IDataElementProvider. A write checks write access, converts the script
 * value to a double, then updates the element or creates it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;

namespace Obdenix.Runtime.Scripting
{
    [PublicAPI]
    public class ObdenixNumberElementDescriptor : ComplexElementDescriptor<ObdenixNumberElement, ObdenixNumberElementUserData>
    {
        public ObdenixNumberElementDescriptor(string name) : base(name)
        {
        }

        public ObdenixNumberElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {

        }

        [SuppressMessage("ReSharper", "UnusedParameter.Global", Justification = "Implementation refers to interface.")]
        public void SetValue(Script script, object obj, DynValue value)
        {
            this.CheckAccess(MemberDescriptorAccess.CanWrite, obj);
            // Numbers and numeric strings convert: "3" becomes 3. For "abc" the cast yields null,
            // so the error names the type String; a null value is reported as "nothing".
            double b = value?.CastToNumber() ?? throw new InvalidOperationException($"Cannot assign {(value == null ? "nothing" : value.Type.ToString())} to the number variable '{Name}'.");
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
                // A missing element is created under this descriptor's name; an existing one is
                // updated in place.
                DataElement elem = p.GetElement(Name);
                if (elem == null)
                    p.AddOrUpdateElement(DataElement.Create(Name, value));
                else
                    elem.SetValue(value);
            });
        }

    }
}
