namespace Obdenix.BuildingBlocks
{
    public static class OutlineGeometryInfoExtensions
    {
        /// <summary>
        /// Indicates if the <see cref="OutlineBlockGeometryInfo"/> of the <see cref="OutlineGeometryInfo"/> is not <c>null</c>.
        /// </summary>
        /// <param name="value">The <see cref="OutlineGeometryInfo"/>.</param>
        /// <returns>True if <see cref="OutlineBlockGeometryInfo"/> is not <c>null</c>, otherwise false.</returns>
        public static bool ContainsBlockOutline(this OutlineGeometryInfo value)
        {
            // False both for a null info and for an info with no block outline.
            return value != null && value.BlockOutline != null;
        }
    }
}
