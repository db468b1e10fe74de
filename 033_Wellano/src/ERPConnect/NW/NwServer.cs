using System;

namespace ERPConnect.NW
{
	/// <summary>
	/// A registered <see cref="RFCServer"/> as the NetWeaver RFC library knows it: the server handle and the
	/// server whose functions calls on that handle go to.
	/// </summary>
	internal sealed class NwServer
	{
		internal readonly RFCServer rfcServer;
		internal IntPtr serverHandle;
		internal bool ignoreCall;

		internal NwServer(RFCServer rfcServer, IntPtr serverHandle)
		{
			this.rfcServer = rfcServer ?? throw new ArgumentNullException(nameof(rfcServer));
			this.serverHandle = serverHandle;
		}

		/// <summary>
		/// Runs the server function the call names. A call to an ignored function is answered without running
		/// anything; a failing function reports its error to the caller.
		/// </summary>
		internal RFC_RC HandleCall(IntPtr funcHandle, RFC_ATTRIBUTES attributes, ref RFC_ERROR_INFO errorInfo)
		{
			if (this.ignoreCall)
			{
				this.ignoreCall = false;
				return RFC_RC.RFC_OK;
			}

			var name = NwApi.GetFunctionName(NwApi.DescribeFunction(funcHandle));
			var function = this.rfcServer.FindFunction(name, out _);
			if (function == null)
			{
				return RFC_RC.RFC_NOT_FOUND;
			}

			try
			{
				function.CheckImplementation(this.rfcServer);
				((NwServerFunction)function.implementation).Execute(funcHandle);
				return RFC_RC.RFC_OK;
			}
			catch (Exception ex)
			{
				this.rfcServer.Log("Server function '" + name + "' failed: " + ex.Message);
				errorInfo.code = RFC_RC.RFC_EXTERNAL_FAILURE;
				errorInfo.message = ex.Message;
				return RFC_RC.RFC_EXTERNAL_FAILURE;
			}
		}
	}

	/// <summary>
	/// A server function as the NetWeaver RFC library calls it: receives the caller's exports as imports,
	/// runs the function's handler and sends its exports back.
	/// </summary>
	internal sealed class NwServerFunction : NwCallbackFunction
	{
		private readonly RFCServerFunction function;

		protected override IRFCFunction Parent => this.function;

		protected override string FunctionName => this.function.Name;

		internal NwServerFunction(RFCServerFunction function, RFCServer server)
			: base()
		{
			this.function = function ?? throw new ArgumentNullException(nameof(function));
			CallbackAction = () => function.Callback(function);
		}

		internal IntPtr MakeDescription(RFCServer server) => MakeDescription(false);
	}
}
