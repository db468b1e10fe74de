/*
 * Marks a class for scripting; it can be applied more than once and carries no data.
 */
using System;

namespace Obdenix.Runtime.Scripting;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class MoonSharpVisibleMemberAttribute : Attribute
{
    public MoonSharpVisibleMemberAttribute()
    {
    }
}
