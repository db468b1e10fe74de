/*
 * Per-item settings for when a resource update is pushed to a registered item.
 */
namespace Obdenix.Runtime
{
	public class ResourceCallbackOptions
	{
		public static readonly ResourceCallbackOptions Default = new ResourceCallbackOptions();

		public bool CopyToLocalCache { get; set; }

		public bool UpdateIfContentChanged { get; set; } = true;

		public bool UpdateIfResourceIDChanged { get; set; } = true;
	}
}
