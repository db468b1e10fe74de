using System.Globalization;

namespace Obdenix.Localization
{
    /// <summary>
    /// A property that a <see cref="LocalizedValue"/> is shown in.
    /// </summary>
    public abstract class LocalizedProperty
    {
        /// <summary>
        /// False once the object that owns the property is gone.
        /// </summary>
        public abstract bool IsAlive { get; }

        /// <summary>
        /// The culture the value is shown in.
        /// </summary>
        public virtual CultureInfo GetCulture()
        {
            return LocalizationManager.CurrentCulture;
        }

        public abstract void SetValue(object value);

        /// <summary>
        /// Shows the text of the resource key in this property, and again on each <see cref="LocalizationManager.UpdateValues"/>.
        /// </summary>
        public void SetResourceValue(string resourceKey)
        {
            LocalizationManager.SetResourceValue(this, resourceKey);
        }
    }
}
