/*
 * Attribute that names the block type a class registers under, with optional alternative names.
 * For example, AddToDateBlock uses date_add plus date_add2.
 */
using System;
using Obdenix.Common;

namespace Obdenix.BuildingBlocks;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class TypeNameAttribute : Attribute
{
    public TypeNameAttribute()
    {
    }

    /// <summary>
    /// The primary name must be non-null and pass IsValidTypeName, or construction throws. An empty
    /// alternatives array is stored as null, so readers test AlternativeTypeNames for null rather
    /// than for length zero.
    /// </summary>
    public TypeNameAttribute(string typeName, params string[] alternativeTypeNames)
    {
        typeName.ThrowIfNull(nameof(typeName));
        if (!typeName.IsValidTypeName())
        {
            throw new ArgumentException("Type name is not valid.", nameof(typeName));
        }

        TypeName = typeName;
        AlternativeTypeNames = alternativeTypeNames is { Length: > 0 }
            ? alternativeTypeNames
            : null;
    }

    /// <summary>
    /// Takes the alternative type name from the public constant <paramref name="keyMemberName"/> of <paramref name="keyType"/>.
    /// </summary>
    public TypeNameAttribute(string typeName, Type keyType, string keyMemberName)
        : this(typeName, (string)keyType.GetField(keyMemberName)?.GetValue(null))
    {
    }

    public string TypeName { get; }

    public string[] AlternativeTypeNames { get; }
}
