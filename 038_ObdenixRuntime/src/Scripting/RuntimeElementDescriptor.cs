/*
 * Binds runtime elements to RuntimeElementUserData under a script name. Only the writable form can
 * be constructed.
 */
using Obdenix.Runtime;
using System;

namespace Obdenix.Runtime.Scripting
{
    internal class RuntimeElementDescriptor : ComplexElementDescriptor<Runtime.RuntimeElement, RuntimeElementUserData>
    {
        public RuntimeElementDescriptor(string name)
            : this(name, false)
        {
        }

        public RuntimeElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
            // The read-only form is not supported and throws at construction.
            if (isReadOnly)
                throw new NotImplementedException();
        }
    }
}
