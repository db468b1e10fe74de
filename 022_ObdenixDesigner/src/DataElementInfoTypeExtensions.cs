using Obdenix.Designer.DataModels;
using MoonSharp.Interpreter;
using System;
using Obdenix.Designer.Scripting;
namespace Obdenix.Designer
{
    /// <summary>
    /// Provides extension methods for the <see cref="DataElementInfoTypes"/> enumeration.
    /// </summary>
    internal static class DataElementInfoTypeExtensions
    {
        /// <summary>
        /// Converts a given data element info type to a .NET type.
        /// </summary>
        /// <param name="value">The type to convert.</param>
        /// <returns>A .NET type.</returns>
        public static Type ToType(this DataElementInfoTypes value)
        {
            if (value == DataElementInfoTypes.String) return typeof(string);
            if (value == DataElementInfoTypes.Number) return typeof(double);
            if (value == DataElementInfoTypes.Boolean) return typeof(bool);

            // Time and any other non-scalar type are rejected. Callers must only pass String,
            // Number or Boolean.
            throw new NotSupportedException($"Data element type '{value}' cannot be converted into .NET type.");
        }

        /// <summary>
        /// Converts a given data element info type to a script data type.
        /// </summary>
        /// <param name="value">The type to convert.</param>
        /// <returns>A script data type.</returns>
        public static DataType ToDataType(this DataElementInfoTypes value)
        {
            if (value == DataElementInfoTypes.String) return DataType.String;
            if (value == DataElementInfoTypes.Number) return DataType.Number;
            if (value == DataElementInfoTypes.Boolean) return DataType.Boolean;

            // This uses the same three supported types as ToType and fails in the same way for the
            // rest.
            throw new NotSupportedException($"Data element type '{value}' cannot be converted into scripting data type.");
        }

        /// <summary>
        /// Converts a given data element info type to a return type.
        /// </summary>
        /// <param name="value">The type to convert.</param>
        /// <returns>A script return type.</returns>
        public static ReturnType ToReturnType(this DataElementInfoTypes value)
        {
            if (value == DataElementInfoTypes.String) return ReturnType.String;
            if (value == DataElementInfoTypes.Number) return ReturnType.Number;
            if (value == DataElementInfoTypes.Boolean) return ReturnType.Boolean;
            // Unlike the two methods above, an unsupported type does not throw and yields Void.
            return ReturnType.Void;
        }
    }
}
