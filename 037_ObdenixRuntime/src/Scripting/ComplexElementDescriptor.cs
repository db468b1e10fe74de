/*
 * Binds a named Lua member to a data element of type TElement. Reads look the element up by name
 * on the owning object and wrap it in a fresh TUserData. Writes store a renamed copy of the
 * assigned user data's element back on that object.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;
using System;

namespace Obdenix.Runtime.Scripting
{
    public abstract class ComplexElementDescriptor<TElement, TUserData> : HardwiredMemberDescriptor where TElement : DataElement where TUserData : DynamicUserData<TElement> 
    {
        protected TUserData UserData { get; set; }

        public ComplexElementDescriptor(string name) : this(name, false)
        {
        }

        /// <summary>
        /// isReadOnly drops CanWrite from the access flags.
        /// </summary>
        public ComplexElementDescriptor(string name, bool isReadOnly) 
            : base(typeof(TUserData), name, false, isReadOnly ? MemberDescriptorAccess.CanRead : MemberDescriptorAccess.CanRead | MemberDescriptorAccess.CanWrite)
        {
        }

        protected override object GetValueImpl(Script script, object obj)
        {
            // Activator passes the element as the only constructor argument, so TUserData needs a
            // matching public constructor. Null, which is nil in Lua, comes back when obj is no
            // provider or the element is missing or of another type.
            if (obj is IDataElementProvider provider && provider.GetElement(Name) is TElement element)
            {
                // A new user data object is created for each read, so a value read earlier
                // keeps pointing to its own element.
                TUserData userData = (TUserData)Activator.CreateInstance(typeof(TUserData), element)!;
                userData.Parent = obj as DynamicUserData;
                UserData = userData;

                return userData;
            }

            return null;
        }

        protected override void SetValueImpl(Script script, object obj, object value)
        {
            if (value == null)
            {
                throw new ScriptRuntimeException("Nil value is not valid for data element '" + Name + "'.");
            }

            // Requires an exact type match, so subclasses of TUserData are rejected too.
            if (value.GetType() != typeof(TUserData))
            {
                throw new ScriptRuntimeException("Type of value is not valid for data element '" + Name + "'.");
            }

            (obj as IDataElementProvider).RunIfNotNull(p =>
            {
                // The copy is renamed to this member's name, so it is filed here and is not shared
                // with the element it came from.
                TElement element = (TElement)((TUserData)value).Value.Copy();
                element.Name = Name;
                p.AddOrUpdateElement(element);
            });
        }


    }
}
