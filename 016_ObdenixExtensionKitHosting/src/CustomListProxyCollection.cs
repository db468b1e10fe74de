namespace Obdenix.ExtensionKit.Hosting
{
	/// <summary>
	/// Represents a strongly typed collection of <see cref="CustomListProxy"/> objects.
	/// </summary>
	public class CustomListProxyCollection : ItemCollection<CustomListProxy>
	{
		/// <summary>
		/// Gets a custom list proxy with the specified custom list ID.
		/// </summary>
		/// <param name="id">The custom list ID to search for.</param>
		/// <returns>The parameter with the <c>ID</c> property of the parameter equal to the given ID.</returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="id"/> is <c>null</c>.
		/// </exception>
		/// <exception cref="KeyNotFoundException">
		/// The specified <paramref name="id"/> is not found.
		/// </exception>
		public CustomListProxy this[string id] => GetByStringSelector(id, (i) => i.Definition?.ID);
	}
}
