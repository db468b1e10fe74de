/*
 * Turns an enum type, or a nullable enum type, into an array of value and display-name pairs for
 * XAML. The constructor validates the type. ProvideValue lists the enum's values, drops those
 * named in the comma-separated Excluded string, and asks GetFieldDisplayName for each label. The
 * label comes from a FieldDisplayNameAttribute resource key or display name, then from a
 * LocalizedDescriptionAttribute description, and otherwise from the field name.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using Obdenix.Localization;

namespace Obdenix.Designer.Extensions
{
    public class EnumerationFieldDisplayNameExtension : MarkupExtension
    {
        private Type _enumType;
        
        public EnumerationFieldDisplayNameExtension(Type enumType)
        {
            EnumType = enumType ?? throw new ArgumentNullException(nameof(enumType));
        }

        private Type EnumType
        {
            get => _enumType;
            set
            {
                if (_enumType == value)
                    return;

                // Nullable types are accepted by checking the underlying type, so typeof(Color?)
                // passes the enum check just like typeof(Color).
                var enumType = Nullable.GetUnderlyingType(value) ?? value;

                if (enumType.IsEnum == false)
                    throw new ArgumentException("Type must be an Enum.");

                // The type is stored exactly as passed, so a nullable wrapper is kept here and
                // ActualEnumType unwraps it wherever reflection needs the enum itself.
                _enumType = value;
            }
        }

        private Type ActualEnumType => Nullable.GetUnderlyingType(EnumType) ?? EnumType;

        public string Excluded { get; set; }

        private class EnumerationMember
        {
            public string FieldDisplayName { get; set; }

            public object Value { get; set; }
        }

        /// <summary>
        /// Returns all fields of the enum that are not excluded, each with a display name.
        /// The display name is taken from the field's `FieldDisplayNameAttribute` (resource key or display name) if set.
        /// Otherwise, if the field has a `LocalizedDescriptionAttribute` with a description, that description is used.
        /// Otherwise, the name of the field is used.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var enumValues = Enum.GetValues(ActualEnumType).Cast<object>();

            if (!string.IsNullOrWhiteSpace(Excluded))
            {
                // Names are trimmed and compared ignoring case, so Excluded = "red, Blue" removes
                // Red and Blue, and the empty entries from doubled commas are skipped.
                var excludedValues = Excluded.Split([','], 
                    StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).ToHashSet(StringComparer.InvariantCultureIgnoreCase);
                    
                // Matching uses the value's name from ToString, so an excluded name that is not a
                // member of the enum simply removes nothing.
                enumValues = enumValues.Where(ev => !excludedValues.Contains(ev.ToString()));
            }
         
            // ToArray runs the deferred filter and the display-name lookups once, when the markup
            // value is provided, so the labels use the culture current at that moment.
            return enumValues.Cast<object>().Select(enumValue => new EnumerationMember
            {
                Value = enumValue,
                FieldDisplayName = GetFieldDisplayName(enumValue)
            }).ToArray();
        }

        private string GetFieldDisplayName(object enumValue)
        {
            var fieldInfo = ActualEnumType.GetField(enumValue.ToString());

            if (fieldInfo.GetCustomAttributes(
                    typeof(FieldDisplayNameAttribute),
                    false
                ).FirstOrDefault() is FieldDisplayNameAttribute displayNameAttribute)
            {
                if (string.IsNullOrEmpty(displayNameAttribute.ResourceKey) == false)
                {
                    // If there is no default resource manager, or the key is not found, the key
                    // itself is shown in brackets, for example "[Color_Red]".
                    return LocalizationManager.DefaultResourceManager?.GetString(displayNameAttribute.ResourceKey, LocalizationManager.CurrentCulture) 
                           ?? $"[{((FieldDisplayNameAttribute)displayNameAttribute).ResourceKey}]";
                }

                if (string.IsNullOrEmpty(displayNameAttribute.DisplayName) == false)
                {
                    return displayNameAttribute.DisplayName;
                }
            }
            
            if (fieldInfo.GetCustomAttributes(
                    typeof(LocalizedDescriptionAttribute),
                    false
                ).FirstOrDefault() is LocalizedDescriptionAttribute descriptionAttribute && string.IsNullOrEmpty(descriptionAttribute.Description) == false)
            {
                return descriptionAttribute.Description;
            }

            // Used when neither attribute supplies any text, giving the bare member name, such as
            // Red.
            return enumValue.ToString();
        }
    }
}
