using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace ERPConnect.Classic
{
	/// <summary>
	/// Connection through SAP's classic RFC library (librfc32). The library takes a connection string of
	/// KEY=value pairs and raw container buffers. Where the library is not installed, the first call throws
	/// <see cref="DllNotFoundException"/>.
	/// </summary>
	internal sealed class ClassicClient : IClient
	{
		internal const string Library = "librfc32u";

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct RFC_ERROR_INFO_EX
		{
			public int group;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string key;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 513)] public string message;
		}

		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern uint RfcOpenEx(string connectParam, out RFC_ERROR_INFO_EX errorInfo);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern void RfcClose(uint handle);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern int RfcCreateTransID(uint handle, StringBuilder tid);
		[DllImport(Library, CharSet = CharSet.Unicode)] private static extern int RfcConfirmTransID(uint handle, string tid);
		[DllImport(Library, CharSet = CharSet.Unicode)] internal static extern int RfcLastErrorEx(out RFC_ERROR_INFO_EX errorInfo);

		private readonly R3Connection connection;
		private uint handle;

		internal ClassicClient(R3Connection connection)
		{
			this.connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		internal uint Handle => this.handle;

		internal static void AppendToConnectionString(StringBuilder builder, string parameterName, object parameterValue)
		{
			var value = Convert.ToString(parameterValue, CultureInfo.InvariantCulture);
			if (string.IsNullOrEmpty(value))
			{
				return;
			}

			if (builder.Length > 0)
			{
				builder.Append(' ');
			}

			builder.Append(parameterName).Append('=');
			if (value.IndexOfAny(new[] { ' ', '"', '\\', '\t' }) < 0)
			{
				builder.Append(value);
				return;
			}

			builder.Append('"').Append(value.Replace("\\", "\\\\").Replace("\"", "\\\"")).Append('"');
		}

		/// <summary>
		/// The connection string of the connection's settings, in the form <see cref="R3Connection.ParseConnectionString"/>
		/// reads back.
		/// </summary>
		internal static string MakeConnectionString(R3Connection connection, bool useLoadBalancing, string logonTicket)
		{
			var builder = new StringBuilder();
			foreach (var parameter in NW.NwClient.MakeParameters(connection, useLoadBalancing, logonTicket, false))
			{
				AppendToConnectionString(builder, parameter.name, parameter.value);
			}

			return builder.ToString();
		}

		internal static ERPException LastError()
		{
			RfcLastErrorEx(out var error);
			return new ERPException(error.message ?? "RFC error", error.key);
		}

		private void Open(string connectionString)
		{
			this.handle = RfcOpenEx(connectionString, out var error);
			if (0 == this.handle)
			{
				throw new LogonException(error.message ?? "Logon failed");
			}

			this.connection.IsOpen = true;
		}

		void IClient.Connect(string connectionString) => Open(connectionString);

		void IClient.Connect(bool loadBalancing, string ticket) => Open(MakeConnectionString(this.connection, loadBalancing, ticket));

		string IClient.RetrieveTicket(bool loadBalancing) => throw new NotSupportedException("Logon tickets need ClientProtocol.NWRFC");

		bool IClient.Ping()
		{
			try
			{
				new RFCFunction(this.connection, "RFC_PING").Execute();
				return true;
			}
			catch
			{
				return false;
			}
		}

		string IClient.MakeTid()
		{
			var tid = new StringBuilder(25);
			if (0 != RfcCreateTransID(this.handle, tid))
			{
				throw LastError();
			}

			return tid.ToString();
		}

		void IClient.ConfirmTid(string tid)
		{
			if (0 != RfcConfirmTransID(this.handle, tid))
			{
				throw LastError();
			}
		}

		void IClient.Disconnect()
		{
			if (0 != this.handle)
			{
				RfcClose(this.handle);
				this.handle = 0;
			}
		}

		public void Dispose() => ((IClient)this).Disconnect();
	}
}
