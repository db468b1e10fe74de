/*
 * Describes a named string member for scripts. A read returns the value of the element with the
 * descriptor's name from an IDataElementProvider. A write checks write access, converts the script
 * value to a string, then updates the element or creates it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;

namespace Obdenix.Runtime.Scripting
{
    [PublicAPI]
    public class ObdenixStringElementDescriptor : ComplexElementDescriptor<ObdenixStringElement, ObdenixStringElementUserData>
    {
        public ObdenixStringElementDescriptor(string name) : base(name)
        {
        }

        public ObdenixStringElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {

        }

        [SuppressMessage("ReSharper", "UnusedParameter.Global", Justification = "Implementation refers to interface.")]
        public void SetValue(Script script, object obj, DynValue value)
        {
            this.CheckAccess(MemberDescriptorAccess.CanWrite, obj);
            // Strings pass and numbers become their text; other types cast to null, so the error
            // names their type, and a null value is reported as "nothing".
            string s = value?.CastToString() ?? throw new InvalidOperationException($"Cannot assign {(value == null ? "nothing" : value.Type.ToString())} to the string variable '{Name}'.");
            SetValueImpl(script, obj, s);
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
