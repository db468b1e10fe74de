using System;
using System.ComponentModel;

namespace Obdenix.Localization
{
    /// <summary>
    /// A description given by resource key; <see cref="Description"/> looks the key up in the
    /// current culture and returns the key itself when no text stands for it.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        public LocalizedDescriptionAttribute(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; }

        public override string Description => ResourcesHelper.GetValue(ResourceKey) ?? ResourceKey;
    }

    /// <summary>
    /// A display name given by resource key; <see cref="DisplayName"/> looks the key up in the
    /// current culture and returns the key itself when no text stands for it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event | AttributeTargets.Field)]
    public class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        public LocalizedDisplayNameAttribute(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; }

        public override string DisplayName => ResourcesHelper.GetValue(ResourceKey) ?? ResourceKey;
    }

    /// <summary>
    /// The name an enum field is shown under: a fixed <see cref="DisplayName"/>, or a
    /// <see cref="ResourceKey"/> to translate.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class FieldDisplayNameAttribute : Attribute
    {
        public FieldDisplayNameAttribute()
        {
        }

        public FieldDisplayNameAttribute(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; set; }

        public string ResourceKey { get; set; }
    }
}
