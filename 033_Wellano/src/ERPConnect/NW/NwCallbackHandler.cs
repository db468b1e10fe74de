/*
 * Static registry and dispatcher for native RFC callbacks. Initialize registers one generic server
 * function and one description callback with NwApi. Each native call is routed by the connection's
 * role attribute. For role "S" it goes to the NwServer that owns the handle. For role "C" it is
 * answered without work. Client-side callback functions are kept per name and per connection
 * handle. They are installed natively when a name is first registered and uninstalled when its
 * last handle is removed. Separate locks guard the server list, the client functions, the cached
 * descriptions and initialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ERPConnect.NW
{
	internal static class NwCallbackHandler
	{
		/// <summary>
		/// These delegates live in static readonly fields so they stay reachable for as long as
		/// native code may call them.
		/// </summary>
		private static readonly RFC_FUNC_DESC_CALLBACK DescriptionCaller = GetFunctionDescription;
		private static readonly RFC_SERVER_FUNCTION GenericFunctionCaller = GenericCallbackFunction;
		private static readonly RFC_SERVER_FUNCTION InstalledFunctionCaller = InstalledCallbackFunction;
		private static readonly IList<NwServer> Servers = new List<NwServer>();
		/// <summary>
		/// Maps function name to connection handle to callback function.
		/// </summary>
		private static readonly Dictionary<string, Dictionary<IntPtr, NwCallbackFunction>> Functions
			= new Dictionary<string, Dictionary<IntPtr, NwCallbackFunction>>();
		/// <summary>
		/// Caches one description handle per name, so repeated requests for the same name reuse it.
		/// No shown code removes entries.
		/// </summary>
		private static readonly Dictionary<string, IntPtr> IgnoredFunctions = new Dictionary<string, IntPtr>();
		private static readonly object ignoredFunctionsLock = new object();
		private static readonly object clientFunctionsLock = new object();
		private static readonly object initializationLock = new object();
		private static readonly object serversLock = new object();

		private static bool initialized;

		private static RFC_RC GenericCallbackFunction(IntPtr rfcHandle, IntPtr funcHandle, ref RFC_ERROR_INFO errorInfo)
		{
			var attributes = NwApi.GetAttributes(rfcHandle);
			switch (attributes.rfcRole)
			{
				case "S":
					// FindServer throws ERPException when no registered server has this handle.
					return FindServer(rfcHandle).HandleCall(funcHandle, attributes, ref errorInfo);
				case "C":
					return RFC_RC.RFC_OK;
				default:
					return RFC_RC.RFC_INVALID_PARAMETER;
			}
		}

		private static RFC_RC InstalledCallbackFunction(IntPtr rfcHandle, IntPtr funcHandle, ref RFC_ERROR_INFO errorInfo)
		{
			var nameHandle = NwApi.DescribeFunction(funcHandle);
			var name = NwApi.GetFunctionName(nameHandle);
			// Throws ERPException when nothing is registered for the name and handle. A zero
			// handle picks the first function registered under the name.
			var function = FindClientFunction(name, rfcHandle);
			function.Execute(funcHandle);

			return RFC_RC.RFC_OK;
		}

		private static RFC_RC GetFunctionDescription(string name, RFC_ATTRIBUTES rfcAttributes, ref IntPtr functionDescriptionHandle)
		{
			switch (rfcAttributes.rfcRole)
			{
				// Handling for external ABAP function callbacks, when some ABAP-side code calls a C#-side function
				case "S":
					return GetServerFunctionDescription(name, rfcAttributes, out functionDescriptionHandle);

				// Handling for external ABAP function calls, when C#-side code calls an actual function on the ABAP-side
				case "C":
					return GetOrCreateDummyDescriptionHandle(name, out functionDescriptionHandle);

				default:
					return RFC_RC.RFC_INVALID_PARAMETER;
			}
		}

		private static RFC_RC GetOrCreateDummyDescriptionHandle(string name, out IntPtr functionDescription)
		{
			lock (ignoredFunctionsLock)
			{
				// Only the first request for a name creates a description. Later requests return
				// the cached handle.
				if (!IgnoredFunctions.ContainsKey(name))
				{
					functionDescription = NwApi.MakeFunctionDescription(name);
					IgnoredFunctions.Add(name, functionDescription);
					return RFC_RC.RFC_OK;
				}
				functionDescription = IgnoredFunctions[name];

				return RFC_RC.RFC_OK;
			}
		}

		private static RFC_RC GetServerFunctionDescription(string name, RFC_ATTRIBUTES rfcAttributes, out IntPtr functionDescriptionHandle)
		{
			RFCServer server = null;
			RFCServerFunction match = null;
			var isIgnored = false;

			// The first server reporting a match wins. isIgnored is set when any server scanned
			// ignores the function.
			lock (serversLock)
			{
				// The scan stops at the first match, so servers after it are not checked. For
				// example, if A ignores the name and B matches, A.ignoreCall becomes true and B
				// supplies the description.
				for (int i = 0, l = Servers.Count; i < l; i++)
				{
					bool ignoredByServer;
					match = Servers[i].rfcServer.FindFunction(name, out ignoredByServer);
					if (ignoredByServer)
					{
						isIgnored = true;
						Servers[i].ignoreCall = true;
					}
					if (match != null)
					{
						server = Servers[i].rfcServer;
						server.Log("GetServerFunctionDescription'" + name + "'");
						server.Log(rfcAttributes.ToString());
						// The encoding comes from this call's partner codepage and is stored on
						// the server before its description is built.
						server.SAPEncodingInfo = SAPEncodingInfo.Create(rfcAttributes.partnerCodepage, server.NonUnicodeIsBigEndian);
						break;
					}
				}
			}
			if (match == null)
			{
				// If the server class matches then we ignore the call.
				if (isIgnored)
				{
					// An ignored name gets an empty description, so the call is accepted rather
					// than reported as not found.
					functionDescriptionHandle = NwApi.MakeFunctionDescription(name);
					return RFC_RC.RFC_OK;
				}
				functionDescriptionHandle = IntPtr.Zero;
				return RFC_RC.RFC_NOT_FOUND;
			}
			match.CheckImplementation(server);
			// The cast requires that CheckImplementation left an NwServerFunction as the
			// implementation.
			functionDescriptionHandle = ((NwServerFunction)match.implementation).MakeDescription(server);


			return RFC_RC.RFC_OK;
		}
		internal static void Initialize()
		{
			if (initialized)
			{
				return;
			}

			// Skip if another thread is currently initializing the handler
			if (!Monitor.TryEnter(initializationLock))
			{
				return;
			}

			try
			{
				NwApi.SetServerFunction(GenericFunctionCaller, DescriptionCaller);
				// The flag is set only after SetServerFunction returns, so a failed registration
				// is tried again on the next call.
				initialized = true;
			}
			finally
			{
				Monitor.Exit(initializationLock);
			}
		}

		internal static void AddServer(NwServer server)
		{
			// Registration happens before the server is added, so the generic handlers exist by
			// the time the server can be found.
			Initialize();
			lock (serversLock)
			{
				Servers.Add(server);
			}
		}

		internal static void RemoveServer(NwServer server)
		{
			lock (serversLock)
			{
				Servers.Remove(server);
			}
		}
		internal static void AddClientFunction(string name, IntPtr rfcHandle, NwCallbackFunction function)
		{
			lock (clientFunctionsLock)
			{
				Dictionary<IntPtr, NwCallbackFunction> entry;

				if (!Functions.ContainsKey(name))
				{
					entry = new Dictionary<IntPtr, NwCallbackFunction>();
					Functions.Add(name, entry);
				}
				else
				{
					entry = Functions[name];
				}
				// A second registration for the same name and handle is ignored, and the first
				// function stays.
				if (!entry.ContainsKey(rfcHandle))
				{
					entry.Add(rfcHandle, function);

					// Enable callback function on remote connection only if there were no previous registrations for the same name on the same RFC connection.
					if (entry.Count == 1)
					{
						NwApi.InstallServerFunction(function.MakeDescription(false), InstalledFunctionCaller);
					}
				}
			}
		}
		internal static void RemoveClientFunction(string name, IntPtr rfcHandle)
		{
			lock (clientFunctionsLock)
			{
				if (!Functions.ContainsKey(name))
				{
					return;
				}

				var entry = Functions[name];
				if (entry.ContainsKey(rfcHandle))
				{
					var item = entry[rfcHandle];
					entry.Remove(rfcHandle);

					if (entry.Count == 0)
					{
						// Dropping the empty name entry makes the next AddClientFunction for this
						// name install the function again.
						Functions.Remove(name);

						// Reset callback
						NwApi.InstallServerFunction(item.Description, null);
					}
				}
			}
		}
		private static NwCallbackFunction FindClientFunction(string name, IntPtr rfcHandle)
		{
			NwCallbackFunction function;
			if (!TryFindClientFunction(name, rfcHandle, out function))
			{
				throw new ERPException("No registered callback function found for handle " + rfcHandle.ToString());
			}

			return function;
		}
		private static bool TryFindClientFunction(string name, IntPtr rfcHandle, out NwCallbackFunction callbackFunction)
		{
			lock (clientFunctionsLock)
			{
				if (!Functions.ContainsKey(name))
				{
					callbackFunction = null;
					return false;
				}

				var entry = Functions[name];

				// With a zero handle, the connection is not checked and the first stored entry is
				// returned.
				if (IntPtr.Zero == rfcHandle)
				{
					callbackFunction = entry.Values.First();
					return true;
				}
				if (!entry.ContainsKey(rfcHandle))
				{
					callbackFunction = null;
					return false;
				}

				callbackFunction = entry[rfcHandle];
				return true;
			}
		}
		private static bool TryFindServer(IntPtr handle, out NwServer server)
		{
			lock (serversLock)
			{
				for (int i = 0, l = Servers.Count; i < l; i++)
				{
					// Linear scan under the lock, and the first server with an equal handle is
					// returned.
					if (handle == Servers[i].serverHandle)
					{
						server = Servers[i];
						return true;
					}
				}
			}

			server = null;
			return false;
		}
		internal static NwServer FindServer(IntPtr handle)
		{
			NwServer server;
			if (!TryFindServer(handle, out server))
			{
				throw new ERPException("No server instance found for handle " + handle.ToString());
			}
			return server;
		}
	}
}
