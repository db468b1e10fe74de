/*
 * Runs an RFCFunction over an NwClient connection, either as a plain call or as a transactional
 * call with a TID. Execute takes the connection lock when the connection is marked multithreaded,
 * rejects a zero handle, then dispatches. A plain call registers the function's callback functions
 * with NwCallbackHandler around the native call and removes them afterwards, even on failure.
 */
using System;
using System.Collections.Generic;

namespace ERPConnect.NW
{
	internal sealed class NwClientFunction : NwFunction
	{
		/// <summary>
		/// Static, so all instances share it. Only one plain call with callback registration runs
		/// at a time across all connections.
		/// </summary>
		private static object callbackLock = new object();

		private readonly RFCFunction rfcFunction;
		private readonly R3Connection r3Connection;
		private readonly IntPtr connectionHandle;
		private Dictionary<string, NwCallbackFunction> callbackFunctions;

		protected override IRFCFunction Parent
		{
			get { return rfcFunction; }
		}

		protected override string FunctionName
		{
			get { return rfcFunction.Name; }
		}

		protected override RFCParameterCollection RfcChangings
		{
			get { return rfcFunction.Changings; }
		}

		/// <summary>
		/// Import and export directions are swapped compared with NwCallbackFunction.
		/// </summary>
		protected override RFC_DIRECTION ImportDirection
		{
			get { return RFC_DIRECTION.RFC_EXPORT; }

		}
		protected override RFC_DIRECTION ExportDirection
		{
			get { return RFC_DIRECTION.RFC_IMPORT; }
		}

		private NwClientFunction(
			RFCFunction rfcFunction, R3Connection r3Connection, NwClient nwClient)
			: base(nwClient.sendEncoding ?? r3Connection.SAPEncodingInfo, r3Connection.SAPEncodingInfo)
		{
			this.rfcFunction = rfcFunction;
			this.r3Connection = (R3Connection)this.rfcFunction.Connection;
			// The handle is copied at construction, and Execute rejects it if it is zero.
			connectionHandle = nwClient.Handle;
		}

		internal static NwClientFunction New(RFCFunction rfcFunction)
		{
			if (rfcFunction == null)
			{
				throw new ArgumentNullException("RFCFunction");
			}

			var r3Connection = (R3Connection)rfcFunction.Connection;
			if (r3Connection == null)
			{
				throw new ArgumentNullException("Connection");
			}

			// The cast requires that the connection's implementation is an NwClient.
			var nwClient = (NwClient)r3Connection.implementation;

			return new NwClientFunction(rfcFunction, r3Connection, nwClient);
		}

		private void CallApi()
		{
			MakeDescription(false);
			var function = NwApi.MakeFunction(Description);

			lock (callbackLock)
			{
				try
				{
					WriteValues();
					SetValues(function);
					// Callbacks are registered just before CallFunction, so calls the remote side
					// makes during CallFunction can find them.
					AddCallbackFunctionsToHandler();

					NwApi.CallFunction(connectionHandle, function);
					GetValues(function);
					ReadValues();
				}
				finally
				{
					// Runs even if a duplicate name threw part-way through registration. The field
					// is assigned before that loop, so entries already registered are still
					// removed.
					RemoveCallbackFunctionsFromHandler();
					NwApi.FreeFunction(ref function);
				}
			}
		}

		private void RemoveCallbackFunctionsFromHandler()
		{
			if (callbackFunctions == null)
			{
				return;
			}

			foreach (var keyValuePair in callbackFunctions)
			{
				NwCallbackHandler.RemoveClientFunction(keyValuePair.Key, connectionHandle);
				// Each wrapper is disposed right after it is unregistered.
				keyValuePair.Value?.Dispose();
			}
		}

		private void AddCallbackFunctionsToHandler()
		{
			NwCallbackHandler.Initialize();

			// The dictionary is rebuilt on every call and sized to the number of callback
			// functions.
			callbackFunctions = new Dictionary<string, NwCallbackFunction>(rfcFunction.CallbackFunctions.Count);

			foreach (RFCCallbackFunction callbackFunction in rfcFunction.CallbackFunctions)
			{
				if (callbackFunctions.ContainsKey(callbackFunction.Name))
				{
					throw new System.InvalidOperationException("Callback function with same name already exists");
				}

				var entry = new NwCallbackFunction(callbackFunction, SendEncodingInfo, ReceiveEncodingInfo);
				NwCallbackHandler.AddClientFunction(callbackFunction.Name, connectionHandle, entry);

				callbackFunctions.Add(callbackFunction.Name, entry);
			}
		}

		private void CallApiTransactional(string tid, string queue)
		{
			var client = (NwClient)r3Connection.implementation;
			client.CheckTid(tid);

			rfcFunction.LogPreExecute();

			// The TID is padded to 24 characters. GetBytes then encodes exactly 24, so a longer
			// TID is cut to its first 24.
			tid = tid.PadRight(24);

			// 24 UTF-16 characters take 48 bytes, plus 2 bytes left zero, giving a 50-byte buffer.
			var lowLevelTidBuffer = new byte[(24 * sizeof(char)) + 2];
			Wellano.Common.Encoding.Utf16LeNoBom.Instance.GetBytes(tid, 0, 24, lowLevelTidBuffer, 0);

			MakeDescription(true);
			var function = NwApi.MakeFunction(Description);

			try
			{
				WriteValues();
				SetValues(function);

				// The returned transaction handle is stored on the client, where ConfirmTid and
				// Dispose later use it.
				client.transaction = NwApi.CallTransactional(connectionHandle, function, lowLevelTidBuffer, queue);
				GetValues(function);
			}
			finally
			{
				NwApi.FreeFunction(ref function);
			}
		}

		internal void Execute(string tid, string queue)
		{
			var mutex = r3Connection.MultithreadingEnvironment;
			if (mutex)
			{
				System.Threading.Monitor.Enter(r3Connection.connectionLock);
			}
			try
			{
				if (IntPtr.Zero == connectionHandle)
				{
					throw new ERPException(Messages.ConnectionIsNotValid);
				}

				rfcFunction.LogPreExecute();
				// A null TID selects the plain call, and only that path logs post-execute here.
				if (tid == null)
				{
					CallApi();
					rfcFunction.LogPostExecute();
				}
				else
				{
					CallApiTransactional(tid, queue);
				}
			}
			finally
			{
				if (mutex)
				{
					System.Threading.Monitor.Exit(r3Connection.connectionLock);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				// Disposes the callback wrappers still held and empties the dictionary.
				if (callbackFunctions != null && 0 < callbackFunctions.Count)
				{
					foreach (var item in callbackFunctions)
					{
						item.Value?.Dispose();
					}
					callbackFunctions.Clear();
				}
			}
		}
	}
}
