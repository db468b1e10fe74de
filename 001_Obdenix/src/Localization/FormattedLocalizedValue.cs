using System;

namespace Obdenix.Localization
{
    /// <summary>
    /// Provides access to lazy-formatted localized values. The values are formatted when first accessed and afterwards cached.
    /// </summary>
    public class FormattedLocalizedValue : LocalizedValue
    {
        /// <summary>
        /// Contains the format string.
        /// </summary>
        private readonly string _formatString;

        /// <summary>
        /// Contains the format args.
        /// </summary>
        private readonly object[] _args;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormattedLocalizedValue"/> class.
        /// </summary>
        /// <param name="property">The parent localized property.</param>
        /// <param name="formatString">The format string.</param>
        /// <param name="args">The format string args.</param>
        public FormattedLocalizedValue(LocalizedProperty property, string formatString, params object[] args)
            : base(property)
        {
            // Checked here so a bad argument fails at construction rather than on first access.
            if (formatString == null)
            {
                throw new ArgumentNullException("formatString");
            }

            // Catches an explicit null passed for the params array. An empty array is allowed.
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            _formatString = formatString;
            _args = args;
        }

        /// <summary>
        /// Retrieves the localized value.
        /// </summary>
        /// <returns>The localized value.</returns>
        protected override object GetLocalizedValue()
        {
            // Formats with the property's culture. A placeholder beyond the number of args throws
            // FormatException here, on access, not in the constructor.
            return string.Format(Property.GetCulture(), _formatString, _args);
        }
    }
}
