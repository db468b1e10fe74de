using System.Globalization;

namespace Obdenix.Localization
{
    /// <summary>
    /// Works out a localized value for a culture and UI culture.
    /// </summary>
    public delegate object LocalizationCallback(CultureInfo culture, CultureInfo uiCulture, object parameter);

    /// <summary>
    /// Hands out <see cref="LocalizationCallbackReference"/>s: a subscriber keeps the reference for as
    /// long as the callback is to stay subscribed.
    /// </summary>
    public static class LocalizationProvider
    {
        public static LocalizationCallbackReference Subscribe(LocalizationCallback callback)
        {
            var reference = new LocalizationCallbackReference();
            reference.Callback += callback;
            return reference;
        }
    }
}
