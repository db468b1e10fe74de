namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Typed lookups over a field collection.
    /// </summary>
    public static class FieldCollectionExtensions
    {
        /// <summary>
        /// Description : Gets the first collection of field based on the type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T GetFirstFieldOfType<T>(this FieldCollection value) where T : Field
        {
            // A null collection gives null rather than throwing.
            if (value != null)
            {
                foreach (var field in value)
                {
                    // The match includes subclasses of T, so asking for a base type returns the
                    // first field derived from it.
                    if (field is T typedField)
                        return typedField;
                }
            }

            return default;
        }

        /// <summary>
        /// Description : Try to retreive the first field based on the field type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <param name="typedField"></param>
        /// <returns></returns>
        public static bool TryGetFirstFieldOfType<T>(this FieldCollection value, out T typedField) where T : Field
        {
            // A null collection gives false and a null out value.
            typedField = value.GetFirstFieldOfType<T>();

            return typedField != null;
        }
    }
}
