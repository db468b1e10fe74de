/*
 * Resolves a display string on demand. If a resource type and a non-empty value are set, the value
 * is looked up as a resource key; otherwise the raw value is returned. The choice is cached as a
 * delegate, and setting ResourceType or Value to something new clears that cache.
 */
namespace Obdenix.Designer.Core
{
    using System;

    internal class LocalizableString
    {
        #region Fields

        private Type _resourceType;

        private string _propertyName;

        private string _propertyValue;

        /// <summary>
        /// Caches a delegate, not the resolved string, so the resource lookup runs again on every
        /// call; only the choice between the two branches is remembered.
        /// </summary>
        private Func<string> _cachedResult;

        #endregion

        #region Properties

        public Type ResourceType
        {
            get
            {
                return this._resourceType;
            }

            set
            {
                // The cache is cleared only on a real change, so assigning the same type again
                // keeps it.
                if (this._resourceType != value)
                {
                    this.ClearCache();
                    this._resourceType = value;
                }
            }
        }

        public string Value
        {
            get
            {
                return this._propertyValue;
            }

            set
            {
                if (this._propertyValue != value)
                {
                    this.ClearCache();
                    this._propertyValue = value;
                }
            }
        }

        #endregion

        #region Construction and Destruction

        public LocalizableString(string propertyName)
        {
            this._propertyName = propertyName;
        }

        #endregion

        #region Methods

        private void ClearCache()
        {
            this._cachedResult = null;
        }

        public string GetLocalizableValue(bool throwIfLocalizationFailed = true)
        {
            if (this._cachedResult == null)
            {
                // ResourceType only switches lookup on or off; it is not passed to the lookup
                // itself.
                if (this._propertyValue.IsNullOrEmpty() || this._resourceType == null)
                {
                    this._cachedResult = () => this._propertyValue;
                }
                else
                {
                    this._cachedResult = () =>
                    {
                        // An empty lookup result falls back to the raw value, so a missing key
                        // shows the key text itself.
                        var result = ResourcesHelper.GetValue(this._propertyValue);
                        if (!result.IsNullOrEmpty())
                        {
                            return result;
                        }

                        return this._propertyValue;
                    };
                }
            }

            return this._cachedResult();
        }

        #endregion
    }
}
