using MoonSharp.Interpreter;
using Obdenix.Runtime.Scripting;

namespace Obdenix.HUB.RuntimeWrapper.Scripting;

public class RuntimeInterpreter : Interpreter
{
    public RuntimeInterpreter()
    {
        // Both modules are registered in the interpreter's globals on construction, under the
        // obdenixhub and __internal__ namespaces.
        ModuleRegister.RegisterModuleType<Modules.ObdenixHubModule>(Globals);
        ModuleRegister.RegisterModuleType<Modules.InternalModule>(Globals);
    }
}
