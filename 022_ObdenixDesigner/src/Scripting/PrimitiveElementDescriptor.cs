/*
 * Binds one named data element to a script member of type T. A read fetches the element with the
 * descriptor's name from an IDataElementProvider and returns its Value. A write updates that
 * element, or creates it through DataElementInfo.Create when it is absent. If the target object is
 * not a provider, the as-cast yields null, so reads return null and writes are ignored.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;
using MoonSharp.Interpreter;

namespace Obdenix.Designer.Scripting;

internal class PrimitiveElementDescriptor<T> : HardwiredMemberDescriptor
{
    public PrimitiveElementDescriptor(string name) : this(name, false)
    {
    }

    /// <summary>
    /// A read-only descriptor grants only CanRead; the single-argument constructor passes false, so
    /// its members are also writable.
    /// </summary>
    public PrimitiveElementDescriptor(string name, bool isReadOnly) 
        : base(typeof(T), name, false, isReadOnly ? MemberDescriptorAccess.CanRead : MemberDescriptorAccess.CanRead | MemberDescriptorAccess.CanWrite)
    {
    }

    protected override object GetValueImpl(Script script, object obj)
    {
        var element = (obj as IDataElementProvider)
            ?.RunIfNotNull(p => p.GetElement(Name));
        return element?.Value;
    }

    protected override void SetValueImpl(Script script, object obj, object value)
    {
        (obj as IDataElementProvider)
            ?.RunIfNotNull(p =>
            {
                var element = p.GetElement(Name);
                if (element == null)
                {
                    p.AddOrUpdateElement(DataElementInfo.Create(Name, value));
                }
                else
                {
                    element.Value = value;
                }
            });
    }
}
