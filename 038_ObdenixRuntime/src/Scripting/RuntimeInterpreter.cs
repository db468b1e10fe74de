/*
 * Builds a MoonSharp interpreter whose global table has five module types registered at
 * construction, so every script it runs can call their functions, such as the obdenix table from
 * SystemModule.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.CoreLib;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Loaders;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Scripting
{
    public class RuntimeInterpreter : Interpreter
    {
        public RuntimeInterpreter()
        {
            ModuleRegister.RegisterModuleType<SystemModule>(Globals);
            ModuleRegister.RegisterModuleType<ScriptTimerModule>(Globals);
            ModuleRegister.RegisterModuleType<ObdenixHubModule>(Globals);
            ModuleRegister.RegisterModuleType<InternalModule>(Globals);
            ModuleRegister.RegisterModuleType<SipModule>(Globals);
        }
    }
}
