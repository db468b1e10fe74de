/*
 * Reports whether a Type is one of eleven built-in integral or floating-point types, decimal
 * included; char, nullable forms such as int? and all other types give false.
 */
using System;

namespace Obdenix.HUB.Common.Extensions;

public static class TypeExtensions
{
    public static bool IsNumericType(this System.Type type)
    {
        return type == typeof(byte)
               || type == typeof(sbyte)
               || type == typeof(short)
               || type == typeof(ushort)
               || type == typeof(int)
               || type == typeof(uint)
               || type == typeof(long)
               || type == typeof(ulong)
               || type == typeof(float)
               || type == typeof(double)
               || type == typeof(decimal);
    }
}
