/*
 * Base classes for script methods that take their arguments raw. Each registers a hardwired method
 * whose only parameters are the execution context and the whole argument list, so subclasses read
 * and check arguments themselves. The generic form also carries a data object given at
 * construction.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;
using System.Diagnostics;

namespace Obdenix.Runtime.Scripting
{
    [PublicAPI]
    public abstract class OptionalParametersMethodMemberDescriptor<T>
        : OptionalParametersMethodMemberDescriptor where T : class
    {
        public T Data { get; }

        public OptionalParametersMethodMemberDescriptor(string name, T data) : base(name)
        {
            Data = data;
        }
    }

    [DebuggerDisplay("{Name}")]
    [PublicAPI]
    public abstract class OptionalParametersMethodMemberDescriptor
        : HardwiredMethodMemberDescriptor
    {
        public OptionalParametersMethodMemberDescriptor(string name)
        {
            // A null or blank name is rejected before registration.
            name.ThrowIfNullOrWhiteSpace("name");
            var parameters = new[]
            {
                new ParameterDescriptor("executionContext", typeof(ScriptExecutionContext)),
                new ParameterDescriptor("args", typeof(CallbackArguments))
            };
            // Registers the method as an instance, non-extension method with the two raw
            // parameters.
            Initialize(name, false, parameters, false);
        }
    }
}
