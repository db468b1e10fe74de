/*
 * Adapts a MoonSharp closure to a WPF ICommand: it can execute whenever a closure is held, and
 * Execute runs that closure through ScriptHelper.EvalFuncAsync.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MoonSharp.Interpreter;

namespace Obdenix.Runtime.Scripting
{
    internal class ClosureCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public MoonSharp.Interpreter.Closure Closure { get; }

        public ClosureCommand(MoonSharp.Interpreter.Closure closure)
        {
            Closure = closure;
        }

        public bool CanExecute(object parameter)
        {
            return Closure != null;
        }

        public async void Execute(object parameter)
        {
           // The command parameter is not passed on to EvalFuncAsync.
           await ScriptHelper.EvalFuncAsync(Closure).ConfigureAwait(false);
        }
    }
}
