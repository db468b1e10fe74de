using Obdenix.ExtensionKit.Hosting.Core;
using System;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace Obdenix.ExtensionKit.Process.Core
{
	/// <summary>
	/// Base class for all our dynamic services inside the process.
	/// </summary>
	[SupportedOSPlatform("windows")]
	public abstract class ServiceBase
	{
		#region Properties
		/// <summary>
		/// The object/instance of a running logging service interface implementation. The implementation is provided by our extension.
		/// </summary>
		protected ILoggingService Log { get; }

		/// <summary>
		/// The named pipe client as backchannel to host application
		/// </summary>
		protected ExtensionPipeClient Pipe { get; }

		/// <summary>
		/// The task completion source used by this service.
		/// </summary>
		protected TaskCompletionSource CompletionSource { get; }

		/// <summary>
		/// Returns true, as long as the task of the completion source has not completed.
		/// </summary>
		protected bool CanExecuteAction => !CompletionSource.Task.IsCompleted;

		/// <summary>
		/// If a pipe connection is possible.
		/// </summary>
		protected bool CanSendToHostApp => Pipe?.IsConnected ?? false;

		#endregion

		#region Main
		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceBase"/> class.		
		/// </summary>
		/// <param name="log">An instance that implements the logging interface, so that further processing can be passed to this.</param>
		/// <param name="completionSource">The TaskCompletionSource of the manager who instantiated this object.</param>
		public ServiceBase(ILoggingService log, TaskCompletionSource completionSource)
		{
			// The local logger is optional and deliberately not null-checked, unlike the
			// completion source and the pipe. Derived services must therefore access it with
			// null-conditional calls, as LoggingService does. Only the completion source guards
			// CanExecuteAction, so it must exist before any service method runs. Because the pipe
			// is assigned after this constructor returns, anything reading Pipe during this
			// constructor sees null, and CanSendToHostApp treats that as not connected.
			Log = log;

			// cannot continue without a completion source
			CompletionSource = completionSource ?? throw new ArgumentNullException(nameof(completionSource));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceBase"/> class.		
		/// </summary>
		/// <param name="log">An instance that implements the logging interface, so that further processing can be passed to this.</param>
		/// <param name="completionSource">The TaskCompletionSource of the manager who instantiated this object.</param>
		/// <param name="pipe">Instance of the backchannel pipe to the host application.</param>
		public ServiceBase(ILoggingService log, TaskCompletionSource completionSource, ExtensionPipeClient pipe) : this(log, completionSource)
		{
			// cannot continue without a backchannel pipe
			Pipe = pipe ?? throw new ArgumentNullException(nameof(pipe));
		}
		#endregion
	}
}
