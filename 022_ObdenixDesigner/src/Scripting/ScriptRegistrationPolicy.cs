/*
 * Decides which descriptor MoonSharp keeps when a CLR type is registered for scripts. Standard
 * object and enum descriptors are replaced with lowercase-dispatching wrappers, and every type may
 * be registered automatically.
 */
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.RegistrationPolicies;
using System;

namespace Obdenix.Designer.Scripting
{
    /// <summary>
    /// Registration policy that wraps standard object and enum descriptors into lowercase dispatching descriptors.
    /// </summary>
    internal class ScriptRegistrationPolicy : IRegistrationPolicy
    {
        public IUserDataDescriptor HandleRegistration(IUserDataDescriptor newDescriptor, IUserDataDescriptor oldDescriptor)
        {
            if (newDescriptor == null)
                return null;

            // A previously stored descriptor is reused rather than replaced by the new one;
            // descriptors of other kinds pass through unwrapped.
            var toUse = oldDescriptor ?? newDescriptor;

            if (toUse is StandardUserDataDescriptor legacyObjDesc)
                return new LowercaseDispatchingUserDataDescriptor(legacyObjDesc);
            else if (toUse is StandardEnumUserDataDescriptor legacyEnumDesc)
                return new LowercaseStandardEnumUserDataDescriptor(legacyEnumDesc);
            else
                return toUse;
        }

        public bool AllowTypeAutoRegistration(Type type)
        {
            // Lets types never registered explicitly, such as an argument passed through
            // UserData.Create, be registered on first use.
            return true;
        }
    }
}
