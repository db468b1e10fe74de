namespace Obdenix.Localization
{
    /// <summary>
    /// Contains a reference to a strong localization callback reference.
    /// </summary>
    /// <seealso cref="M:LocalizationProvider.Subscribe(LocalizationCallback)"/>
    public class LocalizationCallbackReference
    {
        /// <summary>
        /// Gets or sets the localization callback contained by this reference.
        /// </summary>
        public event LocalizationCallback Callback;

        /// <summary>
        /// Retrieves the resource callback stored by this reference. 
        /// Internal to prevent outside reassignment of the delegate.
        /// </summary>
        /// <returns>The LocalizationCallback contained by this resource reference.</returns>
        internal LocalizationCallback GetCallback()
        {
            // Returns the combined delegate of all subscribed handlers, or null when none are
            // subscribed.
            return this.Callback;
        }
    }
}
