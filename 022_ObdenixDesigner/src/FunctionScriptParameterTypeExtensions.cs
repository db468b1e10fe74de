/*
 * Converts a script parameter type to a CLR type or to a script return type, covering String,
 * Number and Boolean; Number maps to double.
 */
using System;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Scripting;

namespace Obdenix.Designer
{
    internal static class FunctionScriptParameterTypeExtensions
    {
        public static Type ToClrType(this FunctionScriptParameterType value)
        {
            switch (value)
            {
                case FunctionScriptParameterType.String: return typeof(string);
                case FunctionScriptParameterType.Number: return typeof(double);
                case FunctionScriptParameterType.Boolean: return typeof(bool);
            }

            // Any other value gives null here and Void from ToReturnType.
            return null;
        }
                
        public static ReturnType ToReturnType(this FunctionScriptParameterType value)
        {
            switch (value)
            {
                case FunctionScriptParameterType.String: return ReturnType.String;
                case FunctionScriptParameterType.Number: return ReturnType.Number;
                case FunctionScriptParameterType.Boolean: return ReturnType.Boolean;
            }

            return ReturnType.Void;
        }
    }
}
