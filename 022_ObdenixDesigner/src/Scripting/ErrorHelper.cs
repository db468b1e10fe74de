/*
 * Turns exceptions raised while a Lua script runs into Error records, and inspects the running
 * MoonSharp script to find which functions are on its call stack. The static constructor uses
 * reflection once to fetch the script's private main processor field and that processor's value
 * stack field. GetClrCallStack reads through both fields on every call. IsCalledInTryCatch builds
 * on IsCalledInFunction, which searches the Lua stack trace for a named frame. CreateError sorts
 * an exception by its source so a script can read its Type and Message.
 */
using XQLException = ERPConnect.XQLException;
using ERPConnect.XtractQL;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Debugging;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Obdenix.Designer.Scripting
{
    public static class ErrorHelper
    {
        /// <summary>
        /// Reflection handle for the Script's private main processor field; every call to
        /// GetClrCallStack reads through it.
        /// </summary>
        private static readonly FieldInfo _processorField;

        private static readonly FieldInfo _valueStackField;

        /// <summary>
        /// Both lookups run once per process. If either private field is missing, the
        /// InvalidOperationException makes the type initializer fail, so every later use of
        /// ErrorHelper fails as well.
        /// </summary>
        static ErrorHelper()
        {
            _processorField = typeof(Script).GetField("m_MainProcessor", BindingFlags.Instance | BindingFlags.NonPublic) ??
                              throw new InvalidOperationException("Unable to reference m_MainProcessor field in Script class.");
            // The value stack field is looked up on the declared type of the processor field, not
            // on the runtime type of a processor instance.
            _valueStackField = _processorField.FieldType.GetField("m_ValueStack", BindingFlags.Instance | BindingFlags.NonPublic) ??
                               throw new InvalidOperationException("Unable to reference m_ValueStack field in Processor class.");
        }

        public static string[] GetClrCallStack(ScriptExecutionContext executionContext)
        {
            var stack = new List<string>();
            object? processor = _processorField.GetValue(executionContext.OwnerScript);
            if (processor != null)
            {
                // If the field's value is not an IList<DynValue>, nothing is collected and an
                // empty array is returned.
                var dynValues = _valueStackField.GetValue(processor) as IList<DynValue>;
                if (dynValues != null)
                {
                    // Walks from the last entry to the first, so a value stack of [print, myFunc]
                    // yields ["myFunc", "print"].
                    for (int i = dynValues.Count - 1; i >= 0; i--)
                    {
                        DynValue dynValue = dynValues[i];
                        // Only CLR callbacks with a non-empty name are kept; Lua functions and
                        // plain values on the stack are skipped.
                        if (dynValue.Type == DataType.ClrFunction && dynValue.Callback != null && dynValue.Callback.Name.IsNotNullOrEmpty())
                        {
                            stack.Add(dynValue.Callback.Name);
                        }
                    }
                }
            }

            return stack.ToArray();
        }

        public static bool IsCalledInTryCatch(ScriptExecutionContext executionContext)
        {
            return IsCalledInFunction(executionContext, "trycatch");
        }

        public static bool IsCalledInFunction(ScriptExecutionContext executionContext, string funcName)
        {
            try
            {
                string[] callStack = GetClrCallStack(executionContext);

                // Takes the calling coroutine's trace, skipping one frame and starting at the
                // calling location. Each frame name is then compared to funcName by exact,
                // case-sensitive string equality.
                WatchItem[] lua_stack = executionContext.GetCallingCoroutine().GetStackTrace(1, executionContext.CallingLocation);
                if (lua_stack != null && lua_stack.Length > 0)
                {
                    foreach (WatchItem watch in lua_stack)
                    {
                        if (watch.Name == funcName) return true;
                    }
                }
            }
            catch
            {
                // Failures while inspecting the call stack are ignored.
            }

            return false;
        }

        /// <summary>
        /// Returns a new Error for any exception it can classify. MoonSharp interpreter exceptions
        /// other than ScriptRuntimeException are not converted and leave through the final rethrow.
        /// </summary>
        public static Error? CreateError(Exception e)
        {
            try
            {
                // [Obdenix.Creator6-363] Don't handle MoonSharp's internal exceptions, e.g. DynamicExpressionVisitor is throwing some exceptions for internal use
                if (e is InterpreterException && e is not ScriptRuntimeException)
                    throw e;

                // Unwrap inner exceptions
                if (e is TargetInvocationException && e.InnerException != null)
                    e = e.InnerException;

                // Each wrapper is unwrapped once, TargetInvocationException first, so an
                // AggregateException wrapping a TargetInvocationException ends as
                // "SYS:TargetInvocationException".
                if (e is AggregateException && e.InnerException != null)
                    e = e.InnerException;

                string? message = e.Message;
                string? source = null;
                string? errorCode = null;
                string? stackTrace = e.StackTrace;

                // Handle ERPConnect.XQLException
                if (e is XQLException)
                {
                    // An XQLException whose inner exception is an ABAPProgramException gives Type
                    // "SAP" and a Code of its ABAP exception text. Any other XQLException gives
                    // "XQL" with no code.
                    if (e.InnerException is ERPConnect.ABAPProgramException abapEx)
                    {
                        source = "SAP";
                        errorCode = ((ERPConnect.ERPException)abapEx).ABAPException;
                    }
                    else
                        source = "XQL";
                }
                else if (e is ScriptRuntimeException)
                {
                    source = "LUA";
                }
                else
                {
                    // For example, a NullReferenceException becomes "SYS:NullReferenceException".
                    source = "SYS:" + e.GetType().Name; // System exception, e.g. NullReferenceException
                }

                // Build the custom error object
                return new Error()
                {
                    Message = message,
                    Type = source,
                    Code = errorCode,
                    StackTrace = stackTrace
                };
            }
            catch
            {
                // Avoiding an exception in report error handling code
            }

            // Reached only when the try block threw; at that point e may already be the unwrapped
            // inner exception.
            throw e;
        }
    }
}
