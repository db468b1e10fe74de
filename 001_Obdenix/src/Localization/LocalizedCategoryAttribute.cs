using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Obdenix.Localization
{
    /// <summary>
    /// A localizable version of the <see cref="CategoryAttribute"/> that uses the <see cref="LocalizationManager"/> to return localized strings.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1019:DefineAccessorsForAttributeArguments", Justification = "Property doesn't change after construction")]
    [SuppressMessage("Microsoft.Design", "CA1813:AvoidUnsealedAttributes", Justification = "Actually, I'd like to allow this :-)")]
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedCategoryAttribute : CategoryAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizedCategoryAttribute"/> class.
        /// </summary>
        /// <param name="resourceKey">The category key.</param>
        public LocalizedCategoryAttribute(string resourceKey)
            : base(resourceKey)
        {
        }

        /// <summary>
        /// Looks up the localized string with the specified resource key.
        /// </summary>
        /// <param name="value">The resource key.</param>
        /// <returns>The localized string in the current culture or the bracketed resource key if nok localized string in the current culture could be found.</returns>
        protected override string GetLocalizedString(string value)
        {
            // A missing key or a null manager yields the bracketed key, e.g. "Layout" becomes
            // "[Layout]". An empty string passes through unbracketed. CategoryAttribute caches
            // this result after the first Category read.
            return LocalizationManager.DefaultResourceManager?.GetString(value, LocalizationManager.CurrentCulture) ?? "[" + value + "]";
        }
    }
}
