using System;
using System.Reflection;

namespace Obdenix.Designer.Helpers;

internal static class TypeHelper
{
  /// <summary>
  /// Returns a constructor matching the given parameter types (if any).
  /// </summary>
  public static ConstructorInfo? GetConstructor<T>(params Type[] parameterTypes)
    where T : class
  {
    return typeof(T).GetConstructor(parameterTypes);
  }

  /// <summary>
  /// Tries to create an instance of the given type using the given parameters and returns it.
  /// </summary>
  public static T? CreateInstance<T>(Type[] parameterTypes, object[] parameters)
    where T : class
  {
    // Fewer than two parameters is rejected, so this cannot call parameterless or single-argument
    // constructors.
    if (parameterTypes == null || parameterTypes.Length < 2 || parameters == null || parameters.Length < 2)
      throw new ArgumentException("At least two constructor parameters must be defined.");

    if (parameterTypes.Length != parameters.Length)
      throw new ArgumentException("The length of the parameter types and the length of the passed parameters are not the same.");

    // Returns null when no public constructor matches the given types exactly.
    return GetConstructor<T>(parameterTypes)?.Invoke(parameters) as T;
  }

}
