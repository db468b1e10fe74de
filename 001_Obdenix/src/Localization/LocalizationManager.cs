using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace Obdenix.Localization
{
    /// <summary>
    /// Holds the culture the program shows its texts in and the localized values set on its
    /// properties, and sets those values again when the culture changes.
    /// </summary>
    public static partial class LocalizationManager
    {
        private static readonly object _valuesLock = new object();
        private static readonly List<LocalizedValue> _values = new List<LocalizedValue>();

        /// <summary>
        /// The culture of the shown texts; starts as the UI culture of the process. Setting it does
        /// not refresh shown values: call <see cref="UpdateValues"/> for that.
        /// </summary>
        public static CultureInfo CurrentCulture { get; set; } = CultureInfo.CurrentUICulture;

        /// <summary>
        /// The resources of this assembly.
        /// </summary>
        public static ResourceManager DefaultResourceManager => Resources.ResourceManager;

        /// <summary>
        /// Sets the property to the text of the resource key, and again on each <see cref="UpdateValues"/>.
        /// </summary>
        public static void SetResourceValue(LocalizedProperty property, string resourceKey)
        {
            AddLocalizedValue(new ResourceLocalizedValue(property, resourceKey));
        }

        /// <summary>
        /// Sets the property to the text of the resource key formatted with the args; the text is
        /// looked up again on each <see cref="UpdateValues"/>.
        /// </summary>
        public static void SetResourceFormattedValue(LocalizedProperty property, string resourceKey, object[] args)
        {
            AddLocalizedValue(new MethodLocalizedValue(property, (culture, uiCulture, parameter) => string.Format(culture, ResourcesHelper.GetValue(resourceKey) ?? resourceKey, args)));
        }

        /// <summary>
        /// Replaces any value held for the same property and sets the property now.
        /// </summary>
        public static void AddLocalizedValue(LocalizedValue value)
        {
            lock (_valuesLock)
            {
                _values.RemoveAll(v => v.Property.Equals(value.Property) || !v.Property.IsAlive);
                _values.Add(value);
            }

            value.UpdateValue();
        }

        /// <summary>
        /// Sets every held value again in <see cref="CurrentCulture"/>; values whose target is gone are dropped.
        /// </summary>
        public static void UpdateValues()
        {
            List<LocalizedValue> values;
            lock (_valuesLock)
            {
                _values.RemoveAll(v => !v.Property.IsAlive);
                values = new List<LocalizedValue>(_values);
            }

            foreach (var value in values)
            {
                value.UpdateValue();
            }
        }
    }
}
