using Obdenix.Controls.Attributes;
using Obdenix.Localization;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Provides collection of values for enum properties to be shown in <see cref="EnumComboBoxEditor"/>.
    /// </summary>
    public class ControlInfoEnumItemsSource<TEnum> : IItemsSource where TEnum : struct
    {
        /// <summary>
        /// Static fields belong to each closed generic type, so every TEnum keeps its own cache and
        /// culture.
        /// </summary>
        private static ItemCollection _values;
        private static CultureInfo _currentCulture;

        /// <summary>
        /// Gets collection of enum values by searching for a displayed text in <see cref="LocalizedDescriptionAttribute"/>.
        /// </summary>
        /// <returns>An instance of<see cref="ItemCollection"/> collection of enum values and displayed text</returns>
        public ItemCollection GetValues()
        {
            // if a user changes UI language in the running environment
            if (!Equals(LocalizationManager.CurrentCulture, _currentCulture))
            {
                // Dropping the cache forces the display texts to be rebuilt in the new language.
                _values = null;
            }

            if (_values == null)
            {
                _values = new ItemCollection();
                Type enumType = typeof(TEnum);

                foreach (string value in Enum.GetNames(enumType))
                {
                    // The member can be missing, which is why the attribute lookups below use
                    // null-conditional access.
                    MemberInfo member = enumType.GetMember(value).FirstOrDefault();

                    // we only shows when Browsable is not set or is set to true
                    BrowsableAttribute display = member?.GetCustomAttribute<BrowsableAttribute>();
                    if (display != null && !display.Browsable)
                    {
                        continue;
                    }

                    // try to find LocalizedDescriptionAttribute
                    LocalizedDescriptionAttribute localDesc = member?.GetCustomAttribute<LocalizedDescriptionAttribute>();
                    // Order of precedence: localized description, then resource key, then plain
                    // Description, then the bare name.
                    if (localDesc != null && !string.IsNullOrEmpty(localDesc.Description))
                    {
                        string displayedDesc = localDesc.Description; // this property looks up the localized values
                        _values.Add(value, displayedDesc);
                        continue;
                    }

                    // try to find DescriptionExtended with ResourceKey
                    DescriptionExtendedAttribute descEx = member?.GetCustomAttribute<DescriptionExtendedAttribute>();
                    if (descEx != null && !string.IsNullOrEmpty(descEx.ResourceKey))
                    {
                        string displayedText = ResourcesHelper.GetValue(descEx.ResourceKey);
                        _values.Add(value, displayedText);
                        continue;
                    }

                    // try to find DescriptionAttribute
                    DescriptionAttribute desc = member?.GetCustomAttributes<DescriptionAttribute>()
                        .FirstOrDefault(attr => !string.IsNullOrEmpty(attr.Description));
                    if (desc != null)
                    {
                        _values.Add(value, desc.Description);
                        continue;
                    }

                    // Without any usable description the enum name doubles as the displayed text.
                    _values.Add(value);
                }
                // Stored only after a complete rebuild, so the next call with the same culture
                // reuses the cache.
                _currentCulture = LocalizationManager.CurrentCulture;

            }

            return _values;
        }
    }
}
