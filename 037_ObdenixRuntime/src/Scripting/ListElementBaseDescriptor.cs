/*
 * Base descriptor for list-valued data elements that scripts can assign. A write targets an
 * IDataElementProvider, creating the named element when it is missing and otherwise handing a
 * userdata object to the element's SetListValue.
 */
using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using Obdenix;

namespace Obdenix.Runtime.Scripting;

public abstract class ListElementBaseDescriptor<TElement, TUserData> : ComplexElementDescriptor<TElement, TUserData>
    where TElement : DataElement
    where TUserData : DynamicUserData<TElement>
{
    protected ListElementBaseDescriptor(string name)
        : this(name, false)
    {
    }

    protected ListElementBaseDescriptor(string name, bool isReadOnly)
        : base(name, isReadOnly)
    {
        // Any read-only instance throws NotImplementedException during construction, so every
        // constructed descriptor accepts writes.
        if (isReadOnly)
        {
            throw new NotImplementedException();
        }
    }

    public void SetValue(Script script, object obj, DynValue value)
    {
        // Only CanRead is checked before the write proceeds.
        MemberDescriptor.CheckAccess(this, MemberDescriptorAccess.CanRead, obj);
        SetValueImpl(script, obj, value);
    }

    protected override void SetValueImpl(Script script, object? obj, object? value)
    {
        (obj as IDataElementProvider).RunIfNotNull(delegate (IDataElementProvider p)
        {
            DataElement? element = p.GetElement(base.Name);
            if (element == null)
            {
                // A missing element is created from the raw value, whatever its type.
                p.AddOrUpdateElement(DataElement.Create(base.Name, value));
            }
            else
            {
                // An existing element changes only when given a DynValue carrying userdata with a
                // non-null Object. Any other value leaves it unchanged.
                if (value is DynValue { UserData: not null } dynValue)
                {
                    if (dynValue.UserData.Object != null)
                    {
                        element.SetListValue(dynValue.UserData.Object);
                    }

                    return;
                }
            }
        });
    }
}
