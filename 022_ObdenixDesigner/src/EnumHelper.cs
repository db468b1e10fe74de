using System;
using System.Linq;
using System.Reflection;

namespace Obdenix.Designer
{
    /// <summary>
    /// Reads the attributes put on enum values, such as the [Display] whose name is the resource
    /// key of the value's text.
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// The attribute of type <typeparamref name="T"/> on the enum value, or null when the
        /// value has none (or is no named member).
        /// </summary>
        public static T GetAttributeOfType<T>(this Enum enumValue) where T : Attribute
        {
            if (enumValue == null)
            {
                return null;
            }

            MemberInfo member = enumValue.GetType().GetMember(enumValue.ToString()).FirstOrDefault();
            return member?.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault();
        }
    }
}
