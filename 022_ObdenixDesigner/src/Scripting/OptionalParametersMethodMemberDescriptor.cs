/*
 * Builds script method descriptors whose single signature takes the raw execution context and
 * argument list, leaving argument counting and conversion to each subclass's Invoke. The generic
 * subclass adds a Data value, fixed at construction, for the subclass to read.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;
using System.Diagnostics;

namespace Obdenix.Designer.Scripting
{
    internal abstract class OptionalParametersMethodMemberDescriptor<T> : OptionalParametersMethodMemberDescriptor
        where T : class
    {
        public T Data { get; }

        public OptionalParametersMethodMemberDescriptor(string name, T data)
            : base(name)
        {
            this.Data = data;
        }
    }

    [DebuggerDisplay("{Name}")]
    internal abstract class OptionalParametersMethodMemberDescriptor : HardwiredMethodMemberDescriptor
    {
        public OptionalParametersMethodMemberDescriptor(string name)
        {
            name.ThrowIfNullOrWhiteSpace(nameof(name));

            // Declaring exactly these two parameter types gives the method the raw
            // ScriptExecutionContext and CallbackArguments instead of converted script values.
            MoonSharp.Interpreter.Interop.BasicDescriptors.ParameterDescriptor[] parameters =
            [
                new MoonSharp.Interpreter.Interop.BasicDescriptors.ParameterDescriptor("executionContext", typeof(ScriptExecutionContext)),
                new MoonSharp.Interpreter.Interop.BasicDescriptors.ParameterDescriptor("args", typeof(CallbackArguments))
            ];

            Initialize(name, false, parameters, false);
        }
    }
}
