/*
 * Tells whether a Type is one of the eleven built-in numeric types.
 */
using System;
using System.Linq;

namespace Obdenix.Runtime;

public static class TypeExtensions
{
	private static readonly Type[] _numericTypes = { typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal) };

	public static bool IsNumericType(this Type value)
	{
		// Nullable forms such as int? are distinct types and return false, as does a null type.
		return value != null && _numericTypes.Contains(value);
	}
}
