/*
 * A MoonSharp registration policy that lets every type register automatically and, at
 * registration, replaces the standard descriptors with lowercase variants.
 */
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Interop.RegistrationPolicies;
using System;

namespace Obdenix.Runtime.Scripting
{
    public class ScriptRegistrationPolicy : IRegistrationPolicy
    {
        public IUserDataDescriptor HandleRegistration(IUserDataDescriptor newDescriptor, IUserDataDescriptor oldDescriptor)
        {
            if (newDescriptor == null)
                return null;

            // Select descriptor
            var descriptor = oldDescriptor ?? newDescriptor;

            // A descriptor already registered for the type wins over the new one. Standard
            // descriptors pass an access check and then go through the factory on
            // RuntimeApplication when it is set, otherwise through a
            // LowercaseDispatchingUserDataDescriptor.
            if (descriptor is StandardUserDataDescriptor dispatching)
            {
                RuntimeApplication.Current.CheckAccess(false, RA.ScriptingDescriptors);

                return RuntimeApplication.Current.CreateLowercaseDispatchingUserDataDescriptorFunc?.Invoke(dispatching) ?? new LowercaseDispatchingUserDataDescriptor(dispatching);
            }

            if (descriptor is StandardEnumUserDataDescriptor enumerator)
                return new LowercaseStandardEnumUserDataDescriptor(enumerator);

            return descriptor;
        }

        public bool AllowTypeAutoRegistration(Type type)
        {
            return true;
        }
    }
}
