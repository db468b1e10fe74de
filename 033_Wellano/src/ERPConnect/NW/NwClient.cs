using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;

namespace ERPConnect.NW
{
	internal sealed class NwClient : IClient, IDisposable
	{
		private readonly R3Connection r3Connection;
		private readonly RFCFunction ping;
		private IntPtr handle = IntPtr.Zero;

		internal string tid;
		internal IntPtr transaction = IntPtr.Zero;
		internal SAPEncodingInfo sendEncoding;

		internal NwClient(R3Connection r3Connection)
		{
			this.r3Connection = r3Connection ?? throw new ArgumentNullException("r3Connection");
			ping = new RFCFunction(this.r3Connection, "RFC_PING");
		}


		~NwClient()
		{
			Dispose();
		}

		internal IntPtr Handle { get { return handle; } }

		private static RFC_CONNECTION_PARAMETER[] MakeParameters(string rfcConnectionString)
		{
			var result = new List<RFC_CONNECTION_PARAMETER>(13);

			foreach (var c in R3Connection.ToParameters(rfcConnectionString))
			{
				result.Add(new RFC_CONNECTION_PARAMETER(c.Key, c.Value));
			}

			return result.ToArray();
		}

		[SuppressMessage("Microsoft.Globalization", "CA1307:SpecifyStringComparison", MessageId = "System.String.Replace(System.String,System.String)")]
		internal static RFC_CONNECTION_PARAMETER[] MakeParameters(R3Connection connection, bool useLoadBalancing, string logonTicket, bool getsSsoTicket)
		{
			var forceTicketLogon = !string.IsNullOrEmpty(logonTicket);
			var result = new List<RFC_CONNECTION_PARAMETER>(35);

			if (forceTicketLogon)
			{
				result.Add(new RFC_CONNECTION_PARAMETER("MYSAPSSO2", logonTicket));
			}
			else
			{
				// SNC-related
				var snc = connection.SNCSettings;
				var useSnc = snc != null && snc.Enabled;
				if (useSnc && !connection.UsesWebSocket)
				{
					var lib = snc.EffectiveLibraryPath;
					result.Add(new RFC_CONNECTION_PARAMETER("SNC_MODE", "1"));
					result.Add(new RFC_CONNECTION_PARAMETER("SNC_LIB", lib));
					result.Add(new RFC_CONNECTION_PARAMETER("SNC_PARTNERNAME", snc.PartnerName));
					var myName = snc.OwnName;
					if (!string.IsNullOrEmpty(myName))
					{
						result.Add(new RFC_CONNECTION_PARAMETER("SNC_MYNAME", myName));
					}
					var qop = Convert.ToString((int)snc.QualityOfProtection, CultureInfo.InvariantCulture);
					result.Add(new RFC_CONNECTION_PARAMETER("SNC_QOP", qop));

					var extId = snc.ExternalIdData;
					if (!string.IsNullOrEmpty(extId))
					{
						result.Add(new RFC_CONNECTION_PARAMETER("EXTIDTYPE", snc.ExternalIdTypeString));
						result.Add(new RFC_CONNECTION_PARAMETER("EXTIDDATA", extId));
					}
				}
				else
				{
					var cert = connection.X509Certificate;
					if (cert != null)
					{
						var encodedCert = Convert.ToBase64String(cert.GetRawCertData());
						result.Add(new RFC_CONNECTION_PARAMETER("X509CERT", encodedCert));
					}
				}

				var user = connection.UserName;
				var alias = connection.AliasUser;

				if (!string.IsNullOrEmpty(user) || !string.IsNullOrEmpty(alias))
				{
					if (!string.IsNullOrEmpty(user))
					{
						result.Add(new RFC_CONNECTION_PARAMETER("USER", user));
					}

					var pw = connection.Password;
					result.Add(new RFC_CONNECTION_PARAMETER("PASSWD", pw));
					if (useSnc && !string.IsNullOrEmpty(pw) && 3 <= pw.Length)
					{
						result.Add(new RFC_CONNECTION_PARAMETER("SNC_SSO", "0"));
					}
				}

				if (getsSsoTicket)
				{
					result.Add(new RFC_CONNECTION_PARAMETER("GETSSO2", "1"));
				}
			}

			if (!string.IsNullOrEmpty(connection.AliasUser))
			{
				result.Add(new RFC_CONNECTION_PARAMETER("ALIAS_USER", connection.AliasUser));
			}

			var lang = connection.Language;
			if (!string.IsNullOrEmpty(lang))
			{
				result.Add(new RFC_CONNECTION_PARAMETER("LANG", lang));
			}

			if (!string.IsNullOrEmpty(connection.Client))
			{
				result.Add(new RFC_CONNECTION_PARAMETER("CLIENT", connection.Client));
			}

			if (connection.UsesWebSocket)
			{
#if DEBUG
				if (forceTicketLogon)
				{
					throw new NotSupportedException("WebSocket connection cannot use ticket");
				}
				if (string.IsNullOrEmpty(connection.Host) && string.IsNullOrEmpty(connection.MessageServer))
				{
					throw new ArgumentException("Either application server host name or message server host name has to be provided for WebSocket connection", "connection");
				}
				if (useLoadBalancing)
				{
					throw new NotSupportedException("WebSocket connection cannot use logon group");
				}
#endif
				result.Add(new RFC_CONNECTION_PARAMETER("WSHOST", connection.WebSocketHost));
				var port = connection.WebSocketPort;
				result.Add(new RFC_CONNECTION_PARAMETER("WSPORT", port.ToString(CultureInfo.InvariantCulture)));
			}
			else if (useLoadBalancing)
			{
				result.Add(new RFC_CONNECTION_PARAMETER("MSHOST", connection.MessageServer));

				if (!string.IsNullOrEmpty(connection.MessageServerService))
				{
					result.Add(new RFC_CONNECTION_PARAMETER("MSSERV", connection.MessageServerService));
				}

				result.Add(new RFC_CONNECTION_PARAMETER("R3NAME", connection.SID));
				result.Add(new RFC_CONNECTION_PARAMETER("GROUP", connection.LogonGroup));
			}
			else
			{
				result.Add(new RFC_CONNECTION_PARAMETER("ASHOST", connection.Host));
				var sysNum = connection.SystemNumber.ToString("00", CultureInfo.InvariantCulture);
				result.Add(new RFC_CONNECTION_PARAMETER("SYSNR", sysNum));
			}

			if (!string.IsNullOrEmpty(connection.SAProuterString))
			{
				result.Add(new RFC_CONNECTION_PARAMETER("SAPROUTER", connection.SAProuterString));

			}
			if (connection.UsesWebSocket)
			{
				var ssl = connection.TlsSettings;
				if (ssl != null)
				{
					var isEnabled = ssl.IsEnabled;
					if (isEnabled.HasValue)
					{
						result.Add(new RFC_CONNECTION_PARAMETER("USE_TLS", isEnabled.GetValueOrDefault() ? "1" : "0"));
					}

					var trustAll = ssl.TrustAll;
					if (trustAll.HasValue)
					{
						result.Add(new RFC_CONNECTION_PARAMETER("TLS_TRUST_ALL", trustAll.GetValueOrDefault() ? "1" : "0"));
					}

					if (!string.IsNullOrEmpty(ssl.ClientPse))
					{
						result.Add(new RFC_CONNECTION_PARAMETER("TLS_CLIENT_PSE", ssl.ClientPse));
					}

					var isClientCertificateLogon = ssl.ClientCertificateLogon;
					if (isClientCertificateLogon.HasValue)
					{
						result.Add(new RFC_CONNECTION_PARAMETER("TLS_CLIENT_CERTIFICATE_LOGON", isClientCertificateLogon.GetValueOrDefault() ? "1" : "0"));
					}
				}
			}
			var useDeltaManager = connection.UseDeltaManager;
			if (useDeltaManager.HasValue)
			{
				result.Add(new RFC_CONNECTION_PARAMETER("DELTA", useDeltaManager.GetValueOrDefault() ? "1" : "0"));
			}

			result.Add(new RFC_CONNECTION_PARAMETER("CODEPAGE", connection.InitialEncoding.SAPCodepage.ToString(CultureInfo.InvariantCulture)));

			if (connection.UseGui)
			{
				result.Add(new RFC_CONNECTION_PARAMETER("USE_SAPGUI", "1"));
			}

			if (TraceLevel.Off != connection.TraceLevel && !string.IsNullOrEmpty(connection.LogDir))
			{
				string traceLevel;
				switch (connection.TraceLevel)
				{
					case TraceLevel.Off:
						traceLevel = "0";
						break;
					case TraceLevel.Brief:
						traceLevel = "1";
						break;
					case TraceLevel.Verbose:
						traceLevel = "2";
						break;
					case TraceLevel.Detailed:
						traceLevel = "3";
						break;
					case TraceLevel.Full:
						traceLevel = "4";
						break;
					default:
						throw new ArgumentOutOfRangeException("TraceLevel", connection.TraceLevel, "Unknown or unsupported trace level");
				}

				result.Add(new RFC_CONNECTION_PARAMETER("TRACE", traceLevel));
			}

			return result.ToArray();
		}

		private void Connect(RFC_CONNECTION_PARAMETER[] parameters)
		{
			// The trace directory has to be set before any library is loaded.
			NwApi.SetTraceDirectory(r3Connection.LogDir);
			var tlsSettings = r3Connection.TlsSettings;
			if (tlsSettings != null)
			{
				var libPath = tlsSettings.CryptoLibrary;
				if (!string.IsNullOrEmpty(libPath))
				{
					r3Connection.Log("Loading crypto library '" + libPath + "'");
					NwApi.LoadCryptoLibrary(libPath);
				}
			}

			r3Connection.Log("Initiating client connection");

			var impersonateCallback = r3Connection.SNCSettings?.RunImpersonated;
			if (impersonateCallback == null)
			{
				handle = NwApi.Connect(parameters);
			}
			else
			{
				impersonateCallback(() => { handle = NwApi.Connect(parameters); });
			}

			r3Connection.IsOpen = true;

			var attributes = NwApi.GetAttributes(handle);

			r3Connection.Log(attributes.ToString());

			r3Connection.Language = attributes.language;
			r3Connection.Client = attributes.client;
			r3Connection.KernelRelease = attributes.kernelRel;
			r3Connection.PartnerRelease = attributes.partnerRel;
			r3Connection.CpicConversationId = attributes.cpicConvId;
			r3Connection.UserName = attributes.user;
			if (string.IsNullOrEmpty(r3Connection.SID))
			{
				// Logon by application server
				r3Connection.SID = attributes.sysId;
			}

			if (string.IsNullOrEmpty(r3Connection.Host))
			{
				// Logon by logon group
				r3Connection.Host = attributes.partnerHost;

				if (int.TryParse(attributes.sysNumber, out var systemNumber))
				{
					r3Connection.SystemNumber = systemNumber;
				}
			}

			var recvEncoding = SAPEncodingInfo.Create(attributes.partnerCodepage, r3Connection);
			r3Connection.SAPEncodingInfo = recvEncoding;

			// Shortcut for big endian unicode encodings.
			sendEncoding = recvEncoding.IsBigEndian && recvEncoding.TwoBytesPerCharacter
										? SAPEncodingInfo.UTF16LittleEndian
										: recvEncoding;
		}

		void IClient.Connect(string connectionString)
		{
			Connect(MakeParameters(connectionString));
		}

		private void Connect(bool loadBalancing, string ticket, bool getsSsoTicket)
		{
			Connect(MakeParameters(r3Connection, loadBalancing, ticket, getsSsoTicket));
		}

		void IClient.Connect(bool loadBalancing, string ticket)
		{
			Connect(loadBalancing, ticket, false);
		}

		string IClient.RetrieveTicket(bool loadBalancing)
		{
			Connect(loadBalancing, string.Empty, true);
			try
			{
				return NwApi.GetSsoTicket(handle);
			}
			finally
			{
				r3Connection.Close();
			}
		}

		bool IClient.Ping()
		{
			bool mutex = r3Connection.MultithreadingEnvironment;
			if (mutex)
			{
				Monitor.Enter(r3Connection.connectionLock);
			}
			try
			{
				ping.Execute();
				return true;
			}
			catch
			{
				// Connection dead, communication problems...
				return false;
			}
			finally
			{
				if (mutex)
				{
					Monitor.Exit(r3Connection.connectionLock);
				}
			}
		}

		string IClient.MakeTid()
		{
			return Convert.ToBase64String(Guid.NewGuid().ToByteArray());
		}

		internal void CheckTid(string tidToCheck)
		{
			if (!string.IsNullOrEmpty(tid) && !tid.Equals(tidToCheck, StringComparison.Ordinal))
			{
				throw new NotImplementedException("Only one active transaction per connection supported at the moment");
			}

			tid = tidToCheck;
		}

		void IClient.ConfirmTid(string tidToConfirm)
		{
			if (string.IsNullOrEmpty(tid) || !tid.Equals(tidToConfirm, StringComparison.Ordinal))
			{
				throw new InvalidOperationException("Tid does not match current transcation");
			}

			NwApi.ConfirmTransaction(ref transaction);

			tid = null;
		}

		private void Disconnect()
		{
			NwApi.Disconnect(ref handle);
		}

		void IClient.Disconnect()
		{
			Disconnect();
		}

		public void Dispose()
		{
			NwApi.FreeTransaction(ref transaction);
			Disconnect();
			GC.SuppressFinalize(this);
		}
	}
}
