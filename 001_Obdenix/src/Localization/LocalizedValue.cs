using System;

namespace Obdenix.Localization
{
    /// <summary>
    /// A value shown in a <see cref="LocalizedProperty"/> that is worked out again for each culture.
    /// </summary>
    public abstract class LocalizedValue
    {
        protected LocalizedValue(LocalizedProperty property)
        {
            Property = property ?? throw new ArgumentNullException(nameof(property));
        }

        public LocalizedProperty Property { get; }

        /// <summary>
        /// Works the value out in the property's culture and sets the property to it.
        /// </summary>
        public void UpdateValue()
        {
            if (Property.IsAlive)
            {
                Property.SetValue(GetLocalizedValue());
            }
        }

        protected abstract object GetLocalizedValue();
    }

    /// <summary>
    /// The text of a resource key, with the fallback of <see cref="ResourcesHelper.GetValue(string)"/>.
    /// </summary>
    public class ResourceLocalizedValue : LocalizedValue
    {
        public ResourceLocalizedValue(LocalizedProperty property, string resourceKey)
            : base(property)
        {
            ResourceKey = resourceKey ?? throw new ArgumentNullException(nameof(resourceKey));
        }

        public string ResourceKey { get; }

        protected override object GetLocalizedValue()
        {
            return ResourcesHelper.GetValue(ResourceKey);
        }
    }

    /// <summary>
    /// A value that a method works out for each culture.
    /// </summary>
    public class MethodLocalizedValue : LocalizedValue
    {
        private readonly LocalizationCallback _method;
        private readonly object _parameter;

        public MethodLocalizedValue(LocalizedProperty property, LocalizationCallback method, object parameter = null)
            : base(property)
        {
            _method = method ?? throw new ArgumentNullException(nameof(method));
            _parameter = parameter;
        }

        protected override object GetLocalizedValue()
        {
            var culture = Property.GetCulture();
            return _method(culture, culture, _parameter);
        }
    }
}
