/*
 * Defines an attribute with no arguments that can be placed only on properties.
 */
using System;

namespace Obdenix.HUB.Data.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class EncryptedAttribute : Attribute
    {
        public EncryptedAttribute()
        {
        }
    }
}
