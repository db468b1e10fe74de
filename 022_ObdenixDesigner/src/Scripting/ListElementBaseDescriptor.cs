/*
 * Base for descriptors of list-type data elements, passing the name through to
 * ComplexElementDescriptor. Passing isReadOnly as true throws NotImplementedException, so only
 * writable descriptors can be built.
 */
using System;
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    internal abstract class ListElementBaseDescriptor<TElement, TUserData> : ComplexElementDescriptor<TElement, TUserData>
        where TElement : DataElementInfo where TUserData: DynamicUserData<TElement>
    {
        protected ListElementBaseDescriptor(string name)
            : this (name, false)
        {
        }
        
        protected ListElementBaseDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
            if (isReadOnly)
            {
                throw new NotImplementedException();
            }
        }
    }
}
