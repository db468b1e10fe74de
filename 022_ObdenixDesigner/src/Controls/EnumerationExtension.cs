using System;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using Obdenix.Designer.Core;
namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Markup extension that turns an enum type into an array of EnumerationMember items for pick
    /// lists, leaving out fields marked as ignored.
    /// </summary>
    internal class EnumerationExtension : MarkupExtension
    {
        private Type _enumType;

        public Type EnumType
        {
            get => _enumType;
            // Accepts a nullable enum type and checks its underlying type, but stores the type as
            // given. A non-enum type throws ArgumentException.
            private set
            {
                if (_enumType != value)
                {
                    var enumType = Nullable.GetUnderlyingType(value) ?? value;
                    if (!enumType.IsEnum)
                    {
                        throw new ArgumentException(@"Type must be an Enum type.");
                    }

                    _enumType = value;
                }
            }
        }

        public EnumerationExtension(Type enumType)
        {
            EnumType = enumType.GetOrThrowIfNull(nameof(enumType));
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // GetValues yields one entry per defined value, so two names sharing a value produce
            // two entries that both resolve to the first name.
            return Enum.GetValues(EnumType).Cast<object>().Select(enumValue => new {enumValue, field = EnumType.GetField(enumValue.ToString())})
                .Select(a => new {a.field, a.enumValue, ignoreAttr = a.field.GetCustomAttributes(typeof(IgnoreForMarkupEnumerationAttribute), false).Cast<IgnoreForMarkupEnumerationAttribute>().FirstOrDefault()})
                .Where(a => a.ignoreAttr?.IsIgnored != true)
                .Select(a => new EnumerationMember {Value = a.enumValue, Description = GetDescription(a.enumValue)}).ToArray();
        }

        /// <summary>
        /// Falls back to the value's name when the field has no DescriptionAttribute.
        /// </summary>
        private string GetDescription(object enumValue)
        {
            if (EnumType.GetField(enumValue.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false).FirstOrDefault() is System.ComponentModel.DescriptionAttribute attribute)
            {
                return attribute.Description;
            }
            return enumValue.ToString();
        }
    }
}
