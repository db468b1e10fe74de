/*
 * Property-only attribute with an optional converter type and title, both null when not given.
 */
using System;

namespace Obdenix.Designer.Core
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ProjectColorAttribute : Attribute
    {
        public Type ConvertorType { get; }

        public string Title { get; }

        public ProjectColorAttribute(Type convertorType = null, string title = null)
        {
            ConvertorType = convertorType;
            Title = title;
        }
    }
}
