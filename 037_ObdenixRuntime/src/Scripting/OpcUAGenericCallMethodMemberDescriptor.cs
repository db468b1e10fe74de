/*
 * A method member for Lua whose Invoke ignores all arguments and returns DynValue.Void, so calling
 * it from a script yields no value.
 */
using MoonSharp.Interpreter;


namespace Obdenix.Runtime.Scripting
{
    public class OpcUAGenericCallMethodMemberDescriptor : OptionalParametersMethodMemberDescriptor 
    {
        public OpcUAGenericCallMethodMemberDescriptor(string name) : base(name)
        {
        }

        protected override object Invoke(Script script, object obj, object[] pars, int argscount)
        {
            return DynValue.Void;
        }
    }
}
