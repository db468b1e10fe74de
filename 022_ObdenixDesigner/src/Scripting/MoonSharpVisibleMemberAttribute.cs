/*
 * Marker attribute with no data, allowed only on classes and repeatable on the same class.
 */
using System;

namespace Obdenix.Designer.Scripting
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    internal class MoonSharpVisibleMemberAttribute : Attribute
    {
        public MoonSharpVisibleMemberAttribute()
        { }
    }
}
