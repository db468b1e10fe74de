namespace Obdenix.Runtime
{
	public class ResourceCallbackContext
	{
		/// <summary>
		/// Gets whether the resource content changed during an update.
		/// </summary>
		public bool ContentChanged { get; set; }
	}
}
