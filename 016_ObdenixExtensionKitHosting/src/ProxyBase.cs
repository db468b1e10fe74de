using Obdenix.ExtensionKit.Hosting.Core;

namespace Obdenix.ExtensionKit.Hosting
{
	/// <summary>
	/// The base class for objects that interacts with an extension process.
	/// </summary>
	public abstract class ProxyBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ProxyBase"/> class.
		/// </summary>
		/// <param name="pipe">
		/// The pipe used to communicate with the extension process.
		/// </param>
		protected ProxyBase(ExtensionPipeServer pipe)
		{
			// The pipe is not checked for null, so a null pipe fails only when a proxy method
			// sends its first request.
			this.Pipe = pipe;
		}


		/// <summary>
		/// Gets the communication pipe of the process.
		/// </summary>
		protected ExtensionPipeServer Pipe { get; }
	}
}
