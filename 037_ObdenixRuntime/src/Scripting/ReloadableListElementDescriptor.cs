using System;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.RegistrationPolicies;
using MoonSharp.Interpreter.Interop.StandardDescriptors;
using MoonSharp.Interpreter;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Type descriptor for <see cref="ReloadableListElement"/> references.
    /// </summary>
    public class ReloadableListElementDescriptor : ListElementBaseDescriptor<ReloadableListElement, ReloadableListElementUserData>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReloadableListElementDescriptor" /> class.
        /// </summary>
        /// <param name="name">
        /// The name of the type.
        /// </param>
        public ReloadableListElementDescriptor(string name) : this(name, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReloadableListElementDescriptor" /> class.
        /// </summary>
        /// <param name="name">
        /// The name of the type.
        /// </param>
        /// <param name="isReadOnly">
        /// Indicates whether this instance is read-only.
        /// </param>
        public ReloadableListElementDescriptor(string name, bool isReadOnly) : base(name, isReadOnly)
        {
        }
    }
}
