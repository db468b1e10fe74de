/*
 * Exposes two Lua functions, keytostring and modifiertostring, through MoonSharp's module
 * registration. Each turns a key or modifier value passed from a script into text, and returns an
 * empty string when the argument is missing or wraps some other type.
 */
using Obdenix.Designer.Scripting.Mocks;
using MoonSharp.Interpreter;
using System.Windows;
using ERPConnect;
using Obdenix.Designer.DataModels;
using System.Dynamic;
using Obdenix.Designer.Core;
using Obdenix.Common;

namespace Obdenix.Designer.Scripting
{
    [MoonSharpModule]
    public class ConversionModule
    {
        /// <summary>
        /// Registration hook with nothing extra to set up.
        /// </summary>
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
        }

        [MoonSharpModuleMethod(Name = "keytostring")]
        public static DynValue KeyToString(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            string result = string.Empty;
            if (args.Count > 0)
            {
                // AsType raises a script error naming keytostring when the first argument is not
                // userdata; the wrapped object is then checked for VKeys.
                object vkObj = args.AsType(0, "keytostring", DataType.UserData)?.ToObjectValue();
                if (vkObj is VKeys vk)
                {
                    result = vk.ToString();
                }
            }
            return DynValue.NewString(result);
        }

        [MoonSharpModuleMethod(Name = "modifiertostring")]
        public static DynValue ModifierToString(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            string result = string.Empty;
            if (args.Count > 0)
            {
                object vkObj = args.AsType(0, "modifiertostring", DataType.UserData)?.ToObjectValue();
                if (vkObj is VKeyModifiers vk)
                {
                    result = vk.ToString();
                }
            }
            return DynValue.NewString(result);
        }
    }
}
