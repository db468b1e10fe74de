/*
 * Describes a script-callable method that ignores its arguments and returns a fresh
 * BlackHoleUserData, so lookups on the result keep working; the constructor stores 1017 as Data.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;

namespace Obdenix.Designer.Scripting
{
    internal class OpcUACallMethodMemberDescriptor : OptionalParametersMethodMemberDescriptor<object>
    {
        public OpcUACallMethodMemberDescriptor(string name)
            : base(name, 1017)
        {
        }

        protected override object Invoke(Script script, object instance, object?[] parameters, int argCount)
        {
            return UserData.Create(new BlackHoleUserData());
        }
    }
}
